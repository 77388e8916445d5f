/*
 * Reply type for sending a gift to a friend. It declares no fields, and Process does nothing.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class FriendsSendGiftResponse : BaseWildcardEndpointResponse<FriendsSendGift, FriendsSendGiftResponse>
    {
        #region Constructors and Destructors

        public FriendsSendGiftResponse()
        {
        }

        #endregion

        #region Methods

        public override void Process(FriendsSendGift Request)
        {
        }

        #endregion
    }
}
