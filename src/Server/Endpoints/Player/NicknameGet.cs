using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Player.Response;


namespace MelleVel.Server.Endpoints.Player
{
    /// <summary>
    /// Endpoint to request the player's nickname from the server.
    /// </summary>
    public class NicknameGet : BaseClientEndpointRequest<NicknameGet, NicknameGetResponse>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NicknameGet()
        {
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override string Url
        {
            // Sends no extra fields; the server answers with the nickname in NicknameGetResponse.
            get { return "players/nickname/get"; }
        }

        #endregion
    }
}
