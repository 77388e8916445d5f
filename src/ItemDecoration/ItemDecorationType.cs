/*
 * Decoration slot kinds; None is 6, so an unset value reads as Ride.
 */
namespace MelleVel.ItemDecoration
{
    public enum ItemDecorationType
    {
        Ride,
        Kennel,
        LED,
        Couch,
        Drone,
        Base,
        None,
        ComingSoon,
        InstantHarvest
    }
}
