/*
 * Request for the friends leaderboard. It sends the player ID and a serialized list of the
 * player's active friends, each reduced to its player ID and Facebook ID.
 */
using System.Linq;
using MelleVel.Notification;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Dependency;
using MelleVel.Friends;
using MelleVel.State;
using Newtonsoft.Json;
using Zenject;

namespace MelleVel.Server.Endpoints.Player
{
    public class FriendsLeaderboard : BaseWildcardEndpointRequest<FriendsLeaderboard, FriendsLeaderboardResponse>
    {
        public override string Endpoint
        {
            get { return "players/friends/leaderboard"; }
        }

        public override void OnCreated()
        {
            base.OnCreated();

            var FriendChunks = PlayerStateManager.FriendsState.ActiveFriends.Select(x => new FriendSerialized
            {
                FacebookID = x.FacebookID,
                PlayerID = x.PlayerID
            }).ToArray();

            // The array has one entry per active friend and is empty when there are none.
            // DependencyManager serializes it before it is added under "friends".
            var Friends = DependencyManager.Serialize(FriendChunks);

            AddToRequest("playerID", PlayerStateManager.GetPlayerID());
            AddToRequest("friends", Friends);
        }

        public class FriendSerialized
        {
            /// <summary>
            /// With Newtonsoft.Json, these fields are written under the short keys pID and fID.
            /// </summary>
            [JsonProperty("pID")]
            public string PlayerID;
            [JsonProperty("fID")]
            public string FacebookID;
        }
    }
}
