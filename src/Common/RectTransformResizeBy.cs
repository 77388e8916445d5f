/*
 * Each frame, in edit mode too, sizes this RectTransform to Other's sizeDelta plus Offet.
 */
using UnityEngine;

namespace MelleVel.Common {
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class RectTransformResizeBy : MonoBehaviour {
        public RectTransform Other;
        protected RectTransform mMyself;

        public RectTransform Myself {
            get {
                if(mMyself == null)
                    mMyself = GetComponent<RectTransform>();
                return mMyself;
            }
        }

        public Vector2 Offet;

        public void Update() {
            if(Other == null)
                return;

            Vector2 newSizeDelta = Other.sizeDelta + Offet;
            // Other at 200×50 with Offet (20, 10) gives 220×60. Assigning only on a change avoids
            // marking the layout dirty every frame.
            if(Myself.sizeDelta != newSizeDelta)
                Myself.sizeDelta = newSizeDelta;
        }
    }
}
