/*
 * Describes one destination event reward as read from JSON, and resolves its derived values
 * against injected player state and game settings. Its location falls back to "Default" when the
 * JSON leaves it blank, and that resolved location drives both the location state lookup and the
 * business setting lookup.
 */
using UnityEngine;
using System;

using MelleVel.Boulder.Setting;
using MelleVel.DataTypes;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using UnityEngine.Purchasing;
using Zenject;

namespace MelleVel.Settings.Elements.DestinationEvent {
	public class DestinationEventReward {
		#region Injected
		[NonSerialized][Inject][JsonIgnore] protected PlayerStateManager PlayerStateManager;
		[NonSerialized][Inject][JsonIgnore] protected GameSettingsManager GameSettingsManager;
		#endregion
		#region JSON
		[JsonProperty("cashRequirement")] public global::MelleVel.DataTypes.Currency CashRequirement { get; set; }
		[JsonProperty("ID")] public string RewardID { get; set; }
		[JsonProperty("dropType")] public RewardType RewardType { get; set; }
		[JsonProperty("location")] protected string mLocation { get; set; }
		[JsonIgnore] public string Location {
			get {
				// A null or empty location is written back as "Default", so later reads and the
				// lookups below all see the same value.
				if (string.IsNullOrEmpty(mLocation)) { mLocation = "Default"; }
				return mLocation;
			}
		}
		[JsonProperty("fallbackID")] public string FallbackID { get; set; }
		[JsonProperty("dropValue")] public string RewardValue { get; set; }
		[JsonProperty("minDropValue")] public global::MelleVel.DataTypes.Currency MininumDropValue { get; set; }
		[JsonIgnore] public double RewardQuantity {
			get {
				// Business and decoration drops count as a single item whatever RewardValue holds,
				// since a business drop uses RewardValue as a business key (see
				// RewardBusinessSetting).
				if (RewardType == RewardType.Business || RewardType == RewardType.ItemDecoration) { return 1; }
				// Parsed with the invariant culture, so "1.5" reads as 1.5 on any device locale; a
				// non-numeric value makes Double.Parse throw a FormatException.
				return Double.Parse(RewardValue, System.Globalization.CultureInfo.InvariantCulture);
			}
		}
		[JsonProperty("icon")] public string IconName { get; set; }
		[JsonProperty("iconText")] public string IconText { get; set; }
		[JsonProperty("title")] public string Title { get; set; }
		#endregion
		#region Properties
		[JsonIgnore] public  GrowLocationState LocationState { get { return PlayerStateManager.GetLocationState(Location); } }
		
		[JsonIgnore] public BusinessSetting RewardBusinessSetting {
			get {
				if (RewardType == RewardType.Business) {
					// RewardValue is the key into the businesses of the reward's own location; any
					// other reward type gets null.
					return GameSettingsManager.GetLocationSetting(Location).Businesses.GetByKey(RewardValue);
				}
				return null;
			}
		}
		#endregion
		#region Functions
		public override string ToString() {
			return string.Format("[DestinationEventReward: {0}, RewardValue={1} @ {2}]", Title, RewardValue, CashRequirement.ToString(true));
		}
		#endregion
	}
}
