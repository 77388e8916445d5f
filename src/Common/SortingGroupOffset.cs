/*
 * Shifts the sorting order of every renderer in this hierarchy by a shared Offset while keeping
 * their relative order. Start records each transform's original order. Setting Offset then writes
 * original plus offset to the whole tree, recursively. SaveOffsets must run before Offset is set,
 * and calling it again takes the current orders as the new base.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MelleVel.Common {
    public class SortingGroupOffset : MonoBehaviour {

        private int _offset;

        /// <summary>
        /// Original orders by transform; transforms without a renderer have no entry.
        /// </summary>
        protected Dictionary<Transform, int> TransformOriginalOrders;

        void Start() {
            SaveOffsets();
        }

        public int Offset {
            get {
                return _offset;
            }
            set {
                // Not cumulative: an original order of 5 with Offset 10 gives 15, and setting 3
                // afterwards gives 8.
                _offset = value;
                applyOffset(transform);
            }
        }

        public void SaveOffsets() {
            TransformOriginalOrders = new Dictionary<Transform, int>();
            saveOrderFromTransform(transform);
        }

        void saveOrderFromTransform(Transform t) {
            int? order = orderFromTransform(t);
            if(order.HasValue)
                TransformOriginalOrders[t] = order.Value;

            int childCount = t.childCount;
            if(childCount > 0) {
                for(int i = 0; i < childCount; i++) {
                    Transform child = t.GetChild(i);
                    saveOrderFromTransform(child);
                }
            }
        }

        /// <summary>
        /// Checks SpriteRenderer, then TextMeshPro, then any Renderer, and returns the first one
        /// found; a transform with none gives null.
        /// </summary>
        int? orderFromTransform(Transform t) {
            SpriteRenderer sprite = t.GetComponent<SpriteRenderer>();
            if(sprite != null) {
                return sprite.sortingOrder;
            }

            TextMeshPro text = t.GetComponent<TextMeshPro>();
            if(text != null) {
                return text.sortingOrder;
            }

            Renderer rend = t.GetComponent<Renderer>();
            if(rend != null) {
                return rend.sortingOrder;
            }
            return null;
        }

        void applyOffset(Transform t) {
            // Transforms without a saved order use 0, so a renderer added after SaveOffsets gets
            // exactly Offset.
            int order = TransformOriginalOrders.ContainsKey(t) ? TransformOriginalOrders[t] : 0;
            int finalOrder = order + Offset;

            SpriteRenderer sprite = t.GetComponent<SpriteRenderer>();
            if(sprite != null) {
                sprite.sortingOrder = finalOrder;
            }

            TextMeshPro text = t.GetComponent<TextMeshPro>();
            if(text != null) {
                text.sortingOrder = finalOrder;
            }

            Renderer rend = t.GetComponent<Renderer>();
            if(rend != null) {
                // A SpriteRenderer is also a Renderer, so it is set to the same value again.
                rend.sortingOrder = finalOrder;
            }

            int childCount = t.childCount;
            if(childCount > 0) {
                for(int i = 0; i < childCount; i++) {
                    Transform child = t.GetChild(i);
                    applyOffset(child);
                }
            }
        }
    }

}
