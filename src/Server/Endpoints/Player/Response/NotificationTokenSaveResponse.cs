/*
 * Reply to the push-token save, holding only the server's "saved" flag as a public field.
 */
using MelleVel.Server.Endpoints.Base.Client;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class NotificationTokenSaveResponse
        : BaseClientEndpointResponse<NotificationTokenSave, NotificationTokenSaveResponse>
    {
        #region Public

        /// <summary>
        /// True if the notification was saved.
        /// </summary>
        [JsonProperty("saved")]
        public bool Saved;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public NotificationTokenSaveResponse()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Process does nothing. Saved defaults to false when the key is missing, so a reply
        /// without that key reads as not saved.
        /// </summary>
        public override void Process(NotificationTokenSave Request)
        {
        }

        #endregion
    }
}
