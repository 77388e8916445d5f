/*
 * Reply type for the event score call. It declares no fields, and Process leaves everything as
 * parsed.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class EventScoreResponse : BaseWildcardEndpointResponse<EventScore, EventScoreResponse>
    {
        #region Constructors and Destructors

        public EventScoreResponse()
        {
        }

        #endregion

        #region Methods

        public override void Process(EventScore Request)
        {
        }

        #endregion
    }
}
