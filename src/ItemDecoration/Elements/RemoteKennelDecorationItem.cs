/*
 * Kennel-type decoration item that adds a DogsAnchor transform to the shared base.
 */
using UnityEngine;

namespace MelleVel.ItemDecoration.Elements
{
    public class RemoteKennelDecorationItem : RemoteDecorationItem
    {
        public Transform DogsAnchor;

        public override ItemDecorationType Type => ItemDecorationType.Kennel;

    }


}
