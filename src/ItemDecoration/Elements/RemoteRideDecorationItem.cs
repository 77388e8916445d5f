/*
 * Ride-type decoration item that clones its first child instead of itself.
 */
using UnityEngine;

namespace MelleVel.ItemDecoration.Elements
{
    public class RemoteRideDecorationItem : RemoteDecorationItem
    {
        public Sprite PopupIcon;

        public override ItemDecorationType Type => ItemDecorationType.Ride;

        public override GameObject CloneObject
        {
            get
            {
                // Needs at least one child. The name is built from the parent's name each time, so
                // repeated reads don't stack the suffix.
                var ParentO = base.CloneObject.transform.GetChild(0).gameObject;
                ParentO.name = base.CloneObject.name + " [Truck]";
                return ParentO;
            }
        }
    }
}
