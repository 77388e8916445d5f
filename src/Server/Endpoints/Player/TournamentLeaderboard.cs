/*
 * Requests the leaderboard of the tournament the player already joined, from
 * "players/tournament/leaderboard". The event is found by the player's stored join time rather
 * than by the currently active event. The leaderboard id also comes from the saved tournament
 * state.
 */
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Player.Response;

namespace MelleVel.Server.Endpoints.Player
{
    public class TournamentLeaderboard : BaseClientEndpointRequest<TournamentLeaderboard, TournamentLeaderboardResponse>
    {

        public override string Url
        {
            get
            {
                return "players/tournament/leaderboard";
            }
        }

        public override void OnCreated()
        {
            base.OnCreated();
			// Looking the event up at JoinedTime keeps the request tied to the event joined, even
			// if another event is active now.
			var activeEvent = GoalTournamentManager.GetEventActiveAtTime(PlayerStateManager.State.GoalTournamentState.JoinedTime);

            Data.Add("playerID", PlayerStateManager.GetPlayerID());
			Data.Add("eventID", activeEvent.Id);
			// The leaderboard id was stored when the player joined, so this request depends on
			// that saved state.
			Data.Add("leaderboardID", PlayerStateManager.State.GoalTournamentState.JoinedLeaderboardId);
        }
    }
}
