/*
 * Serializable enum of 31 grow goal kinds, numbered 0 to 30. FourCorners, CropCircle,
 * DroneDilemma, PlantCrop and PlaceMachines are absent from AchievementGoalType. Shared names sit
 * at different integers there, so conversion between the two enums must go by name.
 */
using System;

namespace MelleVel.GrowGoal
{
    /// <summary>
    /// Determines the type of information that needs to be analysed to determine section progression completion
    /// </summary>
    [Serializable]
    public enum GrowGoalType
    {
        DroneTaps,
        Harvest,
        JarCollectHarvest,
        ActivateDj,
        ActivateLights,
        DuplicateJars,
        OpenJars,
        FourCorners,
        CropCircle,
        GiftsSent,
        GiftsReceived,
        XpDropsCollected,
        CoinSwipe,
        DogTaps,
        CashCollect,
        DroneDilemma,
        GemsSpent,
        PlantCrop,
        BakeSale,
        ClaimReward,
        CompleteGoals,
        OpenWoodCrates,
        OpenBronzeCrates,
        OpenSilverCrates,
        OpenGoldCrates,
        OpenPlatinumCrates,
        OpenGoldJars,
        FacebookConnect,
        PlaceMachines,
        WaterPlotXTimes,
        WaterBusinessXTimes,
    }
}
