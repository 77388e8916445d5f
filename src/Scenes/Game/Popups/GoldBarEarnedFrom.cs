namespace MelleVel.Scenes.Game.Popups
{
    /// <summary>
    /// Where the gold bars shown by the gold bar reward popup came from; sent as the placement.
    /// </summary>
    public enum GoldBarEarnedFrom
    {
        None,
        RedeemCommunityCodeRewards,
        DailyRewardEvent,
        DailyReward,
        EventLeaderboardRewards,
        EventRewards,
        TournamentRewards
    }
}
