/*
 * Holds the reply to a state save: flags for conflict, saved and loaded, a file path and name, and
 * the other conflicting states. Those states are parsed into the protected "others" field and
 * exposed through a getter that never returns null. Process does nothing further.
 */
using System.Collections.Generic;
using MelleVel.GameTime;
using MelleVel.Server.Endpoints.Base.Wildcard;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class StateSaveResponse : BaseWildcardEndpointResponse<StateSave, StateSaveResponse>
    {
        #region Constructors and Destructors

        public StateSaveResponse()
        {
        }

        #endregion

        #region Properties

        [JsonProperty("conflict")]
        public bool HasConflict { get; set; }

        [JsonProperty("saved")]
        public bool DidSave { get; set; }

        [JsonProperty("loaded")]
        public bool DidLoad { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("others")]
        protected List<StateSaveResponseElements.ConflictingState> mOtherStates;

        [JsonIgnore]
        public List<StateSaveResponseElements.ConflictingState> OtherStates
        {
            // Creates and stores an empty list on first read when the key was missing, so later
            // reads return the same list.
            get { return mOtherStates ?? (mOtherStates = new List<StateSaveResponseElements.ConflictingState>()); }
        }

        #endregion

        #region Methods

        public override void Process(StateSave Request)
        {
        }

        #endregion
    }
}
