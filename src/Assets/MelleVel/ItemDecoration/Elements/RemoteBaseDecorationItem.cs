/*
 * Base-type decoration asset that adds only a plot background sprite to the shared decoration
 * item.
 */
using Mellevel.Assets;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Elements;
using UnityEngine;

namespace Assets.MelleVel.ItemDecoration.Elements
{
    public class RemoteBaseDecorationItem : RemoteDecorationItem
    {
        public Sprite PlotBackground;

        public override ItemDecorationType Type => ItemDecorationType.Base;
    }
}
