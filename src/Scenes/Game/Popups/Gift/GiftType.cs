/*
 * Serializable gift kinds numbered 0 to 16. Appending a member keeps stored integers valid, while
 * inserting one shifts every later member.
 */
using System;

namespace MelleVel.Scenes.Game.Popups.Gift
{
    [Serializable]
    public enum GiftType
    {
        Coin,
        Gem,
        Seed,
        Jar,
        Season,
        Level,
        GemProfitMultiplier,
        TimeSpent,
        LEDProfit,
        DJProfit,
        Credit,
        GoldJar,
        Business,
        WoodCrate,
        BronzeCrate,
        SilverCrate,
        GoldCrate,
    }
}
