/*
 * Describes a purchasable time extension for one destination event and acts as the IAP product for
 * it. It holds the price, currency type, duration in seconds and the player groups it is offered
 * to; DestinationEventSetting.TimeExtension picks the entry that matches the player's group.
 * Dependencies arrive through the injected Construct method, and a completed purchase finds the
 * event setting by EventID and asks the event manager to add extended duration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MelleVel.IAP;
using Newtonsoft.Json;
using UnityEngine.Purchasing;
using Zenject;
using MelleVel.DataTypes;
using UniRx;
using System.Linq;

namespace MelleVel.Settings.Elements.DestinationEvent {
	public class DestinationExtendTime : IAPProduct {
		[JsonProperty("eventID")] protected string EventID{ get; set; }

		[JsonProperty("currencyType")] protected string mCurrencyType{ get; set; }

		[JsonIgnore] public CurrencyTypes CurrencyType {
			get {
				// mCurrencyType must match a CurrencyTypes name exactly, including case, and
				// Enum.Parse throws on a null or unknown name.
				return (CurrencyTypes)Enum.Parse(typeof(CurrencyTypes), mCurrencyType);
			}
		}

		[JsonProperty("price")] public double DefaultPrice{ get; set; }

		[JsonProperty("title")] public string Title{ get; set; }

		/// <summary>
		/// In Seconds
		/// </summary>
		[JsonProperty("time")] public long Duration{ get; set; }

		[JsonProperty("playersGroup")] public List<string> PlayersGroup{ get; set; }

		[JsonProperty("googleID")] public string GoogleID{ get; set; }

		[JsonProperty("appleID")] public string AppleID{ get; set; }

		#region Inject
		[JsonIgnore][NonSerialized] protected IAPManager IAPManager;

		[JsonIgnore][NonSerialized] protected GameSettingsManager GameSettingsManager;

		[JsonIgnore][NonSerialized] protected global::MelleVel.DestinationEvent.DestinationEventManager DestinationEventManager;
		#endregion

		/// <summary>
		/// IAP prices come from IAPManager for this product, and gem prices are formatted from
		/// DefaultPrice as a Currency; any other currency type gives an empty string.
		/// </summary>
		public string GetPrice() {
			if (CurrencyType == CurrencyTypes.IAP) {
				return IAPManager.GetPrice(this);
			} else if (CurrencyType == CurrencyTypes.Gem) {
				return ((global::MelleVel.DataTypes.Currency)DefaultPrice).ToString(true);
			}
			return string.Empty;
		}

		#region IAPProduct implementation
		[JsonIgnore] public ProductType ProductType { get { return ProductType.Consumable; } }

		[JsonIgnore] public string DefaultDescription { get { return Title; } }

		[JsonIgnore] public string DefaultTitle { get { return Title; } }

		/// <summary>
		/// Formats with two decimals and group separators in the current culture; for example, 4.99
		/// becomes "$4.99".
		/// </summary>
		[JsonIgnore] public string DefaultPriceString { get { return "$" + this.DefaultPrice.ToString("n2"); } }

		/// <summary>
		/// The event ID doubles as this product's unique ID.
		/// </summary>
		[JsonIgnore] public string UniqueID { get { return EventID; } }

		public void OnPurchasedComplete(object State, IReceiptValidationResponse Info) {

			// Extra duration is added only when the settings contain an event with this EventID;
			// otherwise the purchase changes nothing here.
			if (EventSetting != null) {
				DestinationEventManager.AddExtendedDuration(EventSetting);
			}
		}

		public void OnPurchasedFailed(PurchaseFailureReason FailureReason) {
		}
		#endregion
		[JsonIgnore] protected DestinationEventSetting mEventSetting{ get; set; }

		[JsonIgnore] public DestinationEventSetting EventSetting {
			get {
				// The first match is cached, but a miss is not, so a missing event is searched for
				// again on every read.
				if (mEventSetting == null) {
					mEventSetting = GameSettingsManager.Setting.DestinationEvents
									.Where(x => x.EventID == EventID)
									.FirstOrDefault();
				}
				return mEventSetting;
			}
		}
		/// <summary>
		/// Zenject calls this to supply the dependencies used by GetPrice, EventSetting and
		/// OnPurchasedComplete, so those members need it to have run first.
		/// </summary>
		[Inject] protected void Construct(global::MelleVel.DestinationEvent.DestinationEventManager destinationEventManager, GameSettingsManager gameSettingsManager, IAPManager iAPManager) {
			DestinationEventManager = destinationEventManager;
			GameSettingsManager = gameSettingsManager;
			IAPManager = iAPManager;
		}
	}
}
