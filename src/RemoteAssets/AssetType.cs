namespace MelleVel.RemoteAssets
{
    /// <summary>
    /// Load priorities of remote assets by what they hold.
    /// </summary>
    public static class AssetType
    {
        /// <summary>
        /// The same priority the plots load a business's prefab container with.
        /// </summary>
        public const int Image = RemoteAssetsManager.Priorities.Strains;
    }
}
