/*
 * Abstract base for decoration assets: two icon sprites, a type fixed by each subclass, and the
 * object to clone, which is by default its own game object.
 */
using Mellevel.Assets;
using UnityEngine;

namespace MelleVel.ItemDecoration.Elements
{
    public abstract class RemoteDecorationItem : AssetContainer
    {
        public Sprite Icon;
        public Sprite IconOff;

        public abstract ItemDecorationType Type { get; }

        public virtual GameObject CloneObject => this.gameObject;
    }
}
