/*
 * Boost granted by a decoration; None is 0, the default.
 */
namespace MelleVel.ItemDecoration.Settings
{
    public enum ItemDecorationBoostTypes
    {
        None,
        LED,
        InstantHarvest
    }
}
