/*
 * Adds a premium prize to the base drone when the setting's premium chance is above zero. The
 * player must tap a random number of times, shown on a progress bar, before taps also roll for a
 * briefcase drop. The tap target is kept in the drone state but not saved, and ShowInternal rolls
 * a new target once the previous one is met.
 */
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Elements.Doopers.Settings;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using Zenject;

namespace MelleVel.Scenes.Game.Elements.Doopers
{
    public class PremiumDrone : Drone
    {
        public UnityEngine.GameObject ProgressContainer;

        public UnityEngine.UI.Image ProgressBar;

        protected DiContainer DiContainer;

        public bool HasPremiumReward
        {
            get
            {
                return DroneSetting.PremiumRewardChance > 0f;
            }
        }

        public bool RewardTapsCompleted
        {
            get
            {
                return DroneState.RequiredRewardTaps <= DroneState.RewardTaps;
            }
        }

        /// <summary>
        /// Both counters start at 0, so the first flight also counts as completed and gets a fresh
        /// target. Random.Range over ints returns values from MinTapCount up to MaxTapCount minus
        /// one. The bar is refreshed before Validate so it matches the state even when no flight
        /// starts.
        /// </summary>
        public override void ShowInternal(Settings.DroneSetting DroneSetting, States.DroneState DroneState)
        {
            if (HasPremiumReward)
            {
                if (RewardTapsCompleted)
                {
                    DroneState.RewardTaps = 0;
                    DroneState.RequiredRewardTaps = UnityEngine.Random.Range(DroneSetting.MinTapCount, DroneSetting.MaxTapCount);
                }
            }

            RefreshProgressBar();

            if (!Validate(DroneSetting))
            {
                return;
            }

            base.ShowInternal(DroneSetting, DroneState);
        }

        /// <summary>
        /// Trace with a target of 3: taps one and two raise RewardTaps to 1 and 2. Tap three raises
        /// it to 3, which meets the target, and in the same call rolls 1 to 99 against
        /// PremiumRewardChance, so a chance of 25 wins on 25 of the 99 values. Later taps in the
        /// same flight skip the increment and roll again. The base reward is paid on every tap.
        /// </summary>
        protected override void GiveReward()
        {
            if (HasPremiumReward && !RewardTapsCompleted)
            {
                DroneState.RewardTaps += 1;
            }

            if (HasPremiumReward && RewardTapsCompleted)
            {
                var Result = DroneSetting.GetRewards(RewardCategory.Premium).GetChanceItemByStack();

                if (Result != null && Result.Item != null)
                {
                    var Random = UnityEngine.Random.Range(1, 100);
                    if (Random <= DroneSetting.PremiumRewardChance)
                    {
                        Mellevel.Scenes.Game.Elements.BriefcaseDropAnimationComponent.Show(DiContainer, UnityEngine.Vector3.zero, Result.Item, DroneSetting);
                    }
                }
            }

            RefreshProgressBar();
            base.GiveReward();
        }

        protected void RefreshProgressBar()
        {
            if (ProgressContainer == null)
            {
                return;
            }

            if (!HasPremiumReward || RewardTapsCompleted)
            {
                ProgressContainer.SetActiveOptimized(false);
                return;
            }

            // When the target is not met, RequiredRewardTaps is greater than RewardTaps and so at
            // least 1; 2 of 4 taps fills half the bar.
            float Progress = 1.0f / DroneState.RequiredRewardTaps * DroneState.RewardTaps;
            ProgressBar.fillAmount = Progress;

            ProgressContainer.SetActiveOptimized(true);
        }

        /// <summary>
        /// Zenject calls this in addition to the base Construct; the container is passed on to the
        /// briefcase animation.
        /// </summary>
        [Inject]
        public void Construct(DiContainer DiContainer)
        {
            this.DiContainer = DiContainer;
        }
    }
}
