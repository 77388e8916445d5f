/*
 * Serializable enum of 41 achievement goal kinds, numbered 0 to 40 in declaration order. Names it
 * shares with GrowGoalType have different integers here: Harvest is 15 here and 1 there. So the
 * two enums cannot be converted into each other by casting.
 */
namespace MelleVel.Achievement
{
    [System.Serializable]
    public enum AchievementGoalType
    {
        ActivateDj,
        ActivateLights,
        BakeSale,
        CashCollect,
        ClaimReward,
        CoinSwipe,
        CompleteGoals,
        DogTaps,
        DroneTaps,
        DuplicateJars,
        FacebookConnect,
        FacebookLike,
        GemsSpent,
        GiftsReceived,
        GiftsSent,
        Harvest,
        JarCollectHarvest,
        OpenBronzeCrates,
        OpenGoldCrates,
        OpenGoldJars,
        OpenJars,
        OpenPlatinumCrates,
        OpenSilverCrates,
        OpenWoodCrates,
        /// <summary>
        /// Declaration order stops being alphabetical from here, at value 24. Members added at the
        /// end keep every existing integer, but inserting one anywhere shifts all later values.
        /// </summary>
        WaterPlotXTimes,
        WaterBusinessXTimes,
        XpDropsCollected,
        TournamentXJoins,
        TournamentXWins,
        StrainsUnlocked,
        ReachLevel,
        StrainsUpgradeRegular,
        StrainsUpgradeMid,
        StrainsUpgradeDank,
        StrainsUpgradeFire,
        EventStrains,
        LedBoost,
        CollectCoinsDj,
        PlayGame,
        TwitterFollow,
        InstagramFollow,
    }
}
