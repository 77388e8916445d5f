/*
 * Builds the request that submits to "players/tournament/score". It sends the player id, the
 * active event id, the stored leaderboard id, and the current game time as "stamp".
 */
using MelleVel.GameTime;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Player.Response;

namespace MelleVel.Server.Endpoints.Player
{
	public class TournamentScore : BaseClientEndpointRequest<TournamentScore, TournamentScoreResponse>
	{
		#region implemented abstract members of BaseCryptEndpoint
		
		public override string Url {
			get {  
				return "players/tournament/score";
			}
		}
		
		#endregion
		
		public override void OnCreated ()
		{
			base.OnCreated ();
			// Unlike the leaderboard request, this uses the event active now and not the one found
			// by join time.
			var activeEvent = GoalTournamentManager.ActiveTournamentEvent;
			
			Data.Add("playerID", PlayerStateManager.GetPlayerID());
			Data.Add("eventID", activeEvent.Id);
			Data.Add("leaderboardID", PlayerStateManager.State.GoalTournamentState.JoinedLeaderboardId);
			// The time value comes from TimeManager.Time and is sent as "stamp".
			Data.Add("stamp", TimeManager.Time);
		}
	}
}
