/*
 * Request for "players/data/saveFacebookToken" that sends the player ID added at creation and the
 * token supplied through SetAccessToken.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State;

namespace MelleVel.Server.Endpoints.Player
{
    public class DataSaveFacebookToken : BaseWildcardEndpointRequest<DataSaveFacebookToken,DataSaveFacebookTokenResponse>
    {
        public override string Endpoint { get { return "players/data/saveFacebookToken"; } }
        protected string PlayerID => PlayerStateManager.GetPlayerID();

        /// <summary>
        /// Stored under the "facebookToken" key; a repeat call replaces the earlier token. Returns
        /// this for chaining.
        /// </summary>
        public DataSaveFacebookToken SetAccessToken(string accessToken)
        {
            AddToRequest("facebookToken", accessToken);

            return this;
        }
        
        

        public override void OnCreated()
        {
            base.OnCreated();
            AddToRequest("playerID", PlayerID);
        }
    }
}
