namespace MelleVel.Scenes.Game
{
    /// <summary>
    ///     All avaliable interface types that are accepted as paramaters for UI related operations.
    /// </summary>
    public enum GameInterfaceType
    {
        /// <summary>
        /// Other = 0, so an uninitialized GameInterfaceType field reads as Other, not Gameplay.
        /// </summary>
        Other,
        Gameplay,
        Planting,
        Harvesting,
        Friends,
        Menu,
        InstantHarvest,
        PopupGeneric,
        PopupCropCollection,
        PopupGrowGoals,
        PopupOpenCrate,
        DjBoost,
        PlotUpgrades,
    }
}
