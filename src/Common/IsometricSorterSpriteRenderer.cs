/*
 * Sets a sprite's sorting order from its height every frame, in edit mode too, so lower sprites
 * draw over higher ones. When IsometricPivot is assigned, the pivot's world height is used instead
 * of the sprite's own.
 */
using UnityEngine;

namespace MelleVel.Common {
    using UniRx;

    [ExecuteInEditMode]
    [RequireComponent(typeof(SpriteRenderer))]
    public class IsometricSorterSpriteRenderer : MonoBehaviour {

        public SpriteRenderer Renderer {
            get {
                return GetComponent<SpriteRenderer>();
            }
        }

        public Transform IsometricPivot;

        private Vector3? positionLastFrame = null;

        private float? pivotLastFrame = null;

        public void OnEnable() {
            Refresh();
        }

        public void Update() {
            Refresh();
        }

        public void Refresh() {
            // Recomputes when no position is stored yet, when the position has moved, or when a
            // pivot exists and its stored height differs.
            if(!positionLastFrame.HasValue || positionLastFrame.Value != transform.position || IsometricPivot != null && (!pivotLastFrame.HasValue || pivotLastFrame.Value != IsometricPivot.localPosition.y))
                OnPositionChanged(transform.position);
        }

        public void OnPositionChanged(Vector3 position) {
            if(IsometricPivot != null) {
                pivotLastFrame = IsometricPivot.transform.position.y;
                // The factor is -20: a pivot at y = 0.3 gives order -6, and one at y = -1.1 gives
                // 22.
                Renderer.sortingOrder = Mathf.RoundToInt(IsometricPivot.transform.position.y * -20);
            } else {
                positionLastFrame = transform.position;
                Renderer.sortingOrder = Mathf.RoundToInt(position.y * -20);
            }
        }

    }

}
