/*
 * Card scope: Global 0, Business 1 and Plot 2.
 */
namespace MelleVel.Settings.Elements.Cards.Base
{
    public enum CardTypes
    {
        Global,
        Business,
        Plot
    }
}
