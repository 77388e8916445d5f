/*
 * Reward kinds 0 to 11; Coins is 0, so an unset field reads as Coins.
 */
namespace MelleVel.Settings.Elements
{
    public enum RewardType
    {
        Coins,
        Gems,
        Jars,
        GoldJar,
        Business,
        Cash,
        WoodCrate,
        BronzeCrate,
        SilverCrate,
        GoldCrate,
        ItemDecoration,
        Credit,
    }
}
