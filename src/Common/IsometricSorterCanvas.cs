/*
 * Keeps a canvas's sorting order tied to its world height, so canvases lower on screen draw on
 * top.
 */
using UnityEngine;

namespace MelleVel.Common {

    using System;
    using UniRx;

    [RequireComponent(typeof(Canvas))]
    public class IsometricSorterCanvas : MonoBehaviour {

        public Canvas Canvas {
            get {
                return GetComponent<Canvas>();
            }
        }

        public void OnEnable() {
            // ObserveEveryValueChanged polls the position each frame, and AddTo ties the
            // subscription to this object's lifetime.
            transform.ObserveEveryValueChanged(x => x.position).Subscribe(OnPositionChanged).AddTo(this);
        }

        public void OnDisable() {
            
        }

        public void OnPositionChanged(Vector3 position) {
            // Convert.ToInt32 rounds half to even: y = 1.25 gives -12.5 and order -12, and y = -2
            // gives 20.
            Canvas.sortingOrder = Convert.ToInt32(position.y * -10);
        }

    }

}
