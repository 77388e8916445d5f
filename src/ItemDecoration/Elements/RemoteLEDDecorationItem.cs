/*
 * LED-type decoration item that adds a PopupIcon sprite to the shared base.
 */
using UnityEngine;

namespace MelleVel.ItemDecoration.Elements
{
    public class RemoteLEDDecorationItem : RemoteDecorationItem
    {
        public Sprite PopupIcon;
        public override ItemDecorationType Type => ItemDecorationType.LED;
    }
}
