/*
 * Shows the ways to unlock one boulder and carries out the chosen purchase. OnEnable shows a
 * button group for each currency that the BoulderSetting prices above zero, plus an IAP group when
 * the IAP manager accepts the setting. It fills in the price texts and switches between active and
 * inactive cash and coin buttons, depending on whether the player's balance covers the price. The
 * Buy methods deduct through PlayerStateManager and call BoulderManager.UnlockBoulder with the
 * matching purchase method. Coins go through a confirmation popup first, a failed gem payment
 * opens the need-more-gems popup, and IAP passes the setting to IAPManager as the product.
 */
using MelleVel.Boulder.Setting;
using MelleVel.Extensions;
using MelleVel.IAP;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.State;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MelleVel.Settings;
using MelleVel.Location;
using TMPro;
using UnityEngine;
using MelleVel.Common;
using MelleVel.Common.Base;
using Newtonsoft.Json.Serialization;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.Scenes.Game.Menu;
using MelleVel.DataTypes;
using UniRx;
using DG.Tweening;
using MelleVel.Base;
using MelleVel.Persisting;


namespace MelleVel.Boulder.Popups
{
    public class BoulderUnlockPopup : BaseBoulderPopup
    {
        // Editor
        public GameObject[] ContainerCashButton;

        // Editor
        public GameObject[] ContainerIAPButton;

        // Editor
        public GameObject[] ContainerGems;

        // Editor
        public GameObject[] ContainerCoinsButton;

        // Editor
        public TextMeshProUGUI[] TextCashCount;

        // Editor
        public TextMeshProUGUI[] TextCoinsCount;

        // Editor
        public TextMeshProUGUI[] TextIAPPrice;

        // Editor
        public TextMeshProUGUI[] TextGemsCount;

        // Container
        public GameObject[] ContainerInactiveCashButton;

        // Container
        public GameObject[] ContainerActiveCashButton;

        // Container
        public GameObject[] ContainerInactiveCoinsButton;

        // Container
        public GameObject[] ContainerActiveCoinsButton;

        // Container
        public GameObject[] ContainerDepreciated;

        // Container
        public GameObject[] ContainerActive;

        // Editor
        public TextMeshProUGUI TextCoinsUnlockTitle;

        // Container
        protected PlayerStateManager PlayerStateManager;

        // Container
        protected GameScene GameScene;

        // Container
        protected IAPManager IAPManager;

        // Container
        protected AnalyticsManager AnalyticsManager;

        // Container
        protected LocationManager LocationManager;

        // Container
        protected BoulderManager BoulderManager;

        // Container
        protected GameSettingsManager GameSettingsManager;

        public override InventoryFlag HasInventory
        {
            get
            {
                return InventoryFlag.All;
            }
        }
        
        /// <summary>
        /// The inventory shown is the player's main state from PlayerStateManager, not the
        /// boulder's own state.
        /// </summary>
        public override GrowLocationState InventoryState
        {
            get
            {
                return this.PlayerStateManager.State;
            }
        }

        public void BuyWithCash()
        {
            // DeductSeeds receives the cash price for the player's user group, and the unlock runs
            // only when it returns true. If the deduction fails, nothing else happens and the
            // popup stays open.
            if (PlayerStateManager.DeductSeeds(BoulderSetting.Cash, PlayerStateManager.State))
            {
                // The popup is not hidden here, unlike in the coin path.
                BoulderManager.UnlockBoulder(this.BoulderSetting, BoulderPurchaseMethod.Cash);
            }
        }

        protected LocalizedTextParameters CoinConfirmationTitle { get
            {
                // Builds the localized message with icon, price, currency name and cool-down
                // parameters. UnlockCoolDownTime is read as seconds, and a new object is created
                // on every read.
                var CoinConfirmationTitle = new LocalizedTextParameters()
                .SetText("[#Toronto.Unlock.Coins.Message]")
                .SetParameters(new Dictionary<string, string>()
                {
                    { "icon", "<sprite name=\"coins\">" },
                    { "price", BoulderSetting.Coins.ToString(true) },
                    { "currency", GameSettingsManager.DefaultLocationSettings.CoinManyName },
                    { "time", TimeSpan.FromSeconds(BoulderSetting.UnlockCoolDownTime).ToReadableString(true) }
                });
                return CoinConfirmationTitle;
            } }

        public void BuyWithCoins()
        {
            // Nothing is deducted until the player accepts. The deduction and unlock run inside
            // the accept callback, so cancelling costs nothing.
            this.GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup
                .SetAcceptCallBack(
                    CallBack: () =>
                    {
                        // The balance is checked again at the moment of acceptance, and a failed
                        // deduction leaves both popups as they are.
                        if (PlayerStateManager.DeductMoney(BoulderSetting.Coins, PlayerStateManager.State))
                        {
                            BoulderManager.UnlockBoulder(this.BoulderSetting, BoulderPurchaseMethod.Coins);
                            // On success this popup closes and the location selection popup is
                            // shown.
                            this.ManualHide();

                            this.GameScene.ControllerSettings.PopupManager.SelectLocationPopup.Show();
                        }
                    }
                )
                .Show(
                    CoinConfirmationTitle
                    );
        }

        public void OnEnable()
        {
            // Resets both group sets each time the popup opens, before the per-currency buttons
            // are chosen.
            UnityExtensions.SetActiveOptimized(this.ContainerDepreciated, false);
            UnityExtensions.SetActiveOptimized(this.ContainerActive, true);

            // A price of zero or below hides that currency's button. The cash and coin prices
            // depend on the player's user group through BoulderSetting.
            var HasCash = BoulderSetting.Cash > 0;
            var HasGems = BoulderSetting.Gems > 0;
            var HasCoins = BoulderSetting.Coins > 0;

            UnityExtensions.SetActiveOptimized(ContainerCashButton, HasCash);
            UnityExtensions.SetActiveOptimized(ContainerCoinsButton, HasCoins);
            UnityExtensions.SetActiveOptimized(ContainerIAPButton, BoulderSetting.UnlockableWithIAP);
            UnityExtensions.SetActiveOptimized(ContainerGems, HasGems);

            if (BoulderSetting.UnlockableWithIAP)
            {
                // Uses the price text that IAPManager reports for this setting.
                TextIAPPrice.SetLocalText(IAPManager.GetPrice(BoulderSetting));
            }

            if (HasCash)
            {
                TextCashCount.SetLocalText(BoulderSetting.Cash.ToString(true));

                // With a price of 500, a balance of 499 shows the inactive cash button and a
                // balance of 500 shows the active one.
                var CanAfford = this.PlayerStateManager.State.Cash.Value >= BoulderSetting.Cash;

                UnityExtensions.SetActiveOptimized(ContainerActiveCashButton, CanAfford);
                UnityExtensions.SetActiveOptimized(ContainerInactiveCashButton, !CanAfford);
            }

            if (HasGems)
            {
                // Gems is an int, so it is cast through long to Currency. The same cast is used
                // for the deduction in BuyWithGems.
                var Price = (Currency)(long)BoulderSetting.Gems;
                TextGemsCount.SetLocalText(Price.ToString(true));
            }

            if (HasCoins)
            {
                TextCoinsCount.SetLocalText(BoulderSetting.Coins.ToString(true));

                // Coins compare against State.Money, while cash compares against State.Cash.
                var CanAfford = this.PlayerStateManager.State.Money.Value >= BoulderSetting.Coins;

                UnityExtensions.SetActiveOptimized(ContainerActiveCoinsButton, CanAfford);
                UnityExtensions.SetActiveOptimized(ContainerInactiveCoinsButton, !CanAfford);
            }
        }

        public void BuyWithIAP()
        {
            // This only starts the purchase. The unlock is done in the setting's
            // OnPurchasedComplete, which is part of the IAPProduct passed here.
            this.IAPManager.BuyProductID(this.BoulderSetting, null);
        }

        public void BuyWithGems()
        {
            // Unlike cash, a failed gem deduction sends the player on to get more gems.
            if (PlayerStateManager.DeductGems((Currency)(long)BoulderSetting.Gems))
            {
                BoulderManager.UnlockBoulder(this.BoulderSetting, BoulderPurchaseMethod.Gems);
            }
            else
            {
                // Hides this popup and the location selector first. This popup comes back through
                // the gem popup's general hide callback.
                this.ManualHide();
                this.GameScene.ControllerSettings.PopupManager.SelectLocationPopup.ManualHide();
                this.GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup
                    .ReleaseCallBack<NeedMoreGemsPopup>()
                    .SetGeneralHideCallBack<NeedMoreGemsPopup>(p =>
                    {
                        this.Show();
                    })
                    .SetAcceptCallBack<NeedMoreGemsPopup>(p =>
                    {
                        // Accepting opens the IAP menu, and the location selector is shown again
                        // when that menu's callback runs.
                        GameScene.ToggleIAPMenu(() =>
                        {
                            this.GameScene.ControllerSettings.PopupManager.SelectLocationPopup.Show();
                        });
                    }).Show(true);
            }
        }

        [Zenject.Inject]
        public void Construct(IAPManager iapManager,
                              PlayerStateManager playerStateManager,
                              AnalyticsManager analyticsManager,
                              GameScene gameScene,
                              LocationManager locationManager,
                              BoulderManager boulderManager,
                              GameSettingsManager gameSettingsManager
            )
        {
            // Every Buy and display method uses these, so Construct must run before the popup is
            // enabled.
            this.IAPManager = iapManager;
            this.PlayerStateManager = playerStateManager;
            this.GameScene = gameScene;
            this.AnalyticsManager = analyticsManager;
            this.LocationManager = locationManager;
            this.BoulderManager = boulderManager;
            this.GameSettingsManager = gameSettingsManager;
        }
    }
}
