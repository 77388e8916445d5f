/*
 * Configures the shared boost popup for the turntable boost, which costs no gems and is gated by
 * its own cooldown rather than a free-use cooldown. On enable it subscribes to the boost's
 * cooldown timer. Each tick updates the timer text and shows or hides the timer and gem-skip
 * containers, and once the timer reaches zero the layout is refreshed so the activate button
 * becomes usable. A rewarded video adds the configured cooldown. Gems can clear that cooldown, and
 * the need-more-gems flow opens when the player cannot pay.
 */
using UnityEngine;
using UnityEngine.UI;
using MelleVel.Base;
using MelleVel.Monetization;
using System.Collections.Generic;
using TMPro;
using MelleVel.State.Elements;
using UniRx;
using MelleVel.Extensions;
using MelleVel.State;
using MelleVel.IAP;
using MelleVel.Assets;
using MelleVel.Achievement;
using MelleVel.Scenes.Game.Popups.Base;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Popups.TurntableMultiplier
{
    public class TurntableMultiplierPopup : BaseBoostActivationPopup
    {
        public GameObject SkipCoolDownContainer;
        public GameObject ContainerTitles;
        public GameObject CoolDownTimerTextContainer;
        public TextMeshProUGUI CoolDownTimerText;
        public TextMeshProUGUI SkipCoolDownGemCost;
        public Button ActivateButton;
        public TextMeshProUGUI ActivateText;

        public override InventoryFlag HasInventory { get { return InventoryFlag.All; } }
        public override AdPlacement AdPlacement { get { return AdPlacement.TurntableBoost; } }
        public override int GemCostToActivate { get { return 0; } }
        public override float RewardSeconds { get { return CurrentLocationSetting.Defaults.TurntableBoostTime; } }
        public override float BoostMaxTimeLimit { get { return CurrentLocationSetting.Defaults.TurntableBoostMaxTime; } }
        public override BoostTypes BoostType { get { return BoostTypes.Turntable; } }
        public override bool AllowFree { get { return CurrentLocationSetting.Defaults.TurntableBoostAllowFree; } }
        public override long AllowFreeCoolDownTime { get { return 0L; } }
        public override bool AllowFreeAdsOnly { get { return CurrentLocationSetting.Defaults.TurntableBoostWatchAds; } }
        /// <summary>
        /// The configured cooldown length, which ResetCoolDownTimer adds after each reward. It is
        /// not the time currently left.
        /// </summary>
        public long CoolDownTimeLeft { get { return CurrentLocationSetting.Defaults.TurntableBoostCooldown; } }

        public bool SkipCooldownWithGemsEnable { get { return GameSettingsManager.CurrentLocationDefaults.TurntableBoostCoolDownSkipWithGemsEnable; } }
        public int GemCostToSkipCooldown { get { return GameSettingsManager.CurrentLocationDefaults.TurntableBoostCoolDownSkipWithGemsCost; } }

        public override void OnEnable()
        {
            base.OnEnable();

            SkipCoolDownGemCost.SetLocalText( GemCostToSkipCooldown.ToString());
            // The subscription ends when the popup is disabled and is made again on the next enable.
            BoostState.CoolDownTimeLeft.TakeUntilDisable(gameObject).Subscribe(OnCoolDownTimerChanged).AddTo(this);
        }

        public void SkipCoolDownWithGems()
        {
            // The skip goes ahead only when DeductGems returns true. Otherwise the need-more-gems
            // flow opens.
            if (PlayerStateManager.DeductGems(GemCostToSkipCooldown))
            {
                SoundManager.TriggerEvent("OnGrowGoalRushed");
                AnalyticsManager.SendEvent("Turntable Skip Cooldown", new Dictionary<string, object>()
                {
                    { "Currency", "Gems" },
                    { "GemCost", GemCostToSkipCooldown }
                });
                // Setting the cooldown to zero fires the subscription, whose zero branch refreshes
                // the layout.
                BoostState.CoolDownTimeLeft.Value = 0;
            }
            else
            {
                ShowNeedMoreGems();
            }
        }

        protected override void RewardedVideoCallBack()
        {
            base.RewardedVideoCallBack();
            // Runs after the base reward handling, so each watched video starts a new cooldown.
            ResetCoolDownTimer();
        }

        protected override void RefreshLayoutInternal()
        {
            base.RefreshLayoutInternal();

            // Any cooldown under one second counts as finished. For example, 0.4 seconds left
            // leaves the button enabled.
            if (BoostState.CoolDownTimeLeft.Value < 1)
            {
                ActivateButton_SetInteractable(true);
            }
            else
            {
                ActivateButton_SetInteractable(false);
            }
        }

        protected override void PlayCloseSound()
        {
            SoundManager.TriggerEvent("OnMusicPopupClose");
        }

        protected override void PlayOpenSound()
        {
            SoundManager.TriggerEvent("OnMusicPopupOpen");
        }

        protected override void PlayBoostActivationSound(ActivatedViaBoost ActivatedVia)
        {
            Debug.LogWarning("Turntable BOOST - PlayBoostActivationSound");
            base.PlayBoostActivationSound(ActivatedVia);
            CurrentLocationState.TotalTimesDjActivated++;
            AchievementManager.Processor.OnDjActivated();
        }

        protected void OnCoolDownTimerChanged(double SecondsLeft)
        {
            if (CoolDownTimerText != null)
            {
                CoolDownTimerText.SetLocalText( System.TimeSpan.FromSeconds(SecondsLeft).ToReadableString(true));
            }

            if (CoolDownTimerTextContainer != null)
            {
                bool ShouldBeVisible = SecondsLeft > 0;
                // The containers change only when visibility flips, so repeated ticks while time
                // remains leave the skip container alone.
                if (ShouldBeVisible != CoolDownTimerTextContainer.gameObject.activeSelf)
                {
                    CoolDownTimerTextContainer.gameObject.SetActive(ShouldBeVisible);
                    SkipCoolDownContainer.SetActiveOptimized(ShouldBeVisible && SkipCooldownWithGemsEnable);
                }
            }

            // At zero or below, the layout is refreshed both now and again on the next update.
            if (SecondsLeft <= 0)
            {
                RefreshLayoutOnNextUpdate();
                RefreshPopupLayout();
            }
        }

        protected void ResetCoolDownTimer()
        {
            // Adds to any time still left rather than replacing it. For example, 30 seconds left
            // plus a 600 second setting gives 630.
            BoostState.CoolDownTimeLeft.Value += CoolDownTimeLeft;
        }

        public void ActivateButton_SetInteractable(bool enabled)
        {
            var ActiveColor = ActivateText.color;
            ActivateButton.interactable = enabled;
            // A disabled button shows its label at 75 percent opacity and uses the shared disable
            // material. Enabling it restores full opacity and the default material, which is null.
            ActiveColor.a = enabled ? 1f : 0.75f;
            ActivateButton.image.material = enabled ? null : AssetResources.Instance.UIDisableMaterial;
            ActivateText.color = ActiveColor;

            if (SkipCooldownWithGemsEnable)
            {
                // With gem skipping on, the first ad container shows only while the button is
                // enabled and the skip container is not active in the hierarchy.
                AdAvailableContainers[0].SetActiveOptimized(enabled && !SkipCoolDownContainer.activeInHierarchy);
            }
        }

        /// <summary>
        /// Accepting the need-more-gems popup hides all popups, opens the IAP menu on its IAP tab,
        /// and shows this popup again when that menu calls back.
        /// </summary>
        public void ShowNeedMoreGems()
        {
            this.GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup.ReleaseCallBack<NeedMoreGems.NeedMoreGemsPopup>().SetAcceptCallBack<NeedMoreGems.NeedMoreGemsPopup>(delegate (BasePopup b)
            {
                GameScene.ControllerSettings.PopupManager.HideAllPopups(delegate
                {
                    GameScene.ToggleIAPMenu(delegate
                    {
                        Show();
                    });
                    GameScene.ControllerSettings.MenuManager.SwitchTabToIAP();
                });
            }).Show(true);
        }
    }
}
