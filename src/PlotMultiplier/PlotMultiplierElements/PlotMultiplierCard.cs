/*
 * Drives one purchasable plot upgrade card in the plot multiplier popup. Setup derives a card
 * state from the parent popup's PlotState and the given PlotUpgradeSetting, then shows the
 * matching button, profit text and affordability styling. A click either opens a metacurrency
 * confirmation whose accept callback deducts the price, or equips an already bought upgrade
 * directly. Both paths end in OnUpgradePurchased, which hands the change to the popup and
 * refreshes the plot.
 */
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.Game;
using MelleVel.Game.Elements;
using MelleVel.Localization;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;

using MelleVel.State.Elements;
using MelleVel.Scenes.Game.Elements;

namespace MelleVel.PlotMultiplier.PlotMultiplierElements
{
    public class PlotMultiplierCard : BaseGameSceneComponent
    {
        public TextMeshProUGUI AlternateMessage;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Message;
        public TextMeshProUGUI ProfitNormalText;
        public TextMeshProUGUI ProfitDropText;
        public TextMeshProUGUI IconFooterText;
        public TextMeshProUGUI PriceText;
        public GameObject ProfitContainer;

        public Image IconImage;
        public Image ImageCostCurrency;

        public Button PurchaseButton;
        public Button EquipButton;
        public GameObject EquippedButton;
        public GameObject LockedButton;
        public Button CardButton;

        /// <summary>
        /// Card state flags set in Setup and read by OnCardClicked; purchase is shown only when
        /// none of equip, equipped or locked apply.
        /// </summary>
        protected bool ShowButtonPurchase = false;
        protected bool ShowButtonEquip = false;
        protected bool ShowButtonEquipped = false;
        protected bool ShowButtonLocked = false;
        protected bool HavePurchaseCurrency = false;

        protected PlotMultiplierPopup ParentPopup { get; set; }
        protected PlotUpgradeSetting PlotUpgradeSetting { get; set; }
        protected PlayerStateManager PlayerStateManager;
        protected StageManager StageManager;

        public void Setup(PlotUpgradeSetting plotUpgradeSetting, PlotMultiplierPopup Popup)
        {
            this.PlotUpgradeSetting = plotUpgradeSetting;
            this.ParentPopup = Popup;

            Message.SetActiveOptimized(true);
            AlternateMessage.SetActiveOptimized(false);

            Title.SetLocalText(this.PlotUpgradeSetting.Title);
            PriceText.SetLocalText(this.PlotUpgradeSetting.UnlockPrice.ToString(true));
            AlternateMessage.SetLocalText("[#Popups.PlotMultiplier.AlternateMessage]", new Dictionary<string, string>() { { "currentEffect", this.ParentPopup.PlotState.UpgradeMultiplier.ToString() } });

            // If the current skin has no sprite for this upgrade, IconImage keeps its existing
            // sprite.
            Sprite SkinSprite = GameSkinManager.Instance.CurrentSkin.FindSprite(PlotUpgradeSetting.Skin);

            // Equip means the key is already in the plot's purchase list; equipped means it is the
            // plot's current key.
            this.ShowButtonEquip = this.ParentPopup.PlotState.PlotUpgradeCardPurchases.Contains(PlotUpgradeSetting.Key);
            this.ShowButtonEquipped = this.PlotUpgradeSetting.Key == this.ParentPopup.PlotState.PlotUpgradeKey;
            // Only levels up to one above the plot's UpgradeLevel are open. At level 2, a level 3
            // card is open (3 < 3 is false) and a level 4 card is locked (3 < 4).
            this.ShowButtonLocked = this.ParentPopup.PlotState.UpgradeLevel + 1 < this.PlotUpgradeSetting.Level;
            this.ShowButtonPurchase = !(this.ShowButtonEquip || this.ShowButtonEquipped || this.ShowButtonLocked);

            if (SkinSprite)
            {
                IconImage.sprite = SkinSprite;
            }

            EquipButton.SetActiveOptimized(ShowButtonEquip);
            EquippedButton.SetActiveOptimized(ShowButtonEquipped);
            PurchaseButton.SetActiveOptimized(ShowButtonPurchase);
            LockedButton.SetActiveOptimized(ShowButtonLocked);

            // Text key is picked by card state. Owned cards that are not locked get the profit
            // text, but Message is hidden below and AlternateMessage shows the plot's current
            // effect instead.
            string baseProfitMessage = "";
            if (ShowButtonLocked)
            {
                baseProfitMessage = "[#Boosts.LockedProfit]";
            }
            else if (ShowButtonPurchase)
            {
                baseProfitMessage = "[#Boosts.PurchasableProfit]";
            }
            else
            {
                baseProfitMessage = "[#Boosts.Profit]";
            }
            Message.SetLocalText(
                baseProfitMessage,
                new Dictionary<string, string>
                {
                    {"effect", this.PlotUpgradeSetting.ProfitMultiplier.ToString()}
                });

            if (ShowButtonPurchase)
            {
                // Affordability is checked once, against the balance at setup time; the purchase
                // path checks again through DeductMetacurrency.
                HavePurchaseCurrency = PlayerStateManager.State.Metacurrency.Value >= PlotUpgradeSetting.UnlockPrice;
                DODisableInteractible(HavePurchaseCurrency);
            }
            else
            {
                if (!ShowButtonLocked)
                {
                    Message.SetActiveOptimized(false);
                    AlternateMessage.SetActiveOptimized(true);
                }
            }

            // Equipped and locked cards cannot be clicked.
            this.CardButton.interactable = !this.ShowButtonEquipped && !this.ShowButtonLocked;
        }

        /// <summary>
        /// With false, greys out the currency icon and purchase button with the shared disable
        /// material and turns off both buttons; with true, clears the material and turns them on.
        /// </summary>
        protected void DODisableInteractible(bool enabled)
        {
            Image ButtonBackground = PurchaseButton.GetComponent<Image>();
            Button ButtonComponent = PurchaseButton.GetComponent<Button>();
            ImageCostCurrency.material = enabled ? null : AssetResources.Instance.UIDisableMaterial;
            ButtonBackground.material = enabled ? null : AssetResources.Instance.UIDisableMaterial;
            ButtonComponent.interactable = enabled;
            this.CardButton.interactable = enabled;
        }

        public void OnCardClicked()
        {
            // Purchase goes through the confirmation popup, and OnUpgradePurchased runs only if
            // DeductMetacurrency returns true. Equipped and locked cards fall through, so nothing
            // happens.
            if (ShowButtonPurchase)
            {
                this.GameScene
                   .ControllerSettings
                   .PopupManager
                   .CurrencyConfirmationPopup
                   .SetAcceptCallBack(() =>
                   {
                       if (this.PlayerStateManager.DeductMetacurrency(PlotUpgradeSetting.UnlockPrice))
                       {
                           OnUpgradePurchased();
                       }
                   })
                .Show(PlotUpgradeSetting.Title, PlotUpgradeSetting.UnlockPrice, CurrencyTypes.Metacurrency);
            }
            else if(ShowButtonEquip)
            {
                // Already bought, so equipping needs no payment.
                OnUpgradePurchased();
            }
        }

        protected void OnUpgradePurchased()
        {
            // Plot stays null when no GameScene is active, and the popup then uses a fixed
            // animation position.
            PlotComponent Plot = null;
            if(this.GameScene != null)
            {
                Plot = this.GameScene.Plots[this.PlotUpgradeSetting.Plot];
            }

            ParentPopup.ManualHide();
            // The popup updates the state before the plot refreshes, so RefreshForLocation sees
            // the new key and multiplier.
            ParentPopup.OnPlotUpgraded(PlotUpgradeSetting, Plot);

            if (this.GameScene != null)
            {
                Plot.RefreshForLocation();
            }
        }
        protected GameScene GameScene
        {
            get
            {
                if (this.StageManager.ActiveScene is GameScene)
                {
                    return this.StageManager.ActiveScene as GameScene;
                }
                return null;
            }
        }

        #region Construct
        [Inject]
        public void Construct(StageManager stageManager, PlayerStateManager playerStateManager)
        {
            StageManager = stageManager;
            PlayerStateManager = playerStateManager;
        }
        #endregion
    }
}
