/*
 * Builds the request that joins the player to the current goal tournament at
 * "players/tournament/join". The Facebook manager arrives through the Zenject-injected Construct
 * method. OnCreated reads it, so injection must have run before OnCreated. The request sends the
 * player id, the active event's id, and the reward tier computed for this player. It adds the
 * Facebook id and the build id only when they are available.
 */
using MelleVel.Build;
using MelleVel.Facebook;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Player.Response;
using Zenject;

namespace MelleVel.Server.Endpoints.Player
{
    public class TournamentJoin : BaseClientEndpointRequest<TournamentJoin, TournamentJoinResponse>
    {

        /// <summary>
        /// Assigned only in Construct. OnCreated uses it to read the Facebook id.
        /// </summary>
        private FacebookManager FacebookManager;

        public override string Url
        {
            get
            {
                return "players/tournament/join";
            }
        }

        public override void OnCreated()
        {
            base.OnCreated();

            // The join targets whichever event is active now. Compare TournamentLeaderboard, which
            // looks the event up by the time the player joined.
            var activeEvent = GoalTournamentManager.ActiveTournamentEvent;

            Data.Add("playerID", PlayerStateManager.GetPlayerID());
            if (!string.IsNullOrEmpty(FacebookManager.FacebookID))
            {
                Data.Add("facebookID", FacebookManager.FacebookID);
            }
            Data.Add("eventID", activeEvent.Id);
            // The tier comes from the event itself, computed against the player's state.
            Data.Add("tierID", activeEvent.GetPlayerRewardTier(PlayerStateManager));
            if (BuildConfigurationManager.BuildConfiguration != null)
            {
                Data.Add("buildID", BuildConfigurationManager.BuildConfiguration.BuildID);
            }
        }

        /// <summary>
        /// Zenject method injection sets the Facebook manager here.
        /// </summary>
        [Inject]
        public void Construct(FacebookManager facebookManager)
        {
            FacebookManager = facebookManager;
        }
    }
}
