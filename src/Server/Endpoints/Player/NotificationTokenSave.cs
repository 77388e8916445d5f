/*
 * Builds the request that sends the device's push-notification token to the server. Along with the
 * token it sends the build ID, the platform name and the player ID, each where available. All of
 * these fields are added in OnCreated after the base setup.
 */
using MelleVel.Build;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Player.Response;


namespace MelleVel.Server.Endpoints.Player
{
    /// <summary>
    /// Endpoint to save the pushnotification token on server side of the game.
    /// </summary>
    public class NotificationTokenSave : BaseClientEndpointRequest<NotificationTokenSave, NotificationTokenSaveResponse>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NotificationTokenSave()
        {
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override string Url
        {
            get { return "players/data/notifsSaveToken"; }
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override void OnCreated()
        {
            base.OnCreated();

            // The build ID is sent only when a build configuration is loaded; otherwise the key is
            // left out.
            if (BuildConfigurationManager.BuildConfiguration != null)
            {
                var buildId = BuildConfigurationManager.BuildConfiguration.BuildID;
                Data.Add("buildID", buildId);
            }

            // The token is taken from NotificationManager at creation time.
            Data.Add("pnToken", NotificationManager.GetDeviceToken());

            var platform = string.Empty;
            platform = "android";

            // The platform value sent is "android".
            Data.Add("platform", platform);

            var playerid = PlayerStateManager.GetPlayerID();

            // A null or empty player ID is left out rather than sent empty.
            if (string.IsNullOrEmpty(playerid) == false)
            {
            	Data.Add("playerID", playerid);
            }
        }

        #endregion
    }
}
