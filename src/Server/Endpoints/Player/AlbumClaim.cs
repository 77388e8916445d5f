/*
 * Request for the "players/albums/claim" operation that sends the player ID plus an album's ID and
 * transaction ID.
 */
using MelleVel.Album.States;
using MelleVel.GameTime;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State;

namespace MelleVel.Server.Endpoints.Player
{
    public class AlbumClaim : BaseWildcardEndpointRequest<AlbumClaim,AlbumClaimResponse>
    {
        public override string Endpoint => "players/albums/claim";
        
        protected string PlayerID => PlayerStateManager.GetPlayerID();
        
        /// <summary>
        /// Both fields go through AddToRequest, so calling again with another album overwrites the
        /// earlier values. Returns this for chaining.
        /// </summary>
        public AlbumClaim SetAlbum(AlbumState State)
        {
            AddToRequest("albumID", State.AlbumID);
            AddToRequest("transactionID",State.TransactionID);
            return this;
        }



        public override void OnCreated()
        {
            base.OnCreated();
            AddToRequest("playerID", PlayerID);
        }
    }
}
