/*
 * Gem card data kind: None 0 or Plot 1.
 */
namespace MelleVel.Settings.Elements
{
    public enum GemCardDataTypes
    {
        None,
        Plot
    }
}
