/*
 * Shows one shared drone-failed-reward animation at a position. The first call instantiates the
 * prefab through the Zenject container and caches the instance in a static field. Later calls move
 * that same instance and reactivate it. Destroy only deactivates the object, so the cached
 * instance can be shown again.
 */
namespace Mellevel.Scenes.Game.Elements
{
    using MelleVel.Extensions;
    using MelleVel.Scenes.Game.Elements;
    using UnityEngine;
    using Zenject;
    
    public class PremiumDroneRewardFailedAnimationComponent : MonoBehaviour
    {
        /// <summary>
        /// Shared across all callers. If Unity destroys the cached object, Unity's overloaded ==
        /// null check treats it as missing, and GetAnimation creates a new one.
        /// </summary>
        private static PremiumDroneRewardFailedAnimationComponent mAnimationComponent = null;

        public static void Show(DiContainer DiContainer, Vector3 Position)
        {
            var animationComponent = GetAnimation(DiContainer);
            animationComponent.transform.position = Position;
            animationComponent.SetActiveOptimized(true);
        }

        /// <summary>
        /// Hides instead of destroying, so the cached instance stays usable for the next Show.
        /// </summary>
        protected void Destroy()
        {
            gameObject.SetActiveOptimized(false);
        }

        private static PremiumDroneRewardFailedAnimationComponent GetAnimation(DiContainer DiContainer)
        {
            if (mAnimationComponent == null)
            {
                mAnimationComponent = DiContainer.InstantiatePrefabForComponent<PremiumDroneRewardFailedAnimationComponent>(Resources.Load<GameObject>("Prefabs/Elements/[Preset] Drone Failed Reward"));
            }
            return mAnimationComponent;
        }
    }

}
