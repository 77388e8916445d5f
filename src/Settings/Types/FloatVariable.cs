/*
 * Asset holding a float. GetValue returns Value, except that it returns the negated Value of
 * Opposite when DeliverOppositeOnLandscapeRight is set and the orientation is LandscapeRight; for
 * example, Opposite 3 gives -3.
 */
using UnityEngine;

namespace MelleVel.Settings.Types
{
    [CreateAssetMenu]
    public class FloatVariable : ScriptableObject
    {
        public float Value;
        public bool DeliverOppositeOnLandscapeRight;
        public FloatVariable Opposite;

        public float GetValue(ScreenOrientation ActiveScreenOrientation) {
            if (DeliverOppositeOnLandscapeRight && ActiveScreenOrientation == ScreenOrientation.LandscapeRight) {
                return -Opposite.Value;
            }
            return Value;
        }
    }
}
