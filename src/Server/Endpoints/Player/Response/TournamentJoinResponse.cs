/*
 * Reply to joining a tournament, carrying the group ID read from the "groupId" key. Process leaves
 * it untouched, and the field is null when the server omits it.
 */
using MelleVel.Server.Endpoints.Base.Client;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class TournamentJoinResponse
        : BaseClientEndpointResponse<TournamentJoin, TournamentJoinResponse>
    {
        #region Public

        [JsonProperty("groupId")]
        public string GroupId;

        #endregion

        #region Constructors and Destructors

        public TournamentJoinResponse()
        {
        }

        #endregion

        #region Methods

        public override void Process(TournamentJoin Request)
        {
        }

        #endregion
    }
}
