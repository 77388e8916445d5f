/*
 * Relays calls, such as animation events, to ParentComponent, which must be assigned;
 * OnAnimationCompleted destroys the parent's GameObject.
 */
using UnityEngine;

namespace MelleVel.Common {

    public class GemBundlePurchasedAnimationTrigger : MonoBehaviour {

        public GemBundlePurchasedAnimationComponent ParentComponent;

        public void OnAnimationTrigger() {
            ParentComponent.OnAnimationTrigger();
        }

        public void OnAnimationCompleted() {
            ParentComponent.OnAnimationComplete();
        }

    }

}
