/*
 * Configures the shared boost popup for the music boost. Ad placement, gem cost, duration, time
 * cap and free-use rules are each read from the current location's defaults every time they are
 * accessed. The popup also gets its own open and close sounds and counts each activation toward
 * achievements.
 */
using UnityEngine;
using MelleVel.Base;
using MelleVel.Monetization;
using MelleVel.State.Elements;
using MelleVel.Achievement;
using UnityEngine.UI;
using MelleVel.Settings.Elements;
using MelleVel.Persisting;
using MelleVel.Extensions;
using TMPro;
using MelleVel.State;
using MelleVel.Scenes.Game.Popups.Base;

namespace MelleVel.Scenes.Game.Popups.SunMultiplier
{
    public class SunMultiplierPopup : BaseBoostActivationPopup
    {
        public override InventoryFlag HasInventory { get { return InventoryFlag.All; } }
        public override AdPlacement AdPlacement { get { return AdPlacement.MusicBoost; } }
        public override int GemCostToActivate { get { return CurrentLocationSetting.Defaults.MusicBoostGemCost; } }
        public override float RewardSeconds { get { return CurrentLocationSetting.Defaults.MusicBoostTime; } }
        public override float BoostMaxTimeLimit { get { return CurrentLocationSetting.Defaults.MusicBoostMaxTime; } }
        public override BoostTypes BoostType { get { return BoostTypes.Music; } }
        public override bool AllowFree { get { return CurrentLocationSetting.Defaults.MusicBoostAllowFree; } }
        /// <summary>
        /// The cooldown between free activations, taken as a long from the location defaults.
        /// </summary>
        public override long AllowFreeCoolDownTime { get { return CurrentLocationSetting.Defaults.MusicBoostCooldown; } }
        public override bool AllowFreeAdsOnly { get { return CurrentLocationSetting.Defaults.MusicBoostWatchAds; } }

        protected override void PlayCloseSound()
        {
            SoundManager.TriggerEvent("OnMusicPopupClose");
        }

        protected override void PlayOpenSound()
        {
            SoundManager.TriggerEvent("OnMusicPopupOpen");
        }

        /// <summary>
        /// Keeps the base activation sound, then raises the location's activation count and
        /// notifies the achievement processor. ActivatedVia is not checked, so this happens for
        /// every activation path.
        /// </summary>
        protected override void PlayBoostActivationSound(ActivatedViaBoost ActivatedVia)
        {
            Debug.LogWarning("DJ BOOST - PlayBoostActivationSound");
            base.PlayBoostActivationSound(ActivatedVia);
            CurrentLocationState.TotalTimesDjActivated++;
            AchievementManager.Processor.OnDjActivated();
        }
    }
}
