using UnityEngine;

namespace MelleVel.Utils
{
    /// <summary>
    /// Holds a references array to objects that can be serialized into assetbundle
    /// Use to package unity objects (mostly scriptable objects) into the bundle and
    /// have them restored in the same form after unpacking
    /// </summary>
    public class UnityReferenceHolder : MonoBehaviour
    {
        /// <summary>
        /// Unity serialises this public array, so the listed objects are stored with the component.
        /// </summary>
        public Object[] Assets;
    }
}
