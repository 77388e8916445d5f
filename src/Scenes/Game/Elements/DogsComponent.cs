/*
 * Handles taps on the dogs. Unless a Music or Turntable boost or the tutorial is active for the
 * current location, a tap fires the brown dog's "Woof" trigger, plays the DogBark sound, counts
 * the tap in location state and reports it to achievements. Zenject supplies dependencies through
 * Construct; Interact does nothing.
 */
namespace MelleVel.Scenes.Game.Elements
{
    using MelleVel.Achievement;
    using MelleVel.Common.Interfaces;
    using MelleVel.Sound;
    using MelleVel.State;
    using MelleVel.State.Elements;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class DogsComponent : MonoBehaviour, IInteractable
    {
        public Animator                 DogBrownAnimator;

        protected PlayerStateManager    PlayerStateManager;
        protected SoundManager          SoundManager;
        protected AchievementManager    AchievementManager;
        protected GameScene             GameScene;

        /// <summary>
        /// Always false, so a dog tap leaves the UI enabled.
        /// </summary>
        public bool DisableUIWhenClicked { get { return false; } }

        public void Clicked(GameInterfaceType gameplayMode)
        {
            // Taps during music or the tutorial return before counting, so they never reach the
            // tap total or achievements.
            if (this.CurrentLocationState.GetBoost(BoostTypes.Music).IsActive || 
                this.CurrentLocationState.GetBoost(BoostTypes.Turntable).IsActive ||
                this.CurrentLocationState.IsTutorialActive)
            {
                return;
            }

            if (this.DogBrownAnimator != null)
            {
                this.DogBrownAnimator.SetTrigger("Woof");
            }

            this.SoundManager.TriggerEvent("DogBark", Fabric.EventAction.PlaySound);
            // Stored in location state, so each location keeps its own total.
            CurrentLocationState.TotalDogTaps++;
            AchievementManager.Processor.OnDogTap();
        }

        public void Interact(InputStates inputState, GameInterfaceType gameplayMode)
        {

        }

        [Inject]
        private void Construct(PlayerStateManager playerStateManager, SoundManager soundManager, AchievementManager achievementManager, GameScene gameScene)
        {
            this.PlayerStateManager = playerStateManager;
            this.SoundManager = soundManager;
            this.AchievementManager = achievementManager;
            this.GameScene = gameScene;
        }

        protected GrowLocationState CurrentLocationState
        {
            get
            {
                return this.PlayerStateManager.CurrentLocationState;
            }
        }
    }
}
