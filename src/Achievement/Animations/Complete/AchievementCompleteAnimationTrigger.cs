/*
 * Forwards animation events raised on this object to the AchievementCompleteAnimationComponent
 * assigned as ParentComponent.
 */
using UnityEngine;

namespace MelleVel.Achievement.Animations.Complete
{
    public class AchievementCompleteAnimationTrigger : MonoBehaviour
    {
        public AchievementCompleteAnimationComponent ParentComponent;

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
