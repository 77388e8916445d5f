/*
 * Gift fetch request that derives directly from the client base. Its Url is therefore the route
 * itself, not the shared "api" with an endpoint field. Creation adds the player ID.
 */
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State;

namespace MelleVel.Server.Endpoints.Player
{
    public class GiftGet : BaseClientEndpointRequest<GiftGet, GiftGetResponse>
    {
        public override string Url
        {
            get { return "players/gift/get"; }
        }

        public override void OnCreated()
        {
            base.OnCreated();
            Data.Add("playerID", PlayerStateManager.GetPlayerID());
        }
    }
}
