/*
 * Harvest routes: Free 0, Ads 1, Gems 2 and Coins 3.
 */
namespace MelleVel.Settings.Elements
{
    public enum HarvestTypes
    {
        Free,
        Ads,
        Gems,
        Coins
    }
}
