/*
 * Temporarily moves child sprite renderers from some sorting layers to others and later puts them
 * back. SwitchToLayer records a map from new layer to old, and RestoreLayer reverses it and clears
 * the map. The calls must therefore alternate: a second switch before a restore does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelleVel.Common {

    public class SortingGroupContainer : MonoBehaviour {

        protected SpriteRenderer[] spriteRenderers;

        /// <summary>
        /// Maps each target layer to the layer its renderers came from.
        /// </summary>
        protected Dictionary<string, string> CachedConversion;

        public void SwitchToLayer(Dictionary<string, string> SwitchLayerFromTo) {
            Prepare();

            if(CachedConversion.Count > 0)
                return;

            for(int i = 0; i < spriteRenderers.Length; i++) {
                string actualLayerName = spriteRenderers[i].sortingLayerName;
                if(SwitchLayerFromTo.ContainsKey(actualLayerName)) {
                    string NewLayerName = SwitchLayerFromTo[actualLayerName];
                    // If two source layers share one target, the first source found is the one
                    // kept.
                    if(!CachedConversion.ContainsKey(NewLayerName))
                        CachedConversion.Add(NewLayerName, actualLayerName);
                    spriteRenderers[i].sortingLayerName = NewLayerName;
                }
            }

        }

        public void RestoreLayer() {
            Prepare();

            if(CachedConversion.Count == 0)
                return;

            for(int i = 0; i < spriteRenderers.Length; i++) {
                var actualLayerName = spriteRenderers[i].sortingLayerName;
                if(CachedConversion.ContainsKey(actualLayerName)) {
                    string OriginalLayerName = CachedConversion[actualLayerName];
                    spriteRenderers[i].sortingLayerName = OriginalLayerName;
                }
            }

            CachedConversion.Clear();
        }

        protected void Prepare() {
            // Renderers are gathered once, inactive ones included; renderers added later are not
            // switched.
            if(spriteRenderers == null)
                spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);

            if(CachedConversion == null)
                CachedConversion = new Dictionary<string, string>();
        }

    }

}
