/*
 * Special offer item kinds, 0 to 14. JarsNoIcon is a separate member at 14, apart from Jars at 6.
 */
using UnityEngine;

namespace MelleVel.Scenes.Game.Popups.SpecialOffer
{
    public enum OfferItemType
    {
        DJProfit,
        LEDProfit,
        TimeSkip,
        Coins,
        Cash,
        Gems,
        Jars,
        GoldJars,
        GoldBars,
        WoodCrates,
        BronzeCrates,
        SilverCrates,
        GoldCrates,
        Strain,
        JarsNoIcon
    }
}
