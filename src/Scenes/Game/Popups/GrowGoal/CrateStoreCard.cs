/*
 * Store card for one crate offer that shows the crate's skin icon, title and gem price, and
 * handles its info and buy buttons. The info button opens CrateInfoPopup for the player's current
 * location state. Buying follows the same flow as CrateInfoPopup: a gem confirmation when the
 * balance suffices, otherwise a need-more-gems popup that leads to the IAP tab. All popups are
 * reached through the injected GameScene, and StoreItem must be set before Refresh or any button
 * handler runs.
 */
namespace MelleVel.Scenes.Game.Popups.GrowGoal {
    using System;
    using MelleVel.Scenes.Game.Popups.CrateOpen;
    using MelleVel.Scenes.Game.Popups.NeedMoreGems;
    using MelleVel.Extensions;
    using MelleVel.Localization;
    using MelleVel.Persisting;
    using MelleVel.Settings;
    using MelleVel.Settings.Elements;
    using MelleVel.Settings.Elements.Crates;
    using MelleVel.State;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;
    using System.Collections.Generic;

    public class CrateStoreCard : MonoBehaviour {
        public Button              BuyButton;
        public TextMeshProUGUI     BuyButtonText;
        public Image               IconImage;
        public CrateSkinsPrefab    CrateSkinsPrefab;
        public CrateStoreItem      StoreItem;
        public TextMeshProUGUI     TitleLabel;

        protected GameScene              GameScene;
        protected PlayerStateManager     PlayerStateManager;
        protected LocalizationManager    LocalizationManager;
        protected GameSettingsManager    GameSettingsManager;

        public void OnInfoClicked() {
            // Purchasable keeps its default of true, so the popup opened from here shows its
            // purchase button.
            GameScene.ControllerSettings.PopupManager.CrateInfoPopup.ShowForStoreItem(StoreItem, PlayerStateManager.CurrentLocationState);
        }

        public void OnBuyClicked() {
            if (PlayerStateManager.HasGems(StoreItem.Gems)) {
                GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup.SetAcceptCallBack(OnConfirmationAccepted).Show(StoreItem.Title, StoreItem.Gems, CurrencyTypes.Gem);
            } else {
                ShowIAPMenu();
            }
        }

        public void ShowIAPMenu() {
            // Accepting only switches the grow goal popup to its IAP tab; it does not show that
            // popup the way CrateInfoPopup does.
            GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup.ReleaseCallBack<NeedMoreGemsPopup>().SetAcceptCallBack<NeedMoreGemsPopup>((b) => {
                GameScene.ControllerSettings.PopupManager.GrowGoalPopup.SwitchToIAPTab();
            }).Show();
        }

        protected void OnConfirmationAccepted() {
            // Saving is paused across the deduction and crate opening and released at the end,
            // whichever branch runs; the card itself is not hidden.
            IDisposable pauser = PlayerStateManager.PlayerStateSaveManager.Pause();

            if (PlayerStateManager.DeductGems(StoreItem.Gems)) {
                AnalyticsManager.Instance.SendEvent("CratePurchased", new Dictionary<string, object> { { "OfferId", StoreItem.Id }, {"CrateId", StoreItem.CrateId }, {"GemSpend", StoreItem.Gems } });

                //end the player state saver and run the opening animation popup
                CrateSetting crate = GameSettingsManager.Setting.Crates.FindById(StoreItem.CrateId);
                // Unlike CrateInfoPopup, the crate opens for the player's current location state.
                GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(crate, true, LocationState: PlayerStateManager.CurrentLocationState);
            }

            pauser.SafeDispose();
        }

        public void Refresh() {
            CrateSetting  crate = GameSettingsManager.Setting.Crates.FindById(StoreItem.CrateId);
            // The icon comes from the skin registered in CrateSkinsPrefab for the crate's skin
            // type.
            CrateSkin     skin  = CrateSkinsPrefab.GetSkinByType(crate.CrateSkinType);

            IconImage.sprite = skin.IconSprite;
            TitleLabel.SetLocalText(StoreItem.Title);
            BuyButtonText.SetLocalText(StoreItem.Gems.ToString());
        }

        /// <summary>
        /// Zenject calls this during injection, before any click handler or Refresh can use these
        /// services.
        /// </summary>
        [Inject]
        public void Construct(GameScene gameScene, PlayerStateManager playerStateManager, LocalizationManager localizationManager, GameSettingsManager gameSettingsManager) {
            GameScene           = gameScene;
            PlayerStateManager  = playerStateManager;
            LocalizationManager = localizationManager;
            GameSettingsManager = gameSettingsManager;
        }
    }
}
