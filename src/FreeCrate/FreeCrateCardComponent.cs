/*
 * Shows a free-crate card whose claim button appears once the player's cooldown is under one
 * second. Refresh fills the icon and title from the crate settings, sets the first timer-or-claim
 * state and subscribes to the cooldown value so the timer text keeps updating. Claiming clears the
 * claimable flag, opens the crate popup and destroys the card, all while player-state saving is
 * paused.
 */
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.FreeCrate {

    public class FreeCrateCardComponent : MonoBehaviour {

        protected PlayerStateManager PlayerStateManager = null;
        protected GameSettingsManager GameSettingsManager = null;
        protected GameScene GameScene = null;

        [Inject]
        public void Construct(
            PlayerStateManager playerStateManager,
            GameSettingsManager gameSettingsManager,
            GameScene gameScene
        ) {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            GameScene = gameScene;
        }

        /// <summary>
        /// References assigned on the prefab.
        /// </summary>
        public Button ClaimButton;
        public Button CardButton;
        public Image IconImage;

        public CrateSkinsPrefab CrateSkinsPrefab;
        public CrateStoreItem StoreItem;

        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI TimerText;

        public void OnEnable() {
        }

        public void OnClaimClicked() {
            // The save pause is held for the whole handler and released at the end, even when
            // nothing is claimed.
            var Pause = PlayerStateManager.PlayerStateSaveManager.Pause();
            if (ClaimButton.gameObject.activeInHierarchy) {
                // The cooldown is rounded to whole seconds first. For example, 0.4 rounds to 0 and
                // is claimable, while 1.4 rounds to 1 and the click is ignored.
                if (Convert.ToInt32(Math.Round(PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value, 0)) < 1) {
                    PlayerStateManager.State.FreeCrateClaimable = false;
                    CrateSetting Crate = GameSettingsManager.Setting.Crates.FindById(StoreItem.CrateId);
                    GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(Crate, true, null, PlayerStateManager.CurrentLocationState);
                    // Unity destroys the object at the end of the frame, so the pause below is
                    // still disposed.
                    Destroy(gameObject);
                }
            }
            Pause.SafeDispose();
        }

        /// <summary>
        /// StoreItem and CrateSkinsPrefab must be set before this is called. Each call adds another
        /// cooldown subscription.
        /// </summary>
        public void Refresh() {
            CrateSetting Crate = GameSettingsManager.Setting.Crates.FindById(StoreItem.CrateId);
            CrateSkin CrateSkin = CrateSkinsPrefab.GetSkinByType(Crate.CrateSkinType);
            // A cooldown above zero shows the timer and disables the card. An unset or zero
            // cooldown shows the claim button instead.
            if (PlayerStateManager.State.FreeCrateCoolDownTimeLeft.HasValue && PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value > 0) {
                TimerText.gameObject.SetActive(true);
                ClaimButton.gameObject.SetActive(false);
                CardButton.enabled = false;
            }
            else {
                TimerText.gameObject.SetActive(false);
                ClaimButton.gameObject.SetActive(true);
                CardButton.enabled = true;
            }
            IconImage.sprite = CrateSkin.IconSprite;
            TitleLabel.SetLocalText(StoreItem.Title);
            // UniRx sends the current value on subscribe, and AddTo(this) ends the subscription
            // when this GameObject is destroyed.
            PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Subscribe(OnFreeCrateCoolDownTimeChanged).AddTo(this);
        }

        /// <summary>
        /// The timer text is formatted from seconds. Below one second the card switches to the
        /// claim state and asks the notification controller, when present, to recount card
        /// notifications. Nothing here switches the card back when the value rises again.
        /// </summary>
        protected void OnFreeCrateCoolDownTimeChanged(double TimeLeft) {
            TimerText.SetLocalText(TimeSpan.FromSeconds(TimeLeft).ToDigitalString());
            if (TimeLeft < 1) {
                TimerText.gameObject.SetActive(false);
                ClaimButton.gameObject.SetActive(true);
                CardButton.enabled = true;
                if (GameScene != null && GameScene.ControllerSettings != null && GameScene.ControllerSettings.PurchasableNotificationController != null) {
                    GameScene.ControllerSettings.PurchasableNotificationController.RefreshCardsNotifications();
                }
            }
        }

    }

}
