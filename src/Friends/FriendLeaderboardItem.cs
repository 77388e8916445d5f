/*
 * A leaderboard entry read from JSON, holding player and Facebook ids, a nickname and stats.
 * Nickname prefers "nickname" and falls back to "tmp_nickname", returning null when both are
 * empty. OriginalItem can link the entry to a Friend record.
 */
using Newtonsoft.Json;

namespace MelleVel.Friends {

    public class FriendLeaderboardItem {

        [JsonProperty("id")]
        public string PlayerID { get; set; }

        [JsonProperty("facebookID")]
        public string FacebookID { get; set; }

        /// <summary>
        /// Protected properties are still bound by Json.NET because of their JsonProperty
        /// attributes.
        /// </summary>
        [JsonProperty("nickname")]
        protected string mNickname { get; set; }
        [JsonProperty("tmp_nickname")]
        protected string mTMP_Nickname { get; set; }
        /// <summary>
        /// HasNickname is true when either source is non-empty.
        /// </summary>
        [JsonIgnore]
        public string Nickname {
            get {
                if (!string.IsNullOrEmpty(mNickname)) {
                    return mNickname;
                }
                if (!string.IsNullOrEmpty(mTMP_Nickname)) {
                    return mTMP_Nickname;
                }
                return null;
            }
        }

        [JsonProperty("stats")]
        public FriendLeaderboardItemStat Stats { get; set; }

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
        public bool HasNickname {
            get {
                return !string.IsNullOrEmpty(Nickname);
            }
        }

        /// <summary>
        /// Not part of the JSON; it holds the linked Friend only after something assigns it.
        /// </summary>
        [JsonIgnore]
        public Friend OriginalItem { get; set; }
    }

}
