/*
 * Three achievement categories: Claimable 0, Completed 1 and CurrentTier 2.
 */
namespace MelleVel.Achievement
{
    [System.Serializable]
    public enum AchievementOrderType
    {
        Claimable,
        Completed,
        CurrentTier
    }
}
