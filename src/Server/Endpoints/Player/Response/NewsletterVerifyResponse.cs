using MelleVel.Server.Endpoints.Base.Wildcard;

namespace MelleVel.Server.Endpoints.Player.Response
{
    /// <summary>
    /// Response for <see cref="NewsletterVerify"/>
    /// </summary>
    public class NewsletterVerifyResponse : BaseWildcardEndpointResponse<NewsletterVerify, NewsletterVerifyResponse>
    {
        #region Constructors and Destructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public NewsletterVerifyResponse()
        {
        }
        #endregion

        #region Methods
        /// <inheritdoc/>
        public override void Process(NewsletterVerify Request)
        {
        }
        #endregion
    }
}
