/*
 * Crate skins, from Wood 0 to Platinum 4.
 */
namespace MelleVel.Settings.Elements.Crates
{
    public enum CrateSkinType
    {
        Wood,
        Bronze,
        Silver,
        Gold,
        Platinum
    }
}
