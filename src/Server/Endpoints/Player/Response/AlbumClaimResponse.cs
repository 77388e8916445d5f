/*
 * Holds the server's reply to an album claim, which is the access URL it returns. Process does
 * nothing, so callers read AccessURL as parsed.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class AlbumClaimResponse : BaseWildcardEndpointResponse<AlbumClaim, AlbumClaimResponse>
    {
        #region Constructors and Destructors

        public AlbumClaimResponse()
        {
        }

        #endregion

        #region Properties

        [JsonProperty("accessURL")]
        public string AccessURL { get; set; }

        #endregion

        #region Methods

        public override void Process(AlbumClaim Request)
        {
        }

        #endregion
    }
}
