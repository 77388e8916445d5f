/*
 * Crate drop kinds: Gem 0, Jar 1, Coin 2 and Cash 3.
 */
namespace MelleVel.Settings.Elements.Crates
{
    public enum CrateDropTypes
    {
        Gem,
        Jar,
        Coin,
        Cash
    }
}
