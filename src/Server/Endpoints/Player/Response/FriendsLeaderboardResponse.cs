/*
 * Holds the friends leaderboard reply: InboxGift entries and friend rows. Each is parsed into a
 * protected JSON property and exposed through a getter that never returns null. Process cleans the
 * friend rows after parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Friends;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.State;
using Newtonsoft.Json;
using Zenject;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class FriendsLeaderboardResponse : BaseWildcardEndpointResponse<FriendsLeaderboard, FriendsLeaderboardResponse>
    {
        #region Constructors and Destructors

        public FriendsLeaderboardResponse()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Injected by Zenject and kept out of both .NET and Json.NET serialization.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected PlayerStateManager PlayerStateManager;

        [JsonProperty("gifts")]
        protected List<InboxGift> mGifts { get; set; }

        [JsonIgnore]
        public List<InboxGift> Gifts
        {
            get
            {
                if (mGifts == null)
                {
                    mGifts = new List<InboxGift>();
                }

                return mGifts;
            }
        }

        [JsonProperty("friends")]
        protected List<FriendLeaderboardItem> mFriends { get; set; }

        [JsonIgnore]
        public List<FriendLeaderboardItem> Friends
        {
            get
            {
                if (mFriends == null)
                {
                    mFriends = new List<FriendLeaderboardItem>();
                }

                return mFriends;
            }
        }

        #endregion

        #region Methods

        public override void Process(FriendsLeaderboard Request)
        {
            // Drops null rows that the JSON array may contain; for example [a, null, b] becomes
            // [a, b]. A missing key yields an empty list, because the getter creates one first.
            mFriends = Friends.Where(x => x != null).ToList();
        }

        #endregion
    }
}
