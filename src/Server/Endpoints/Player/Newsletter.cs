/*
 * Two request types build calls to the newsletter assign and verify endpoints. Each carries an
 * email, set through a chainable setter, and the current player ID, added in OnCreated. Both
 * values go into the same request data through AddToRequest.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State;

namespace MelleVel.Server.Endpoints.Player
{
    /// <summary>
    /// Endpoint responsible for assigning a player to the automatic newsletter.
    /// </summary>
    public class NewsletterAssign : BaseWildcardEndpointRequest<NewsletterAssign, NewsletterAssignResponse>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NewsletterAssign()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Relative server path of the assign call.
        /// </summary>
        public override string Endpoint
        {
            get { return "players/newsletter/assign"; }
        }

        /// <summary>
        /// Read from PlayerStateManager on each access, so the value sent is whatever ID is current
        /// when OnCreated runs.
        /// </summary>
        protected string PlayerID => PlayerStateManager.GetPlayerID();

        #endregion

        #region Methods

        /// <summary>
        /// Returns this so the call can be chained straight after the request is created.
        /// </summary>
        public NewsletterAssign SetEmail(string Email)
        {
            AddToRequest("email", Email);
            return this;
        }

        public override void OnCreated()
        {
            // The base setup runs first, and then the player ID is added on top of it.
            base.OnCreated();

            AddToRequest("playerID", PlayerID);
        }

        #endregion
    }

    /// <summary>
    /// Endpoint responsible for verifying a player's newsletter subscription.
    /// </summary>
    public class NewsletterVerify : BaseWildcardEndpointRequest<NewsletterVerify, NewsletterVerifyResponse>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NewsletterVerify()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Path of the verify call; its request body has the same two keys as the assign request.
        /// </summary>
        public override string Endpoint
        {
            get { return "players/newsletter/verify"; }
        }

        protected string PlayerID => PlayerStateManager.GetPlayerID();

        #endregion

        #region Methods

        public NewsletterVerify SetEmail(string Email)
        {
            AddToRequest("email", Email);
            return this;
        }

        public override void OnCreated()
        {
            base.OnCreated();

            // The player ID is read at creation time, as in the assign request.
            AddToRequest("playerID", PlayerID);
        }

        #endregion
    }
}
