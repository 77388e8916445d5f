/*
 * Fades a group of sprite, UI image and text renderers together by one opacity from 0 to 1.
 * Initialize records each renderer's current alpha as its maximum, and any later opacity is
 * applied as that fraction of the maximum. SetOpacity applies a value at once. DOOpacity instead
 * tweens the Opacity field, and Update pushes each change to the renderers on any frame where it
 * differs from the last applied value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using MelleVel.Settings.Elements;
using MelleVel.Extensions;
using TMPro;

namespace MelleVel.Common {
    public class OpacityContainer : MonoBehaviour {

        /// <summary>
        /// When true, Initialize replaces the three arrays with every matching renderer under this
        /// object, inactive ones included.
        /// </summary>
        public bool DynamicRenderers = true;

        public SpriteRenderer[] SpriteRenderers;

        public Image[] ImageRenderers;

        public TextMeshProUGUI[] UITextRenderers;

        /// <summary>
        /// The alpha each renderer had when it was cached; renderers missing from it are never
        /// changed.
        /// </summary>
        protected Dictionary<Component, float> MaxOpacities = new Dictionary<Component, float>();

        protected float Opacity = 1f;

        /// <summary>
        /// The last opacity pushed to the renderers; Update compares against it.
        /// </summary>
        protected float oOpacity = 1f;

        protected bool isSetup = false;

        /// <summary>
        /// Set to 1 on every shown path, so Initialize ends by showing all renderers at their full
        /// cached alpha.
        /// </summary>
        protected float? dOpacity = 1f;

        public float SetOpacity {
            set {
                dOpacity = 1f;

                Opacity = value;
                oOpacity = value;

                UpdateOpacities(value);
            }
        }

        public void Awake() {
            Initialize();
        }

        public void Initialize() {

            // Runs once, so renderers added after the first call are not cached.
            if(isSetup)
                return;

            isSetup = true;

            if(DynamicRenderers) {
                SpriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
                ImageRenderers = GetComponentsInChildren<Image>(true);
                UITextRenderers = GetComponentsInChildren<TextMeshProUGUI>(true);
            }

            CacheOpacities(SpriteRenderers);
            CacheOpacities(ImageRenderers);
            CacheOpacities(UITextRenderers);

            if(dOpacity.HasValue) {
                UpdateOpacities(dOpacity.Value);
            }

        }

        protected void CacheOpacities<T>(T[] renderers) where T : Component {
            if(renderers == null)
                return;
            for(int i = 0; i < renderers.Length; i++) {
                if(renderers[i] != null) {
                    // A renderer whose alpha is 0 at this point caches 0 and stays invisible at
                    // any opacity.
                    MaxOpacities[renderers[i]] = GetActualOpacity(renderers[i]);
                }
            }
        }

        public Tweener DOOpacity(float opacity, float duration) {
            // The tween changes only the field; Update applies it to the renderers.
            return DOTween.To(() => { return Opacity; }, (x) => { Opacity = x; }, opacity, duration);
        }

        public void Update() {
            if(Opacity != oOpacity) {
                UpdateOpacities(Opacity);
                oOpacity = Opacity;
            }
        }

        public void UpdateOpacities(float Opacity) {
            UpdateOpacities(SpriteRenderers, Opacity);
            UpdateOpacities(ImageRenderers, Opacity);
            UpdateOpacities(UITextRenderers, Opacity);
        }

        public void UpdateOpacities<T>(T[] Components, float Opacity) where T : Component {
            for(int i = 0; i < Components.Length; i++) {
                if(Components[i] != null && Components[i].gameObject != null) {
                    UpdateOpacity(Components[i], Opacity);
                }
            }
        }

        public void UpdateOpacity<T>(T Component, float Opacity) where T : Component {
            
            if(MaxOpacities == null)
                return;
            
            if(Component == null)
                return;
            
            if(Component.gameObject == null)
                return;
            
            if(!MaxOpacities.ContainsKey(Component))
                return;
            
            float minOpacity = 0f;
            float maxOpacity = MaxOpacities[Component];
            
            // Lerp scales and clamps: a cached 0.8 at opacity 0.5 gives alpha 0.4, and opacity 1.5
            // is clamped to 1, which gives 0.8.
            float actualOpacity = Mathf.Lerp(minOpacity, maxOpacity, Opacity);

            if(Component is SpriteRenderer) {
                var render = Component as SpriteRenderer;
                // Only alpha changes; the RGB values are kept.
                render.color = new Color(render.color.r, render.color.g, render.color.b, actualOpacity);
            } else if(Component is Image) {
                var render = Component as Image;
                render.color = new Color(render.color.r, render.color.g, render.color.b, actualOpacity);
            } else if(Component is TextMeshProUGUI) {
                var render = Component as TextMeshProUGUI;
                render.color = new Color(render.color.r, render.color.g, render.color.b, actualOpacity);
            }
        }

        public float GetActualOpacity<T>(T Component) where T : Component {
            if(Component is SpriteRenderer) {
                return (Component as SpriteRenderer).color.a;
            } else if(Component is Image) {
                return (Component as Image).color.a;
            } else if(Component is TextMeshProUGUI) {
                return (Component as TextMeshProUGUI).color.a;
            }
            // Component types other than these three report 0.
            return 0f;
        }

    }

}
