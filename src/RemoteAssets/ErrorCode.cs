namespace MelleVel.RemoteAssets
{
    /// <summary>
    /// NoInternetAndCache = 0 is also the value of an unset ErrorCode, so a zeroed result reads as
    /// that code.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// There is no internet connection and asset has not been cached before
        /// </summary>
        NoInternetAndCache,
        /// <summary>
        /// Timeout during download
        /// </summary>
        Timeout,
        /// <summary>
        /// The error returned from the server
        /// </summary>
        ServerError,
        /// <summary>
        /// If developer specifies an asset that doesn't not exist this error is returned.
        /// Example: playing sound that is not in server
        /// </summary>
        AssetNotFound
    }
}
