/*
 * Reply to the Facebook token save request. It reads no fields and its Process does nothing, so it
 * holds no data beyond what the base response keeps.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class DataSaveFacebookTokenResponse
        : BaseWildcardEndpointResponse<DataSaveFacebookToken, DataSaveFacebookTokenResponse>
    {
        #region Constructors and Destructors

        public DataSaveFacebookTokenResponse()
        {
        }

        #endregion

        #region Methods

        public override void Process(DataSaveFacebookToken Request)
        {
        }

        #endregion
    }
}
