namespace MelleVel.DataTypes
{
    /// <summary>
    /// What unlocked a business for the player; sent with the unlock analytics.
    /// </summary>
    public enum UnlockedBusinessFrom
    {
        EventReward,
        AdminGift,
        RedeemCode,
        NewsletterSubscription,
        SpecialOffer,
        BongMenu
    }
}
