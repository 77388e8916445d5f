/*
 * A friend record that may hold a player id, a Facebook id and a name. It is serialized with
 * Json.NET, while its Zenject-injected collaborators are excluded from serialization. Merge fills
 * only the missing fields from other records, with the first non-empty value winning, and
 * un-deletes the friend. GetName returns the cached name or fetches it through FacebookManager and
 * caches it.
 */
using MelleVel.GameTime;
using MelleVel.Facebook;
using Newtonsoft.Json;

using MelleVel.Server;
using System.Linq;
using MelleVel.State;

using Zenject;

namespace MelleVel.Friends {

    public class Friend {

        /// <summary>
        /// Injected rather than serialized; the three managers must be injected before the methods
        /// that use them are called.
        /// </summary>
        [System.NonSerialized]
        [JsonIgnore]
        [Inject]
        protected FacebookManager FacebookManager = null;

        [System.NonSerialized]
        [JsonIgnore]
        [Inject]
        protected PlayerStateManager PlayerStateManager = null;

        [System.NonSerialized]
        [JsonIgnore]
        [Inject]
        protected TimeManager TimeManager = null;

        /// <summary>
        /// DefaultValueHandling.Ignore omits null strings, a zero timestamp and a false deleted
        /// flag from the output JSON.
        /// </summary>
        [JsonProperty("playerID", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PlayerID { get; set; }

        [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FacebookID { get; set; }

        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FacebookName { get; set; }

        [JsonProperty("lastSent", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long LastSentDateTime { get; set; }

        /// <summary>
        /// The protected backing property is still bound by its JsonProperty. Deserialization
        /// writes it directly, so loading does not trigger the active-friends refresh that the
        /// public setter does.
        /// </summary>
        [JsonProperty("statusDeleted", DefaultValueHandling = DefaultValueHandling.Ignore)]
        protected bool mStatusDeleted { get; set; }
        [JsonIgnore]
        public bool StatusDeleted {
            get {
                return mStatusDeleted;
            }
            set {
                mStatusDeleted = value;
                // Every assignment, even of an unchanged value, refreshes the active friends list
                // through the injected PlayerStateManager.
                PlayerStateManager.FriendsState.RefreshActiveFriends();
            }
        }

        [JsonIgnore]
        public bool HasPlayerID {
            get {
                return !string.IsNullOrEmpty(PlayerID);
            }
        }

        [JsonIgnore]
        public bool HasFacebookID {
            get {
                return !string.IsNullOrEmpty(FacebookID);
            }
        }

        [JsonIgnore]
        public bool HasFacebookName {
            get {
                return !string.IsNullOrEmpty(FacebookName);
            }
        }

        /// <summary>
        /// Stores TimeManager.Time in the units TimeManager uses.
        /// </summary>
        public void OnGiftSent() {
            LastSentDateTime = TimeManager.Time;
        }

        /// <summary>
        /// For example, with PlayerID missing and others [{PlayerID null}, {PlayerID "p2"}],
        /// PlayerID becomes "p2". An empty array leaves missing fields null. StatusDeleted is reset
        /// and a refresh triggered even when nothing was merged.
        /// </summary>
        public void Merge(params Friend[] Friends) {
            if (!HasPlayerID) {
                PlayerID = Friends.Where(x => x.HasPlayerID).Select(x => x.PlayerID).FirstOrDefault();
            }
            if (!HasFacebookID) {
                FacebookID = Friends.Where(x => x.HasFacebookID).Select(x => x.FacebookID).FirstOrDefault();
            }
            if (!HasFacebookName) {
                FacebookName = Friends.Where(x => x.HasFacebookName).Select(x => x.FacebookName).FirstOrDefault();
            }
            StatusDeleted = false;
        }

        /// <summary>
        /// Leaderboard items carry no Facebook name, so FacebookName is left untouched.
        /// </summary>
        public void Merge(params FriendLeaderboardItem[] Friends) {
            if (!HasPlayerID) {
                PlayerID = Friends.Where(x => x.HasPlayerID).Select(x => x.PlayerID).FirstOrDefault();
            }
            if (!HasFacebookID) {
                FacebookID = Friends.Where(x => x.HasFacebookID).Select(x => x.FacebookID).FirstOrDefault();
            }
            StatusDeleted = false;
        }

        /// <summary>
        /// A cached name, or null when there is no Facebook id, is delivered synchronously. These
        /// two paths do not null-check CallBack. The remote path is asynchronous, and when the
        /// lookup fails the callback never runs.
        /// </summary>
        public void GetName(System.Action<string> CallBack) {
            if (HasFacebookName) {
                CallBack.Invoke(FacebookName);
                return;
            }
            if (!HasFacebookID) {
                CallBack.Invoke(null);
                return;
            }
            FacebookManager.GetUsername(FacebookID,
               delegate (string RemoteName) {
                   FacebookName = RemoteName;
                   if (CallBack != null) {
                       CallBack.Invoke(RemoteName);
                   }
               }
            );
        }

    }

}
