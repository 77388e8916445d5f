/*
 * Holds the JSON settings of one timed destination event and derives its timing and reward list
 * from them. The end time is the start plus the configured duration plus any extra duration the
 * player bought, which is read from the player's event state, so every timing property shifts
 * after a purchase. The reactive properties for time remaining, time until start and activity are
 * created lazily from current values and are updated only when Refresh is called. The reward list
 * keeps the head of each fallback chain and replaces it with the first reward on that chain that
 * passes validation.
 */
using UnityEngine;
using MelleVel.Location.Setting;
using System.Collections.Generic;
using MelleVel.State;
using MelleVel.GameTime;
using Newtonsoft.Json;
using UniRx;
using System;
using System.Linq;
using Zenject;
using MelleVel.Boulder.Setting;
using MelleVel.State.Elements;
using MelleVel.DailyRewards.Settings;

namespace MelleVel.Settings.Elements.DestinationEvent {
	public class DestinationEventSetting : BaseSkinnedLocationSetting<global::MelleVel.DestinationEvent.DestinationEventSkin> {

		[JsonIgnore] public override int AssetBundlePriorty { get { return 25; } }

		[JsonProperty("eventId")] public string EventID{ get; set; }

		[JsonIgnore] public override string ID { get { return EventID; } }

		[JsonProperty("title")] public string Title{ get; set; }

		/// <summary>
		/// The server start time
		/// </summary>
		[JsonProperty("startTime")] public long StartTime{ get; set; }

		[JsonProperty("duration")] protected long mDuration{ get; set; }

		[JsonProperty("startedPN")] public string StartedPnKey{ get; set; }

		[JsonProperty("midPointPN")] public string MidPointPnKey{ get; set; }

		[JsonProperty("endingSoonPN")] public string EndingSoonPnKey{ get; set; }

		[JsonProperty("endedPN")] public string EndedPnKey{ get; set; }

		[JsonProperty("tier1Reward")] public string Tier1Reward{ get; set; }

		[JsonProperty("tier1CashMin")] public double Tier1CashMin{ get; set; }

		[JsonProperty("tier2Reward")] public string Tier2Reward{ get; set; }

		[JsonProperty("tier2CashMin")] public double Tier2CashMin{ get; set; }

		[JsonProperty("tier3Reward")] public string Tier3Reward{ get; set; }

		[JsonProperty("tier3CashMin")] public double Tier3CashMin{ get; set; }

		[JsonProperty("tier4Reward")] public string Tier4Reward{ get; set; }

		[JsonProperty("tier4CashMin")] public double Tier4CashMin{ get; set; }

		/// <summary>
		/// Holds Time.realtimeSinceStartup, rounded to whole seconds, at the last rebuild of
		/// mCachedRewards.
		/// </summary>
		protected int LastRewardsRefresh = 0;

		[JsonProperty("rewards")] protected List<DestinationEventReward> mRewards { get; set; }

		[JsonIgnore] public List<DestinationEventReward> RawRewards { get { return mRewards; } }

		[JsonIgnore] public List<DestinationEventReward> mCachedRewards { get; set; }

		[JsonIgnore] public List<DestinationEventReward> Rewards {
			get {
				// The cache lives about 20 seconds of real time: if it was built at 100 s, it is
				// rebuilt on the first read after 120 s, so changes to a player's boulder join
				// state show up in the list with that delay.
				if (mCachedRewards != null && Time.realtimeSinceStartup > (LastRewardsRefresh + 20)) {
					mCachedRewards = null;
				}
				if (mCachedRewards == null) {
					LastRewardsRefresh = Mathf.RoundToInt(Time.realtimeSinceStartup);
					// Keeps the chain heads, resolves each one down its fallback chain, and drops
					// any chain where no reward validates.
					mCachedRewards = mRewards
					.Where(Reward => {
						// A reward that some other reward names as its FallbackID is not listed on
						// its own. For example, if A falls back to B, only A passes this filter,
						// and B appears in the list only when A fails validation.
						return !mRewards.Where(x => x.FallbackID == Reward.RewardID).Any();
					})
					.Select(Reward => GetRecursiveFallBackReward(Reward, mRewards))
					.Where(Reward => Reward != null)
					.ToList();

				}
				return mCachedRewards;
			}
		}
		[JsonProperty("timeExtensions")] protected List<DestinationExtendTime> mTimeExtensions{ get; set; }

		[JsonIgnore] public List<DestinationExtendTime> TimeExtensions {
			get {
				if (mTimeExtensions == null) { mTimeExtensions = new List<DestinationExtendTime>(); }
				return mTimeExtensions;
			}
		}
		[JsonProperty("dailyRewards")] protected List<EventDailyRewardSetting> mDailyRewards{ get; set; }

		[JsonIgnore] public List<EventDailyRewardSetting> DailyRewards {
			get {
				if (mDailyRewards == null) { mDailyRewards = new List<EventDailyRewardSetting>(); }
				return mDailyRewards;
			}
		}
		[JsonProperty("eventReminderSkin")] public string EventReminderSkin{ get; set; }

		[JsonIgnore] public bool HasEventReminderSkin { get { return !string.IsNullOrEmpty(EventReminderSkin); } }

		[JsonIgnore] protected ReactiveProperty<bool> mIsActiveReactive;
		[JsonIgnore] public bool IsActive {
			get {
				// The event is active in the half-open interval from StartTime up to, but not
				// including, EndTime.
				var CurrentTime = TimeManager.Time;
				return (StartTime <= CurrentTime && CurrentTime < EndTime);
			}
		}
		[JsonIgnore] public ReactiveProperty<bool> IsActiveReactive {
			get {
				if (mIsActiveReactive == null) {
					// Seeded with the value at first access; afterwards it changes only through
					// Refresh.
					mIsActiveReactive = new ReactiveProperty<bool>(IsActive);
				}
				return mIsActiveReactive;
			}
		}
		[JsonIgnore] public bool IsUpcoming { get { return StartTime > TimeManager.Time; } }

		[JsonIgnore] public bool IsEnded {
			get {
				var CurrentTime = TimeManager.Time;
				return EndTime <= CurrentTime;
			}
		}
		[JsonIgnore] public bool IsCollectible {
			get {
				// A reward can be collected only after the event ends, and only if the player
				// joined it and still has an uncollected reward.
				return IsEnded && HasPlayerJoinedEvent && EventState.PlayerHasUncollectedReward;
			}
		}
		[JsonIgnore] protected ReactiveProperty<long> mTimeRemainingReactive;
		[JsonIgnore] public long TimeRemaining {
			get {
				var WorldTimeNow = TimeManager.Time;
				// Clamped at zero, so an ended event reports 0 rather than a negative value.
				return Math.Max(0, (EndTime - WorldTimeNow));
			}
		}
		[JsonIgnore] public ReactiveProperty<long> TimeRemainingReactive {
			get {
				if (mTimeRemainingReactive == null) {
					mTimeRemainingReactive = new ReactiveProperty<long>(TimeRemaining);
				}
				return mTimeRemainingReactive;
			}
		}

		[JsonIgnore] protected ReactiveProperty<long> mTimeComingReactive;
		[JsonIgnore] public long TimeComing {
			get {
				var WorldTimeNow = TimeManager.Time;
				return Math.Max(0, (StartTime - WorldTimeNow));
			}
		}
		[JsonIgnore] public ReactiveProperty<long> TimeComingReactive {
			get {
				if (mTimeComingReactive == null) {
					mTimeComingReactive = new ReactiveProperty<long>(TimeComing);
				}
				return mTimeComingReactive;
			}
		}
		[JsonIgnore] public long Duration {
			get {
				// Bought time is added only when the player has event state, that is, has joined.
				// EndTime, IsActive, IsEnded and TimeRemaining all follow from this value.
				if (EventState != null) { return ActualDuration + EventState.BuyExtraDuration; }
				return ActualDuration;
			}
		}
		[JsonIgnore] public long EndTime { get { return StartTime + Duration; } }

		[JsonIgnore] public long ActualDuration { get { return mDuration; } }

		/// <summary>
		/// Unlike EndTime, this ignores any purchased extra duration.
		/// </summary>
		[JsonIgnore] public long ActualEndTime { get { return StartTime + ActualDuration; } }

		[JsonIgnore][NonSerialized] [Inject] protected Boulder.BoulderManager BoulderManager;

		[JsonIgnore][NonSerialized] [Inject] protected GameSettingsManager GameSettingsManager;

		[JsonIgnore][NonSerialized][Inject] protected PlayerStateManager PlayerStateManager;

		[JsonIgnore] public DefaultSettings Defaults { get { return GameSettingsManager.GetLocationDefaults(LocationID); } }

		[JsonIgnore] public DestinationEventState EventState { get { return PlayerStateManager.State.DestinationState.GetEventStateByID(EventID); } }

		[JsonIgnore] public bool HasPlayerJoinedEvent {
			get {
				var Ret = EventState != null;
				return Ret;
			}
		}
		[JsonIgnore] public bool HasPlayerSeenEventIntro {
			get {

				// Joining counts as having seen the intro, so the stored flag is checked only for
				// players who have not joined.
				if (HasPlayerJoinedEvent) {
					return true;
				}
				return PlayerStateManager.State.DestinationState.GetHasSeenEvent(this);

			}
			set {
				if (value) {
					PlayerStateManager.State.DestinationState.SetHasSeenEvent(this);
				} else {
					PlayerStateManager.State.DestinationState.ClearHasSeenEvent(this);
				}
			}
		}
		[JsonIgnore] public DestinationExtendTime TimeExtension {
			get {
				// Picks the first extension whose group list contains the player's user group. An
				// extension with no group list never matches, and the result is null when none
				// matches.
				var Ret = TimeExtensions
						  .Where(x => x.PlayersGroup != null && x.PlayersGroup.Contains(PlayerStateManager.State.UserGroup))
						  .FirstOrDefault();
				return Ret;
			}
		}
		#region Functions
		public void Refresh() {
			// Each reactive value is written only when it differs from the current value, so
			// subscribers hear only real changes. Reading a reactive getter here also creates it
			// on first use.
			if (TimeRemainingReactive.Value != TimeRemaining) {
				TimeRemainingReactive.Value = TimeRemaining;
			}
			if (TimeComingReactive.Value != TimeComing) {
				TimeComingReactive.Value = TimeComing;
			}
			if (IsActiveReactive.Value != IsActive) {
				IsActiveReactive.Value = IsActive;
			}

		}

		/// <summary>
		/// Walks the fallback chain from Reward until a reward passes ValidateReward. It returns
		/// null when the chain ends with an empty FallbackID or with an ID that is not in Rewards.
		/// For example, if A is invalid, A falls back to B and B is valid, the result is B.
		/// </summary>
		public DestinationEventReward GetRecursiveFallBackReward(DestinationEventReward Reward, List<DestinationEventReward> Rewards) {
			var Valid = ValidateReward(Reward);
			if (Valid) {
				return Reward;
			}
			if (!string.IsNullOrEmpty(Reward.FallbackID)) {

				var FallBackReward = Rewards
									 .Where(x => x.RewardID == Reward.FallbackID)
									 .FirstOrDefault();
				if (FallBackReward != null) {
					return GetRecursiveFallBackReward(FallBackReward, Rewards);
				}
			}
			return null;
		}

		protected bool ValidateReward(DestinationEventReward Reward) {
			// A reward tied to a named location fails only when a boulder setting for that
			// location exists and the player has not joined it; a location with no boulder setting
			// passes.
			if (Reward.Location != "Default") {
				var Boulder = BoulderManager.BoulderSettings
							  .Where(x => x.LocationID == Reward.Location)
							  .FirstOrDefault();
				if (Boulder != null && !Boulder.HasPlayerJoined) {
					return false;
				}

			}
			// A business reward must also resolve to a business setting in its location.
			if (Reward.RewardType == RewardType.Business && Reward.RewardBusinessSetting == null) {
				return false;
			}
			return true;
		}
		#endregion



	}
}
