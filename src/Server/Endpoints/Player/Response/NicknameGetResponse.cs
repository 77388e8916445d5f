/*
 * Carries the nickname the server returns under the "nickname" key. Process does nothing, so the
 * value is used as parsed and is null if the key is absent.
 */
using MelleVel.Server.Endpoints.Base.Client;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class NicknameGetResponse
        : BaseClientEndpointResponse<NicknameGet, NicknameGetResponse>
    {
        #region Public

        [JsonProperty("nickname")]
        public string Nickname;

        #endregion

        #region Constructors and Destructors

        public NicknameGetResponse()
        {
        }

        #endregion

        #region Methods

        public override void Process(NicknameGet Request)
        {
        }

        #endregion
    }
}
