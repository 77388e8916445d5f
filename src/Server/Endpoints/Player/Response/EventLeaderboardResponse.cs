/*
 * Models the event leaderboard reply: a ranked list, the current player's entry, the "Befores",
 * "Afters" and "Friends" lists, and the total player count. The last three lists are bound to
 * protected properties and exposed through getters that create an empty list when the server left
 * the key out, so callers never see null there. Process does no further work.
 */
using System.Collections.Generic;
using MelleVel.DataTypes;
using MelleVel.Server.Endpoints.Base.Wildcard;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response
{
    /// <summary>
    /// One leaderboard row. Score uses the game's Currency type rather than a plain number, and
    /// IsCurrentPlayer is read from a key spelled with a capital I.
    /// </summary>
    public class EventLeaderboardItem
    {
        #region Constructors and Destructors

        public EventLeaderboardItem()
        {
        }

        #endregion

        #region Properties

        [JsonProperty("playerID")]
        public string PlayerID { get; set; }

        [JsonProperty("nickname")]
        public string Nickname { get; set; }

        [JsonProperty("facebookID")]
        public string FacebookID { get; set; }

        [JsonProperty("score")]
        public Currency Score { get; set; }

        [JsonProperty("rank")]
        public int Rank { get; set; }

        [JsonProperty("IsCurrentPlayer")]
        public bool IsCurrentPlayer { get; set; }

        #endregion
    }

    public class EventLeaderboardResponse : BaseWildcardEndpointResponse<EventLeaderboard, EventLeaderboardResponse>
    {
        #region Constructors and Destructors

        public EventLeaderboardResponse()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Unlike the lazily created lists below, List and Player stay null if the reply lacks
        /// them.
        /// </summary>
        [JsonProperty("List")]
        public List<EventLeaderboardItem> List { get; set; }

        [JsonProperty("Player")]
        public EventLeaderboardItem Player { get; set; }
        
        /// <summary>
        /// This property is protected, but Json.NET still fills it because it carries the
        /// JsonProperty attribute.
        /// </summary>
        [JsonProperty("Afters")]
        protected List<EventLeaderboardItem> mAfter { get; set; }

        [JsonIgnore]
        public List<EventLeaderboardItem> After
        {
            // On the first read with nothing parsed, it creates and keeps an empty list, so later
            // reads return that same instance.
            get
            {
                if (mAfter == null)
                {
                    mAfter = new List<EventLeaderboardItem>();
                }

                return mAfter;
            }
        }
        
        [JsonProperty("Befores")]
        protected List<EventLeaderboardItem> mBefore { get; set; }

        [JsonIgnore]
        public List<EventLeaderboardItem> Before
        {
            get
            {
                if (mBefore == null)
                {
                    mBefore = new List<EventLeaderboardItem>();
                }

                return mBefore;
            }
        }

        /// <summary>
        /// The total count uses Currency, like Score, rather than an int.
        /// </summary>
        [JsonProperty("totalPlayers")]
        public Currency TotalPlayers { get; set; }
        
        [JsonProperty("Friends")]
        protected List<EventLeaderboardItem> mFriends { get; set; }
        [JsonIgnore]
        public List<EventLeaderboardItem> Friends
        {
            get
            {
                // Same lazy pattern as After and Before: the "Friends" key fills the protected
                // property, and this getter only creates a list when the key was missing.
                if (mFriends == null)
                {
                    mFriends = new List<EventLeaderboardItem>();
                }

                return mFriends;
            }
        }

        #endregion

        #region Methods

        public override void Process(EventLeaderboard Request)
        {
        }

        #endregion
    }
}
