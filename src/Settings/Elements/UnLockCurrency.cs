/*
 * Unlock currency: GoldBar 0, Gem 1, Coin 2 and Cash 3.
 */
namespace MelleVel.Settings.Elements
{
    public enum UnLockCurrency
    {
        GoldBar,
        Gem,
        Coin,
        Cash
    }
}
