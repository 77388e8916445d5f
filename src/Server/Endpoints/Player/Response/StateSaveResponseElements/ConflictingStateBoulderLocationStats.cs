/*
 * Location stats for one boulder state, adding that state's boulder ID.
 */
using MelleVel.Boulder.State;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements
{
    public class ConflictingStateBoulderLocationStats : BaseConflictingStateLocationStats
    {
        #region Public
        [JsonProperty("boulderID")]
        public string BoulderID;
        #endregion
        public ConflictingStateBoulderLocationStats()
        {
        }

        /// <summary>
        /// Overloads the base method rather than overriding it, and calls it first so the shared
        /// fields come from the same state.
        /// </summary>
        public void InitializeForLocation(BoulderState LocationState)
        {
            base.InitializeForLocation(LocationState);

            BoulderID = LocationState.BoulderID;
        }
    }
}
