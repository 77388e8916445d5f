/*
 * Goal tournament reward kinds; Gems is 0, so an unset field reads as Gems.
 */
namespace MelleVel.GoalTournament
{
    public enum GoalTournamentRewardType
    {
        Gems,
        Jars,
        WoodCrate,
        BronzeCrate,
        SilverCrate,
        GoldCrate,
        GoldJar,
        Credit,
    }
}
