/*
 * Achievement reward kinds, numbered from Coins 0 to GoldCrate 8; Coins is the default value.
 */
namespace MelleVel.Achievement
{
    public enum AchievementRewardType
    {
        Coins,
        Cash,
        Gems,
        Jars,
        GoldJars,
        WoodCrate,
        BronzeCrate,
        SilverCrate,
        GoldCrate,
    }
}
