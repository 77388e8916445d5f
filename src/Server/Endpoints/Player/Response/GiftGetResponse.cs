/*
 * Carries the admin gift setting returned by the gift request, read from the "gift" key into a
 * public field. Process leaves it untouched, and the field is null when no gift is sent.
 */
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.SpecialOffers;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class GiftGetResponse : BaseClientEndpointResponse<GiftGet, GiftGetResponse>
    {
        #region Public

        [JsonProperty("gift")]
        public AdminGiftSetting Gift;

        #endregion

        #region Constructors and Destructors

        public GiftGetResponse()
        {
        }

        #endregion

        #region Methods

        public override void Process(GiftGet Request)
        {
        }

        #endregion
    }
}
