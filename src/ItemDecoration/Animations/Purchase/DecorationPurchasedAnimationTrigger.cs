/*
 * Relays two parameterless calls to ParentComponent, which must be assigned. OnAnimationCompleted
 * ends by destroying the parent's game object.
 */
using UnityEngine;

namespace MelleVel.ItemDecoration.Animations.Purchase
{
    public class DecorationPurchasedAnimationTrigger : MonoBehaviour
    {
        public DecorationPurchasedAnimationComponent ParentComponent;

        public void OnAnimationTrigger()
        {
            ParentComponent.OnAnimationTrigger();
        }

        public void OnAnimationCompleted()
        {
            ParentComponent.OnAnimationComplete();
        }
    }
}
