/*
 * Confirmation popup for a decoration priced in Metacurrency, Seed or Money. The caller sets an
 * accept callback with SetAcceptCallBack and then calls Show, which builds the localized message
 * and opens the popup. Confirm hides the popup and then runs the callback; Close only hides it.
 */
using MelleVel.Base;
using MelleVel.Localization;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using System;
using TMPro;
namespace MelleVel.ItemDecoration.Popups
{
	public class ItemPurchaseConfirmationPopup : BasePopup
	{
		public TextMeshProUGUI MessageText;
		public override InventoryFlag HasInventory => InventoryFlag.All;
		public override bool HidePreviousPopupOnShow => false;
		public override bool SwitchInterface => false;
		protected Action AcceptCallBack { get; set; }
		public ItemPurchaseConfirmationPopup SetAcceptCallBack(Action CallBack)
		{
			AcceptCallBack = CallBack;
			return this;
		}
		public void Show(string ItemName, DataTypes.Currency ItemCost, CurrencyTypes Currency)
		{
			string ManyCurrencyName = string.Empty;
			string LocalizedMessage = string.Empty;

			// Each of these currencies picks its own message template and the current location's
			// plural currency name; any other currency leaves both strings empty.
			if (Currency == CurrencyTypes.Metacurrency)
			{
				ManyCurrencyName = GameSettingsManager.Instance.CurrentLocationSettings.CreditManyName;
				LocalizedMessage = LocalizationManager.Resolve("[#Popups.ItemDecoration.PurchaseConfirmation.Message]");
			}
			else if (Currency == CurrencyTypes.Seed)
			{
				ManyCurrencyName = GameSettingsManager.Instance.CurrentLocationSettings.CashManyName;
				LocalizedMessage = LocalizationManager.Resolve("[#Popups.ItemDecoration.PurchaseConfirmation.Cash.Message]");
			}
			else if (Currency == CurrencyTypes.Money)
			{
				ManyCurrencyName = GameSettingsManager.Instance.CurrentLocationSettings.CoinManyName;
				LocalizedMessage = LocalizationManager.Resolve("[#Popups.ItemDecoration.PurchaseConfirmation.Coin.Message]");
			}

			// All three currency placeholders receive the same name, so whichever template was
			// chosen gets filled; {price} uses ItemCost.ToString(true).
			LocalizedMessage = LocalizedMessage.Replace("{ride}", ItemName);
			LocalizedMessage = LocalizedMessage.Replace("{price}", ItemCost.ToString(true));
			LocalizedMessage = LocalizedMessage.Replace("{credit.many}", ManyCurrencyName);
			LocalizedMessage = LocalizedMessage.Replace("{coin.many}", ManyCurrencyName);
			LocalizedMessage = LocalizedMessage.Replace("{cash.many}", ManyCurrencyName);
			MessageText.SetLocalText(LocalizedMessage);
			Show();
		}
		public void Confirm_Clicked()
		{
			ManualHide();
			AcceptCallBack?.Invoke();
		}
		public void Close_Clicked()
		{
			ManualHide();
		}
	}
}
