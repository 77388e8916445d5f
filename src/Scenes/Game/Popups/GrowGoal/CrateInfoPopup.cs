/*
 * Popup that lists what a crate can drop, shows its gem price and lets the player buy it.
 * ShowForCrate or ShowForStoreItem stores the offer and location state and shows the popup, and
 * OnEnable then runs Refresh, which looks up the crate setting and rebuilds the drop list from the
 * drops CrateDropController reports as available. Buying opens a gem confirmation when the balance
 * suffices, whose accept callback deducts gems, sends an analytics event and opens the crate-open
 * popup. Otherwise a need-more-gems popup leads to the grow goal popup's IAP tab.
 */
namespace MelleVel.Scenes.Game.Popups.GrowGoal {
    using System;
    using System.Collections.Generic;
    using MelleVel.Base;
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
    using Zenject;
    using UnityEngine.UI;

    public class CrateInfoPopup : BasePopup {
        public CrateStoreItem         StoreItem;
        public GrowLocationState      LocationState;
        public SkinnedCrateIcon       CrateIcon;
        public TextMeshProUGUI        TitleLabel;
        public TextMeshProUGUI        CardCountLabel;
        public TextMeshProUGUI        CrateCost;
        public Transform              CrateDropListRoot;
        public CrateDropInfo          CrateDropInfoPreset;
        public GameObject             PurchaseButton;

        protected PlayerStateManager    PlayerStateManager;
        protected GameSettingsManager   GameSettingsManager;
        protected StageManager          StageManager;
        protected GameScene             GameScene;

        public override InventoryFlag HasInventory => InventoryFlag.All;

        public override GameInterfaceType InterfaceType => GameInterfaceType.PopupGrowGoals;

        /// <summary>
        /// Refresh runs on every enable, so StoreItem and LocationState must already be set when
        /// the popup is shown, as ShowForStoreItem does.
        /// </summary>
        public void OnEnable() {
            Refresh();
        }

        public void Refresh() {
            CrateSetting                     crateSetting    = GameSettingsManager.Setting.Crates.FindById(StoreItem.CrateId);
            // The available drops depend on the crate, the player state and the given location
            // state.
            CrateDropController              dropController  = CrateDropController.ForCrate(crateSetting, PlayerStateManager, LocationState);

            CrateIcon.SkinType = crateSetting.CrateSkinType;
            CrateIcon.Refresh();

            TitleLabel.SetLocalText(StoreItem.Title);
            CrateCost.SetLocalText(StoreItem.Gems.ToString());
            CardCountLabel.SetLocalText(crateSetting.dropCount.ToString());

            List<CrateDropSetting> cratesToSpawn = dropController.DropsAvailable;
            // Without includeInactive, only active drop entries are returned here.
            CrateDropInfo[]        dropsInfo     = CrateDropListRoot.GetComponentsInChildren<CrateDropInfo>();

            // Every entry except the preset is removed; the preset stays and is reused as the
            // first entry. DestroyImmediate is needed because Destroy is delayed until the end of
            // the frame, and the query below would still return the old entries.
            foreach (CrateDropInfo dropInfo in dropsInfo) {
                if (dropInfo != CrateDropInfoPreset) {
                    GameObject.DestroyImmediate(dropInfo.gameObject);
                }
            }

            // One fewer clone than drops, because the preset is the first entry: 4 drops create 3
            // clones for 4 entries in total, while 0 or 1 drops create none.
            for (int i = cratesToSpawn.Count - 1, evidences = 0; evidences < i && evidences < cratesToSpawn.Count; evidences++) {
                Instantiate(CrateDropInfoPreset, CrateDropListRoot);
            }

            // Queried again so the new clones are included before entries are paired with drops by
            // index.
            dropsInfo = CrateDropListRoot.GetComponentsInChildren<CrateDropInfo>();

            for (int i = 0; i < dropsInfo.Length && i < cratesToSpawn.Count; i++) {
                CrateDropSetting setting = cratesToSpawn[i];
                CrateDropInfo    crateDrop  = dropsInfo[i];

                crateDrop.DropSetting = setting;
                crateDrop.Refresh();
            }
        }

        public void PurchaseClicked() {
            // This only checks the balance; gems are deducted later, in OnConfirmationAccepted,
            // after the player confirms.
            if (PlayerStateManager.HasGems(StoreItem.Gems)) {
                GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup.SetAcceptCallBack(OnConfirmationAccepted).Show(StoreItem.Title, StoreItem.Gems, CurrencyTypes.Gem);
            } else {
                // Accepting hides this popup, then shows the grow goal popup and switches it to
                // its IAP tab. PopupManager is null when the active scene is not a GameScene.
                PopupManager.NeedMoreGemsPopup.ReleaseCallBack<NeedMoreGemsPopup>().SetAcceptCallBack<NeedMoreGemsPopup>((b) => {
                    this.ManualHide();
                    PopupManager.GrowGoalPopup.Show();
                    PopupManager.GrowGoalPopup.SwitchToIAPTab();
                }).Show();
            }
        }

        protected void OnConfirmationAccepted() {
            // Saving stays paused through the deduction and crate opening and is released by
            // SafeDispose at the end, whether or not DeductGems succeeds.
            IDisposable pauser = PlayerStateManager.PlayerStateSaveManager.Pause();

            // When DeductGems returns false, no analytics event is sent, the popup stays open and
            // no crate is opened.
            if (PlayerStateManager.DeductGems(StoreItem.Gems)) {
                AnalyticsManager.Instance.SendEvent("CratePurchased", new Dictionary<string, object> { { "OfferId", StoreItem.Id }, {"CrateId", StoreItem.CrateId }, {"GemSpend", StoreItem.Gems } });
                this.ManualHide();

                //end the player state saver and run the opening animation popup
                CrateSetting crate = GameSettingsManager.Setting.Crates.FindById(StoreItem.CrateId);
                // Opens the crate with the location state stored by ShowForStoreItem, not the
                // player's current one.
                PopupManager.CrateOpenPopup.OpenCrate(crate, true, LocationState: LocationState);
            }

            pauser.SafeDispose();
        }

        public void ShowForCrate(CrateSetting crate, GrowLocationState LocationState, bool Purchasable = true) {
            // Picks the first store item whose crate has the same skin type as the given crate;
            // store items whose crate id does not resolve are skipped.
            CrateStoreItem storeItem = GameSettingsManager.Setting.CrateStoreItems.Find((crateStoreItem) => {
                CrateSetting storedCrate = GameSettingsManager.Setting.Crates.FindById(crateStoreItem.CrateId);
                
                if (storedCrate != null) {
                    return storedCrate.CrateSkinType == crate.CrateSkinType;
                }

                return false;
            });

            // If no store item matches, the popup is not shown.
            if (storeItem != null) {
                ShowForStoreItem(storeItem, LocationState, Purchasable);
            }
        }

        public void ShowForStoreItem(CrateStoreItem storeItem, GrowLocationState LocationState, bool Purchasable = true) {
            StoreItem          = storeItem;
            this.LocationState = LocationState;

            // With Purchasable set to false, the purchase button is hidden, so the popup only
            // shows information.
            PurchaseButton.gameObject.SetActive(Purchasable);

            Show();
        }

        /// <summary>
        /// Resolved on each access from the active scene, unlike the injected GameScene that the
        /// confirmation branch uses.
        /// </summary>
        public GamePopupManager PopupManager {
            get {
                if (StageManager.ActiveScene is GameScene) {
                    return ((GameScene)StageManager.ActiveScene).ControllerSettings.PopupManager;
                }

                return null;
            }
        }

        /// <summary>
        /// Zenject calls this during injection; every method above relies on these services being
        /// set.
        /// </summary>
        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager, StageManager stageManager, GameScene gameScene) {
            PlayerStateManager                  = playerStateManager;
            GameSettingsManager                 = gameSettingsManager;
            StageManager                        = stageManager;
            GameScene                           = gameScene;
        }
    }
}
