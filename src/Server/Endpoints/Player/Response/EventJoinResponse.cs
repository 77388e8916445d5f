/*
 * Reply type for joining an event. It declares no fields, and Process leaves everything as the
 * base response parsed it.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class EventJoinResponse : BaseWildcardEndpointResponse<EventJoin, EventJoinResponse>
    {
        #region Constructors and Destructors

        public EventJoinResponse()
        {
        }

        #endregion

        #region Methods

        public override void Process(EventJoin Request)
        {
        }

        #endregion
    }
}
