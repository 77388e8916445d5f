/*
 * A data holder that pairs a product's icon sprite with its prefab.
 */
using UnityEngine;
using Mellevel.Assets;

namespace MelleVel.RemoteAssets.RemoteComponents
{
    public class RemoteProduct : AssetContainer
    {
        public Sprite Icon;
        public GameObject Prefab;
    }
}
