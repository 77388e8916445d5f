namespace MelleVel.Location
{
    /// <summary>
    /// The type of unlocks available per location
    /// </summary>
    public enum LocationUnlockTypes
    {
        /// <summary>
        /// Harvest = 0 and Plot = 1 by position.
        /// </summary>
        Harvest,
        Plot,
    }
}
