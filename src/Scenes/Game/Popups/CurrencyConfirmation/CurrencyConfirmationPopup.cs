/*
 * Shows a popup that either alerts the player or asks them to confirm, handing confirmation to an
 * optional callback. Callers set the callback with SetAcceptCallBack, then call ShowAlert or one
 * of the Show overloads. Each of these toggles the alert and confirmation containers, fills
 * MessageText and hands off to the base popup. The price overload fills a localized template with
 * the item name, cost, location currency name and an inline sprite tag.
 */
#region Using Directives

using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using TMPro;
using UnityEngine;
using Zenject;

#endregion

namespace MelleVel.Scenes.Game.Popups.CurrencyConfirmation
{
    public class CurrencyConfirmationPopup : BasePopup
    {
        #region Serialized Fields

        [Tooltip("Shows this in the confirmation mode.")]
        public GameObject[] ContainerConfirmation;

        [Tooltip("Shows this in the alert mode.")]
        public GameObject[] ContainerAlert;

        [Tooltip("Message text.")]
        public TextMeshProUGUI MessageText;

        [Tooltip("Yes text.")]
        public LocalizedText TextYes;

        [Tooltip("No text.")]
        public LocalizedText TextNo;

        #endregion Serialized Fields

        #region Protected Properties

        /// <summary>
        /// Not cleared after use, so it carries over to later shows until SetAcceptCallBack
        /// replaces it.
        /// </summary>
        protected System.Action AcceptCallBack { get; set; }

        #endregion Protected Properties

        #region Construct Object Methods

        /// <summary>
        /// Called by Zenject; the stored manager is read only by the price overload of Show, for
        /// currency names.
        /// </summary>
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager)
        {
            GameSettingsManager = gameSettingsManager;
        }

        #endregion Construct Object Methods

        #region Methods

        /// <summary>
        /// Returns this so a call like SetAcceptCallBack(buy).Show(name, cost, type) can be
        /// chained.
        /// </summary>
        public CurrencyConfirmationPopup SetAcceptCallBack(System.Action CallBack)
        {
            AcceptCallBack = CallBack;
            return this;
        }

        public void ShowAlert(LocalizedTextParameters Message, PopupTrigger Trigger)
        {
            ContainerAlert.SetActiveOptimized(true);
            ContainerConfirmation.SetActiveOptimized(false);
            MessageText.SetLocalText(Message);
            base.Show(Trigger);
        }

        public void Show(LocalizedTextParameters Message, LocalizedTextParameters CaptionNo = null, LocalizedTextParameters CaptionYes = null, bool? OverrideHidePreviousPopup = null)
        {
            ContainerAlert.SetActiveOptimized(false);
            ContainerConfirmation.SetActiveOptimized(true);
            MessageText.SetLocalText(Message);
            TextYes.SetText(CaptionYes);
            TextNo.SetText(CaptionNo);
            base.Show(true, OverrideHidePreviousPopup);
        }

        public void Show(LocalizedTextParameters ItemName, Currency ItemCost, CurrencyTypes Currency)
        {
            ContainerAlert.SetActiveOptimized(false);
            ContainerConfirmation.SetActiveOptimized(true);
            TextYes.SetText(null);
            TextNo.SetText(null);
            string sprite = string.Empty;
            string currency = string.Empty;
            string message = string.Empty;
            // The replacements below fill its {item}, {price}, {currency} and {icon} placeholders;
            // {price} uses ItemCost.ToString(true).
            message = LocalizationManager.Resolve("[#Popups.CurrencyPurchaseConfirmation.Message]");
            // Each currency type picks a plural name from the current location settings and a
            // sprite name; for Gem, {currency} becomes GemManyName and {icon} becomes <sprite
            // name="gems">.
            if (Currency == CurrencyTypes.Metacurrency)
            {
                currency = GameSettingsManager.CurrentLocationSettings.CreditManyName;
                sprite = "goldbars";
            }
            else if (Currency == CurrencyTypes.Seed)
            {
                currency = GameSettingsManager.CurrentLocationSettings.CashManyName;
                sprite = "cash";
            }
            else if (Currency == CurrencyTypes.Money)
            {
                currency = GameSettingsManager.CurrentLocationSettings.CoinManyName;
                sprite = "coins";
            }
            else if (Currency == CurrencyTypes.Gem)
            {
                currency = GameSettingsManager.CurrentLocationSettings.GemManyName;
                sprite = "gems";
            }
            message = message.Replace("{item}", LocalizationManager.Resolve(ItemName));
            message = message.Replace("{price}", ItemCost.ToString(true));
            message = message.Replace("{currency}", currency);
            // TextMeshPro rich text draws the named sprite inline from the text's sprite asset.
            message = message.Replace("{icon}", "<sprite name=\"" + sprite + "\">");
            MessageText.SetLocalText(message);
            base.Show(true, null);
        }

        public void Confirm_Clicked()
        {
            // Hiding comes first, so the callback runs with this popup already closed.
            ManualHide();
            if (AcceptCallBack != null)
            {
                AcceptCallBack();
            }
        }

        public void Close_Clicked()
        {
            ManualHide();
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Fixed overrides of the base popup settings; the general Show overload can still pass its
        /// own OverrideHidePreviousPopup to the base.
        /// </summary>
        public override bool HidePreviousPopupOnShow
        {
            get
            {
                return false;
            }
        }

        public override bool SwitchInterface
        {
            get
            {
                return false;
            }
        }

        public override InventoryFlag HasInventory
        {
            get { return InventoryFlag.All; }
        }

        /// <summary>
        /// Assigned by Construct.
        /// </summary>
        protected GameSettingsManager GameSettingsManager;

        #endregion Properties
    }
}
