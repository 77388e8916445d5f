namespace MelleVel.Location
{
    /// <summary>
    ///     Determines if a location can be switched to and loaded by the player.
    /// </summary>
    public enum LocationTypes
    {
        /// <summary>
        ///     Location is available to everyone.
        /// </summary>
        Main,
        /// <summary>
        ///     Location is available to event users only.
        /// </summary>
        Event,
        /// <summary>
        /// Boulder = 2 by position, so adding a type before it shifts its stored value.
        /// </summary>
        Boulder,
    }
}
