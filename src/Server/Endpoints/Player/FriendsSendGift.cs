/*
 * Request that sends a gift to a set of friend IDs, with an optional message. The IDs and message
 * are collected through chainable methods and written into the request data by Prepare only when
 * Call runs, so they can change up to the moment of sending.
 */
using System.Collections.Generic;
using System.Linq;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player
{
    public class FriendsSendGift : BaseWildcardEndpointRequest<FriendsSendGift, FriendsSendGiftResponse>
    {
        protected List<string> mFriendIDs;

        public override string Endpoint
        {
            get { return "players/friends/sendGift"; }
        }

        /// <summary>
        /// Created on first access, so AddFriend, AddFriendIDs and Prepare never see a null list.
        /// </summary>
        public List<string> FriendIDs
        {
            get
            {
                if (mFriendIDs == null)
                {
                    mFriendIDs = new List<string>();
                }

                return mFriendIDs;
            }
        }

        public string Message { get; set; }

        protected override void Prepare()
        {
            AddToRequest("playerID", PlayerStateManager.GetPlayerID());
            // Duplicates are removed and the list is sent as a JSON array string: adding "a", "b",
            // "a" sends ["a","b"].
            AddToRequest("friendID", JsonConvert.SerializeObject(FriendIDs.Distinct()));
            // No "msg" key is sent for a null or empty message.
            if (!string.IsNullOrEmpty(Message))
            {
                AddToRequest("msg", Message);
            }
        }

        public FriendsSendGift AddFriend(string playerID)
        {
            FriendIDs.Add(playerID);

            return this;
        }

        public FriendsSendGift AddFriendIDs(IEnumerable<string> Friends)
        {
            FriendIDs.AddRange(Friends);
            return this;
        }

        public FriendsSendGift AddMessage(string Message)
        {
            this.Message = Message;
            return this;
        }
    }
}
