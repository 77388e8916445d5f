/*
 * Pairs the TournamentScore request with a response that declares no fields and whose Process step
 * does nothing.
 */
using MelleVel.Server.Endpoints.Base.Client;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class TournamentScoreResponse : BaseClientEndpointResponse<TournamentScore, TournamentScoreResponse>
    {
        #region implemented abstract members of BaseEndpointResponse

        public override void Process(TournamentScore Request) { }

        #endregion
    }
}
