namespace MelleVel.Scenes.Game.Popups.CommunityCodes
{
    /// <summary>
    /// Base error codes from the server
    /// </summary>
    public enum RedeemCommunityCodeErrorCode
    {
        /// <summary>
        /// Numbers mirror the server's error codes. 0 is also an unset field's value, so it reads
        /// as UNKNOWN_ERROR.
        /// </summary>
        UNKNOWN_ERROR = 0,
        EXPIRED = 1,
        NOT_VALID_FOR_LOCATION = 2,
        NOT_ALLOWED = 3,
        INVALID_CODE = 4,
        ALREADY_CLAIMED = 5,
        INTERNET_ERROR = 6
    }
}
