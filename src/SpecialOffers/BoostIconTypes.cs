/*
 * Boost icon kinds, numbered 0 to 3 in declaration order.
 */
namespace MelleVel.SpecialOffers
{
    public enum BoostIconTypes
    {
        DJProfit,
        LEDProfit,
        TimeSkip,
        GiveJar
    }
}
