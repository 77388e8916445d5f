/*
 * Menu tab identifiers, from General 0 to Settings 7.
 */
namespace MelleVel.Scenes.Game.Menu
{
    public enum MenuTabs
    {
        General,
        Coins,
        Cash,
        Gems,
        GemsPlot,
        GoldBar,
        IAP,
        Settings
    }
}
