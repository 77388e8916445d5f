using MelleVel.Server.Endpoints.Base.Wildcard;

namespace MelleVel.Server.Endpoints.Player.Response
{
    /// <summary>
    /// Response for <see cref="NewsletterAssign"/>
    /// </summary>
    public class NewsletterAssignResponse : BaseWildcardEndpointResponse<NewsletterAssign, NewsletterAssignResponse>
    {
        #region Constructors and Destructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public NewsletterAssignResponse()
        {
        }
        #endregion

        #region Methods
        /// <inheritdoc/>
        public override void Process(NewsletterAssign Request)
        {
        }
        #endregion
    }
}
