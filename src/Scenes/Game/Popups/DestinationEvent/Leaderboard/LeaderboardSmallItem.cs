/*
 * Leaderboard row type with no members; all display logic is inherited.
 */
namespace MelleVel.Scenes.Game.Popups.DestinationEvent.Leaderboard
{
    public class LeaderboardSmallItem : BaseLeaderboardItem
    {

    }
}
