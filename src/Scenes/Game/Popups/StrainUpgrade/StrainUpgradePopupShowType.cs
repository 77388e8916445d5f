/*
 * Popup display mode: Normal 0 or Unique 1.
 */
namespace MelleVel.Scenes.Game.Popups.StrainUpgrade
{
    public enum StrainUpgradePopupShowType
    {
        Normal,
        Unique
    }
}
