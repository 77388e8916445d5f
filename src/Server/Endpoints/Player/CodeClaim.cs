/*
 * Request for the "players/codes/claim" operation that sends a code along with the player ID and
 * the current location ID, both added at creation.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State;

namespace MelleVel.Server.Endpoints.Player
{
    public class CodeClaim : BaseWildcardEndpointRequest<CodeClaim, CodeClaimResponse>
    {
        public override string Endpoint => "players/codes/claim";
        
        protected string PlayerID => PlayerStateManager.GetPlayerID();
        
        /// <summary>
        /// Overwrites any earlier code and returns this for chaining.
        /// </summary>
        public CodeClaim SetCode(string code)
        {
            AddToRequest("code", code);
            return this;
        }

        public override void OnCreated()
        {
            base.OnCreated();
            AddToRequest("playerID", PlayerID);
            AddToRequest("location", PlayerStateManager.CurrentLocationID);
        }
    }
}
