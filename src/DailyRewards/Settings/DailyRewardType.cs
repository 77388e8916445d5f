/*
 * Daily reward kinds numbered 0 to 21. Singular and plural spellings, such as Coin and Coins or
 * CrateWooden and WoodCrate, are separate members with distinct values.
 */
namespace MelleVel.DailyRewards.Settings
{
    public enum DailyRewardType
    {
        Coin,
        Coins,
        Cash,
        Gem,
        Gems,
        Jar,
        Jars,
        GoldenJar,
        GoldJar,
        GoldJars,
        XP,
        TimeSkip,
        CrateWooden,
        WoodCrate,
        CrateBronze,
        BronzeCrate,
        CrateSilver,
        SilverCrate,
        CrateGold,
        GoldCrate,
        CratePlatinum,
        Credit,
    }
}
