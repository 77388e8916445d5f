/*
 * Holds the server's reply to a code claim: the claimed code and its list of rewards, read from
 * the "code" and "rewards" keys. Process leaves the data as parsed, and Rewards stays null if the
 * key is missing.
 */
using System.Collections.Generic;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Settings.Elements;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class CodeClaimResponse : BaseWildcardEndpointResponse<CodeClaim, CodeClaimResponse>
    {
        #region Constructors and Destructors

        public CodeClaimResponse()
        {
        }

        #endregion

        #region Properties

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("rewards")]
        public List<CodeClaimReward> Rewards { get; set; }

        #endregion

        #region Methods

        public override void Process(CodeClaim Request)
        {
        }

        #endregion
    }
}
