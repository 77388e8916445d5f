/*
 * Rarity tiers in declaration order, from Common 0 to Fire 4.
 */
namespace MelleVel.ItemDecoration.Settings
{
    public enum ItemDecorationRarity
    {
        Common,
        Regular,
        Mids,
        Dank,
        Fire
    }
}
