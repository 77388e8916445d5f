/*
 * Plays the attached Animation from the start on every enable and deactivates the object when
 * OnAnimationComplete is invoked, so each activation plays it once.
 */
namespace MelleVel.Scenes.Game.Elements.Doopers
{
    using UnityEngine;
    using Extensions;

    public class DjNodeAnimator : MonoBehaviour
    {
        protected Animation AnimComponent
        {
            get
            {
                return this.GetComponent<Animation>();
            }
        }

        public void OnEnable()
        {
            this.AnimComponent.Play(PlayMode.StopAll);
        }

        public void OnAnimationComplete()
        {
            this.gameObject.SetActiveOptimized(false);
        }
    }
}
