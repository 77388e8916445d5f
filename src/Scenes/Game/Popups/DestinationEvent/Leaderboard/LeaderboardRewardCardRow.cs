/*
 * Leaderboard reward row type reusing the tournament row without changes.
 */
using MelleVel.Scenes.Game.Popups.GoalTournament;

namespace MelleVel.Scenes.Game.Popups.DestinationEvent.Leaderboard
{
    public class LeaderboardRewardCardRow : TournamentRewardCardRow
    {
    }
}
