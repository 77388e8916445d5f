/*
 * Each placement carries an explicit integer from 0 to 7, so values stay fixed even if the source
 * order changes.
 */
namespace MelleVel.Monetization
{
    public enum AdPlacement : int
    {
        Harvest = 0,
        DailyDouble = 1,
        IAP = 2,
        FriendsBoost = 3,
        MusicBoost = 4,
        LightsBoost = 5,
        GrowGoalSkipCooldown = 6,
        TurntableBoost = 7,
    }
}
