/*
 * Offsets a UI element's anchored position per screen orientation when CameraResizer.IsIPhoneX is
 * true. On enable it subscribes to the orientation stream until the object is disabled. The first
 * Apply stores the starting position, and each Apply then sets that start plus the orientation's
 * delta, so offsets never add up.
 */
using MelleVel.State;
using MelleVel.Settings.Types;
using UnityEngine;
using System;
using UniRx;

namespace MelleVel.Common {

    [RequireComponent(typeof(RectTransform))]
    public class iPhoneXEdge : MonoBehaviour {

        public RectTransform RectTransform { 
            get {
                return GetComponent<RectTransform>();
            }
        }

        public FloatVariable deltaX;

        public FloatVariable deltaY;

        public bool IsApplicable {
            get{
                return CameraResizer.IsIPhoneX;
            }
        }

        protected float? defaultX = null;
        protected float? defaultY = null;

        public void OnEnable() {
            // Checked only on enable; when false, the element never moves.
            if(IsApplicable) {
                PlayerStateManager.ScreenOrientation.TakeUntilDisable(gameObject).Subscribe(Apply).AddTo(this);
            }
        }

        public void Apply(ScreenOrientation Orientation) {
            if(!defaultX.HasValue) {
                // Captured once, before any offset, as the base for every orientation.
                defaultX = RectTransform.anchoredPosition.x;
            }

            if(!defaultY.HasValue) {
                defaultY = RectTransform.anchoredPosition.y;
            }

            if(defaultX.HasValue && defaultY.HasValue) {
                float finalX = defaultX.Value;
                if(deltaX != null)
                    finalX += deltaX.GetValue(Orientation);
                
                float finalY = defaultY.Value;
                if(deltaY != null) {
                    finalY += deltaY.GetValue(Orientation);
                    finalY += deltaY.Value;
                }
                    
                RectTransform.anchoredPosition = new Vector2(finalX, finalY);
            }
        }

    }

}
