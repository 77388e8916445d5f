namespace MelleVel.Common
{
    /// <summary>
    ///     Used to restrict objects from being used on certein platforms.
    /// </summary>
    public enum Platforms
    {
        /// <summary>
        ///     Asset is accesible on all platforms.
        /// </summary>
        All,
        /// <summary>
        ///     Asset is accesible on the iOS platform.
        /// </summary>
        iOS,
        /// <summary>
        ///     Asset is accesible on the Android platform.
        /// </summary>
        Android,
    }
}
