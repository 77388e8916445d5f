/*
 * Describes one saved state that the server reports as conflicting. It holds account IDs, device
 * and save IDs, a hash, the game data as a string, the device name and nickname, and a stats
 * summary. Stats is parsed into the protected "stats" field and read through a property that
 * creates an empty ConflictingStateDefaultLocationStats when none was sent.
 */
using MelleVel.GameTime;
using MelleVel.State.Elements;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements
{
    public class ConflictingState
    {
        #region Public
        [JsonProperty("id")]
        public string PlayerID;

        [JsonProperty("facebookID")]
        public string FacebookID;

        [JsonProperty("gameCenterID")]
        public string GameCenterID;

        [JsonProperty("saveDeviceID")]
        public string SaveDeviceID;

        [JsonProperty("saveID")]
        public string SaveID;

        [JsonProperty("hash")]
        public string Hash;

        [JsonProperty("gameData")]
        public string GameData;


        [JsonProperty("deviceName")]
        public string DeviceName;

        [JsonProperty("nickname")]
        public string Nickname;

        [JsonProperty("stats")]
        protected StateSaveResponseElements.ConflictingStateDefaultLocationStats mStats;

        [JsonIgnore]
        public StateSaveResponseElements.ConflictingStateDefaultLocationStats Stats
        {
            // Assigning null through the setter makes the next read create a fresh stats instance.
            get { return mStats ?? (mStats = new StateSaveResponseElements.ConflictingStateDefaultLocationStats()); }
            set { mStats = value; }
        }
        #endregion
        #region Constructors and Destructors
        public ConflictingState()
        {
        }
        #endregion
    }
}
