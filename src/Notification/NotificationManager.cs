using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.SpecialOffers;
using MelleVel.DestinationEvent;
using MelleVel.FreeCrate;
using MelleVel.GoalTournament;
using MelleVel.Persisting.Base;
using MelleVel.Build;
using MelleVel.DailyRewards.States;
using MelleVel.DataTypes;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using UnityEngine;
using MelleVel.State.Elements;
using MelleVel.State.Helpers;
using MelleVel.Settings.Elements.Notifications;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.Boulder;
using MelleVel.Boulder.Setting;
using ModestTree;
using Zenject;
using MelleVel.Localization;
using MelleVel.Server;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Menu.Elements;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.GameTime;

namespace MelleVel.Notification {
	public class NotificationManager : BasePersistingSubManager {
		private int mNotificationIndex = 0;
		public int NotificationIndex {
			get {
				mNotificationIndex++;
				return mNotificationIndex;
			}
		}
		protected Sale2xFirstPurchaseManager Sale2xFirstPurchaseManager;
		protected DestinationEventManager DestinationEventManager;
		protected GoalTournamentManager GoalTournamentManager;
		protected FreeCrateCardManager FreeCrateCardManager;
		protected GameSettingsManager GameSettingsManager;
		protected LocalizationManager LocalizationManager;
		protected PlayerStateManager PlayerStateManager;
		protected BoulderManager BoulderManager;
		protected ServerManager ServerManager;
		protected StageManager StageManager;

		public override int EventExecutionOrder {
			get {
				return 8;
			}
		}
		public bool RegisteredForNotifications {
			get {
				return true;
			}
			set {
				PlayerPrefs.SetString("RegisteredForNotifications", value ? "yes" : "no");
			}
		}
		public bool SubscribedForNotifications {
			get {
				return PlayerPrefs.GetString("SubscribedForNotifications", "yes") == "yes";
			}
			protected set {
				PlayerPrefs.SetString("SubscribedForNotifications", value ? "yes" : "no");
			}
		}

		public string GetDeviceToken () {
			if (!RegisteredForNotifications) { return string.Empty; }
			string DeviceToken = string.Empty;
			try {
				var status = OneSignal.GetPermissionSubscriptionState();
				DeviceToken = status.subscriptionStatus.pushToken;
			} catch {/* No Log Needed */}

			return DeviceToken;
		}
		public override void OnGameStarted () {
			try {
				OneSignal.StartInit("ONESIGNAL_APP_ID", null)
				.SetRequiresUserPrivacyConsent(true)
				.Settings(new Dictionary<string, bool>()
				{
					{"kOSSettingsAutoPrompt", false},
					{"kOSSettingsInAppLaunchURL", true}
				})
				.EndInit();

				var tagDictionary = new Dictionary<string, string> () {
				{ "buildName", BuildConfigurationManager.BuildConfiguration.BuildName },
				{ "buildNumber", BuildConfigurationManager.BuildConfiguration.BuildNumber }
			};
				string PlayerID = PlayerStateManager.GetPlayerID();
				if (!string.IsNullOrEmpty(PlayerID)) {
					tagDictionary["playerID"] = PlayerID;
				}
				OneSignal.SendTags(tagDictionary);

			} catch { /* No Log Needed */ }
			ClearNotifications();
			CheckPnTokenSave();
			RefreshConsent();
		}

		public void RefreshConsent () {
			OneSignal.UserDidProvideConsent(PlayerStateManager.TermsAccepted);
		}

		public void RegisterForNotifications () {
			try {
				OneSignal.PromptForPushNotificationsWithUserResponse(UserResponseToPushNotificationPrompt);
			} catch {/* No Log Needed */}
			RegisteredForNotifications = true;
		}
		public void SetSubscription (bool v) {
			SubscribedForNotifications = v;

			try {
				OneSignal.SetSubscription(v);
			} catch {/* No Log Needed */}
		}
		public void UserResponseToPushNotificationPrompt (bool accepted) {
		}

		public override void OnGameResumed () {
			ClearNotifications();
			CheckPnTokenSave();
		}
		private void CheckPnTokenSave () {
			string TokenExtracted = GetDeviceToken();
			if (!string.IsNullOrEmpty(TokenExtracted) && TokenExtracted != LastPnTokenSentToServer) {
				ServerManager.Create<Server.Endpoints.Player.NotificationTokenSave, Server.Endpoints.Player.Response.NotificationTokenSaveResponse>()
				.Call(this.NotificationTokenSave_Complete, this.NotificationTokenSave_Failed);
			}
			else { /* No Log Needed */ }
		}
		private string LastPnTokenSentToServer {
			get {
				return PlayerPrefs.GetString("PnLastTokenSaved");
			}
			set {
				PlayerPrefs.SetString("PnLastTokenSaved", value);
			}
		}
		private void NotificationTokenSave_Complete (Server.Endpoints.Player.NotificationTokenSave Request, Server.Endpoints.Player.Response.NotificationTokenSaveResponse Response) {
			if (Response.Saved) {
				LastPnTokenSentToServer = GetDeviceToken();
			}
			else { /* No Log Needed */ }
		}
		private void NotificationTokenSave_Failed (ServerError Error) { /* No Log Needed */ }

		public override void OnGamePaused () {
			if (PlayerStateManager.LastPausedReason == GameSceneController.PausedReason.GamePlayerExit) {
				CheckPnTokenSave();
				CreateNotifications();
			}
		}

		public override void OnGameQuit () {
			CreateNotifications();
		}
		protected void ClearNotifications () {

#if UNITY_ANDROID
			AndroidNotification.CancelAllNotifications();
#elif UNITY_IPHONE
			NotificationServices.CancelAllLocalNotifications();
			NotificationServices.ClearRemoteNotifications();
			NotificationServices.ClearLocalNotifications();
			StartCoroutine(iOSCheckNativeClear());
#else
			return;
#endif
		}
		System.Collections.IEnumerator iOSCheckNativeClear () {
			yield return true;
		}
		protected void CreateNotifications () {
			if (!CheckDependency()) {
				return;
			}
			if (!SubscribedForNotifications || !RegisteredForNotifications) {
				return;
			}
			ClearNotifications();
			foreach (GrowLocationState LocationState in PlayerStateManager.LocationStates) {
				DefaultSettings Defaults = LocationState.LocationSettings.Defaults;
				if (Defaults.TurntableBoostEnabled) {
					SetupTurntableNotification(LocationState);
				}
				else {
					SetupMusicBoostNotification(LocationState);
				}
				//Harvest Bonus
				if (Defaults.HarvestBonusCardTime > 0) {
					SetupHarvestBonusNotification(LocationState);
				}
				// LEDBoost
				SetupLEDNotification(LocationState);
				SetupHarvestNotification(LocationState);
			}
			SetupBoulderUnlockNotifications();
			SetupDailyRewardNotifications();
			SetupFreeCrateNotifications();
			Setup2xSaleNotifications();
			SetupTournamentNotifications();
			SetupEventsNotifications();
			SetupCoinsUpgradesNotifications();
			SetupScheduleNotifications();
			SetupSubscriptionNotifications();
		}

		public void RegisterNotification (string Title, string Message, int seconds, string soundName) {
			if (RegisteredForNotifications && SubscribedForNotifications) {
#if UNITY_ANDROID
				AndroidNotification.SendNotification(this.NotificationIndex, TimeSpan.FromSeconds(seconds), Title, Message, soundName);
#elif UNITY_IPHONE
				NotificationServices.ScheduleLocalNotification(new UnityEngine.iOS.LocalNotification()
				{
					alertAction = soundName, alertBody = Message, alertTitle = Title,
					fireDate = DateTime.Now.AddSeconds(seconds),
					soundName = UnityEngine.iOS.LocalNotification.defaultSoundName
				});
#else
				return;
#endif
			}
		}
		private void RegisterNotification (NotificationData selectedNotification, int seconds) {
			if (RegisteredForNotifications && SubscribedForNotifications) {
				RegisterNotification(selectedNotification.Title, selectedNotification.Message, seconds, selectedNotification.SoundName);
			}
		}
		protected bool CheckDependency () {
			if (GameSettingsManager.Setting == null) {
				return false;
			}
			if (!PlayerStateManager.IsStateLoaded) {
				return false;
			}
			return true;
		}
		private NotificationData GetSingleValidNotifications (List<NotificationData> list) {
			List<NotificationData> FilteredList = list.Where(x => {
				return x != null && (!string.IsNullOrEmpty(x.Title) || !string.IsNullOrEmpty(x.Message));
			}).Select(x => {
				return new NotificationData() { Title = LocalizationManager.Resolve(x.Title), Message = LocalizationManager.Resolve(x.Message) };
			}).Where(x => {
				return !x.Title.StartsWith("!") && !x.Message.StartsWith("!");
			}).ToList();
			if (FilteredList.Count > 0) {
				int SelectedIndex = UnityEngine.Random.Range(0, FilteredList.Count);
				return FilteredList[SelectedIndex];
			}
			else {
				return null;
			}
		}
		private void SetupNotificationsFromSettings (string SectionKey, int PrefixSeconds, Func<NotificationData, int, NotificationData> CallBack = null) {
			if (GameSettingsManager.Setting.ScheduleNotificationCollection.ContainsKey(SectionKey)) {
				Dictionary<int, List<NotificationData>> Notification = GameSettingsManager.Setting.ScheduleNotificationCollection[SectionKey];
				List<int> SortedKeyArray = Notification.Keys.OrderBy(x => x).ToList();
				for (int j = 0; j < SortedKeyArray.Count; j++) {
					int SecondsKey = SortedKeyArray[j];
					if (Notification[SecondsKey].Count > 0) {
						int ExpirationTimeRemaining = PrefixSeconds + SecondsKey;

						if (ExpirationTimeRemaining > 0) {
							NotificationData SelectedNotification = GetSingleValidNotifications(Notification[SecondsKey]);

							if (SelectedNotification != null && CallBack != null) {
								SelectedNotification = CallBack (SelectedNotification, SecondsKey);
							}

							if (SelectedNotification != null) {
								RegisterNotification(SelectedNotification, (ExpirationTimeRemaining));
							}
							else {
								Debug.LogWarning("PN Section key failed to GetSingleValidNotifications: " + SectionKey);
							}
						}
					}
				}
			}
			else {
				Debug.LogWarning("Failed to find PN in collection by key: " + SectionKey);
			}
		}
		private void SetupScheduleNotifications () {
			SetupNotificationsFromSettings("ScheduleNotifications", 0);
		}
		protected void SetupTurntableNotification (GrowLocationState LocationState) {
			var BoostTurnTable = LocationState.GetBoost(BoostTypes.Turntable);
			var TimeSpanIndexTurntable = BoostTurnTable.TimeLeftAsInt();
			var CoolDownExpirationTime = Convert.ToInt32(Math.Round(BoostTurnTable.CoolDownTimeLeft.Value));

			if (TimeSpanIndexTurntable > 0 && !BoostTurnTable.IsPaused) {
				SetupNotificationsFromSettings("TurntableBoost", TimeSpanIndexTurntable);
			}
			if (CoolDownExpirationTime > 0) {
				SetupNotificationsFromSettings("TurntableBoostCoolDown", CoolDownExpirationTime);
			}
		}
		protected void SetupMusicBoostNotification (GrowLocationState LocationState) {
			var TimeSpanIndexMusic = LocationState.GetBoost(BoostTypes.Music).TimeLeftAsInt();
			if (TimeSpanIndexMusic > 0) {
				SetupNotificationsFromSettings("MusicBoost", TimeSpanIndexMusic);
			}
		}
		protected void SetupHarvestBonusNotification (GrowLocationState LocationState) {
			var HarvestBonusTimeLeft = Convert.ToInt32(Math.Round(LocationState.HarvestBonusTimePassed.Value));
			if (HarvestBonusTimeLeft > 0) {
				SetupNotificationsFromSettings("HarvestBonusCard", HarvestBonusTimeLeft);
			}
		}
		protected void SetupLEDNotification (GrowLocationState LocationState) {
			var TimeSpanIndexLights = LocationState.GetBoost(BoostTypes.Lights).TimeLeftAsInt();
			if (TimeSpanIndexLights > 0) {
				SetupNotificationsFromSettings("LEDBoost", TimeSpanIndexLights);
			}
		}
		protected void SetupHarvestNotification (GrowLocationState LocationState) {
			if (LocationState.MarketAvailable.Value && LocationState.MarketOpenIn != null) {
				var HarvestNotificationTime = Mathf.RoundToInt(LocationState.HarvestSetting.Timer);
				var HarvestNotificationRemainingTime = Mathf.RoundToInt((float) LocationState.MarketOpenIn.Value);
				var ExpirationTimeRemaining = HarvestNotificationTime - HarvestNotificationRemainingTime;
				SetupNotificationsFromSettings("Harvest", ExpirationTimeRemaining);
			}
		}

		protected void SetupBoulderUnlockNotifications () {
			foreach (BoulderSetting BoulderSetting in GameSettingsManager.Setting.BoulderSettings) {
				if (BoulderSetting.HasPlayerJoined && BoulderSetting.BoulderState.IsUnlockCoolDownTimeLeft) {
					SetupNotificationsFromSettings("Unlock" + BoulderSetting.BoulderID, (int) BoulderSetting.BoulderState.UnlockCoolDownTimeLeft.Value);
				}
			}
		}

		protected void SetupDailyRewardNotifications () {

			if (PlayerStateManager == null) { return; }
			if (!PlayerStateManager.IsStateLoaded) { return; }

			DailyRewardState PlayerDailyRewardState = PlayerStateManager.State.DailyRewardState;

			if (PlayerDailyRewardState == null) { return; }
			if (PlayerDailyRewardState.LastRewardReceivedAt == null) { return; }
			if (GameSettingsManager.DefaultLocationDefaults == null) { return; }
			if (!TimeManager.IsOnlineAndSynced) { return; }

			DateTime CurrentTime = TimeManager.EpochToDateTime(TimeManager.Time);
			var DailyRewardWillBeAvailableAt = PlayerDailyRewardState.LastRewardReceivedAt.Value.AddSeconds(GameSettingsManager.DefaultLocationDefaults.DailyRewardDuration);
			var TimeDifferenceInSeconds = DailyRewardWillBeAvailableAt.Subtract(CurrentTime).TotalSeconds;

			if (TimeDifferenceInSeconds < 1) {
				return;
			}
			SetupNotificationsFromSettings("DailyReward", Convert.ToInt32(TimeDifferenceInSeconds));
		}
		protected void SetupFreeCrateNotifications () {
			int FreeCrateTimeLeft = Convert.ToInt32((Math.Round(PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value, 0)));
			if (GameSettingsManager.Setting.Defaults.FreeCrateNotificationEnabled && FreeCrateCardManager.CheckToShow() && FreeCrateTimeLeft > 0) {
				SetupNotificationsFromSettings("FreeCrate", FreeCrateTimeLeft);
			}
		}
		protected void Setup2xSaleNotifications () {
			long Now = TimeManager.Time;
			if (Now < Sale2xFirstPurchaseManager.SaleStartTime) {
				long pnNotificationTime = Sale2xFirstPurchaseManager.SaleStartTime - Now;
				SetupNotificationsFromSettings("FirstPurchase2x", (int) pnNotificationTime);
			}
			if (Now < Sale2xFirstPurchaseManager.SaleEndTime) {
				if (Sale2xFirstPurchaseManager.IsSaleActive || Sale2xFirstPurchaseManager.IsSaleUpcoming) {
					long pnNotificationTime = Sale2xFirstPurchaseManager.SaleEndTime - 3600 - Now;
					SetupNotificationsFromSettings("FirstPurchase2xEnding", (int) pnNotificationTime);
				}
			}
		}
		protected void SetupCoinsUpgradesNotifications () {
			if (PlayerStateManager.State.PlotsAutomated == 0) {
				return;
			}

			SetupNotificationsFromSettings("CoinsCollected", 0, (NotificationData InputNotification, int SecondsKey) => {
				InputNotification.Title = LocalizationManager.Resolve(InputNotification.Title);
				InputNotification.Message = LocalizationManager.Resolve(InputNotification.Message);

				Currency PredictedAmount = PlayerStateManager.PredictIncomeBySeconds(PlayerStateManager.State, SecondsKey);
				if (PredictedAmount < 1) {
					return null;
				}

				string CoinsCollected = PredictedAmount.ToString(true);

				InputNotification.Title = InputNotification.Title.Replace("{coins}", CoinsCollected);
				InputNotification.Message = InputNotification.Message.Replace("{coins}", CoinsCollected);
				return InputNotification;
			});

			// Number of upgrades in next {SecondKey}
			IEnumerable<BaseCardSetting> AvailableCoinCards;
			IEnumerable<PlotSettingState> PlotsSettingState;
			if (StageManager.ActiveScene is GameScene) {
				GameScene Scene = StageManager.ActiveScene as GameScene;
				AvailableCoinCards = Scene.ControllerSettings.MenuManager.GetAvailableCoinsCard();
				PlotsSettingState = Scene.ControllerSettings.MenuManager.PlotsSettingState;
			} else {
				AvailableCoinCards = new List<BaseCardSetting>();
				PlotsSettingState = new List<PlotSettingState>();
			}


			Currency CoinsCollected = PlayerStateManager.State.Money.Value;
			// Include coins from table to be collected
			Currency[] PlotProductionAmount = PlotsSettingState.Select(x => { return x.PlotState.ProductionAmount.Value; }).ToArray();
			for (int i = 0; i < PlotProductionAmount.Length; i++) {
				if (PlotProductionAmount[i] != null) {
					CoinsCollected += PlotProductionAmount[i];
				}
			}

			SetupNotificationsFromSettings("UpgradesAvailable", 0, (NotificationData InputNotification, int SecondsKey) => {
				InputNotification.Title = LocalizationManager.Resolve(InputNotification.Title);
				InputNotification.Message = LocalizationManager.Resolve(InputNotification.Message);

				Currency PredictedAmount = CoinsCollected + PlayerStateManager.PredictIncomeBySeconds(PlayerStateManager.State, SecondsKey);
				int UpgradesInPredictedTime = AvailableCoinCards.Where(x => x.Price <= PredictedAmount).Count();
				if (UpgradesInPredictedTime < 1) {
					return null;
				}

				InputNotification.Title = InputNotification.Title.Replace("{upgrades}", UpgradesInPredictedTime.ToString());
				InputNotification.Message = InputNotification.Message.Replace("{upgrades}", UpgradesInPredictedTime.ToString());
				return InputNotification;
			});
		}
		protected void SetupEventsNotifications () {
			long NowTs = TimeManager.Time;
			DestinationEventManager.ActiveEventsSetting.ForEach(EventSetting => {
				if (EventSetting.HasPlayerJoinedEvent && EventSetting.EventState.EarnedRewards.Count > 0) {
					long RewardExpires = EventSetting.EndTime - NowTs + GameSettingsManager.Setting.Defaults.EventRewardCollectPushNoteTime;
					if (GameSettingsManager.Setting.Defaults.EventRewardCollectPushNoteTime > 0) {
						SetupNotificationsFromSettings("DestinationEventCollectReward", (int) RewardExpires);
					}
				}
				double MidpointRemainingTime = EventSetting.StartTime + (EventSetting.Duration / 2) - NowTs;
				if (MidpointRemainingTime > 30 && !string.IsNullOrEmpty(EventSetting.MidPointPnKey)) {
					SetupNotificationsFromSettings(EventSetting.MidPointPnKey, (int) MidpointRemainingTime);
				}
				long EndedRemainingTime = EventSetting.EndTime - NowTs;
				if (EndedRemainingTime > 30 && !string.IsNullOrEmpty(EventSetting.EndedPnKey)) {
					SetupNotificationsFromSettings(EventSetting.EndedPnKey, (int) EndedRemainingTime);
				}
				long EndingSoonRemainingTime = EndedRemainingTime - (60 * 60);
				if (EndingSoonRemainingTime > 30 && !string.IsNullOrEmpty(EventSetting.EndingSoonPnKey)) {
					SetupNotificationsFromSettings(EventSetting.EndingSoonPnKey, (int) EndingSoonRemainingTime);
				}
			});
			DestinationEventManager.UpcomingEventsSetting.ForEach(EventSetting => {
				long StartingRemainingTime = EventSetting.StartTime - NowTs;
				if (StartingRemainingTime > 30 && !string.IsNullOrEmpty(EventSetting.StartedPnKey)) {
					SetupNotificationsFromSettings(EventSetting.StartedPnKey, (int) StartingRemainingTime);
				}
			});
		}

		protected void SetupTournamentNotifications () {
			long Now = TimeManager.Time;
			GoalTournamentEvent NextTournament = GoalTournamentManager.NextTournamentEvent;
			if (NextTournament == null) { return; }

			Tuple<long, long>[] EventTimeRanges = GenerateEventTimeRange();

			if (NextTournament.IsUpcoming) {
				long TournamentStarted = NextTournament.StartTime;
				long TournamentStartedScheduled = TournamentStarted - Now;

				long TournamentStartingSoon = NextTournament.StartTime - 3600;
				long TournamentStartingSoonScheduled = TournamentStartingSoon - Now;

				if (TournamentStartingSoonScheduled > 3600 && CheckTounamentNotificationAvailable(EventTimeRanges, TournamentStartingSoon)) {
					SetupNotificationsFromSettings("TournamentStartingSoon", (int) TournamentStartingSoonScheduled);
				}
				if (CheckTounamentNotificationAvailable(EventTimeRanges, TournamentStarted)) {
					SetupNotificationsFromSettings("TournamentStarted", (int) TournamentStartedScheduled);
				}
			}

			long TournamentEnded = NextTournament.EndTime;
			long TournamentEndedScheduled = TournamentEnded - Now;

			long TournamentEndingSoon = TournamentEnded - 3600;
			long TournamentEndingSoonScheduled = TournamentEndingSoon - Now;

			if (TournamentEndingSoonScheduled > 3600 && CheckTounamentNotificationAvailable(EventTimeRanges, TournamentEndingSoon)) {
				SetupNotificationsFromSettings("TournamentEndingSoon", (int) TournamentEndingSoonScheduled);
			}
			if (CheckTounamentNotificationAvailable(EventTimeRanges, TournamentEnded)) {
				SetupNotificationsFromSettings("TournamentEnded", (int) TournamentEndedScheduled);
			}

		}
		protected void SetupSubscriptionNotifications () {
			long Now = TimeManager.Time;
			GameSettingsManager.Setting.LocationSettings
			.SelectMany(x => x.Value.SubscriptionSettings)
			.Where(x => x != null && x.SubscriptionState != null && x.SubscriptionState.IsSubscribed.Value)
			.ForEach(Setting => {
				double SubscriptionTimeCounter = Setting.SubscriptionState.TimePassed.Value;
				double RewardCooldownTime = Setting.RewardCooldownTimer;
				double RewardExpiresIn = Math.Max(0, RewardCooldownTime - SubscriptionTimeCounter);
				SetupNotificationsFromSettings("SubscriptionRewardClaimable", (int) RewardExpiresIn);
				if (Setting.SubscriptionState.IsTrial.Value) {
					double TrialCoolDown = Setting.TrialDuration;
					double TrialTimeCounter = Setting.SubscriptionState.TrialTimePassed.Value;
					double TrialEnds = Math.Max(0, TrialCoolDown - TrialTimeCounter);
					SetupNotificationsFromSettings("SubscriptionTrialEndingSoon", (int) TrialEnds);
				}
			});
		}
		protected Tuple<long, long>[] GenerateEventTimeRange () {
			return DestinationEventManager.ActiveEventsSetting
			.Union(DestinationEventManager.UpcomingEventsSetting)
			.Select(x => new Tuple<long, long>(x.StartTime, x.EndTime))
			.ToArray();
		}
		protected bool CheckTounamentNotificationAvailable (Tuple<long, long>[] EventTimeRanges, long Time) {
			return !EventTimeRanges.Any(x => Time >= x.Item1 && Time <= x.Item2);
		}

		[Inject]
		public void Construct (Sale2xFirstPurchaseManager sale2xFirstPurchaseManager, DestinationEventManager destinationEventManager, GoalTournamentManager goalTournamentManager, FreeCrateCardManager freeCrateCardManager, LocalizationManager localizationManager, GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, BoulderManager boulderManager, ServerManager serverManager, StageManager stageManager) {
			Sale2xFirstPurchaseManager = sale2xFirstPurchaseManager;
			DestinationEventManager = destinationEventManager;
			GoalTournamentManager = goalTournamentManager;
			FreeCrateCardManager = freeCrateCardManager;
			LocalizationManager = localizationManager;
			GameSettingsManager = gameSettingsManager;
			PlayerStateManager = playerStateManager;
			BoulderManager = boulderManager;
			ServerManager = serverManager;
			StageManager = stageManager;
		}
	}
}
