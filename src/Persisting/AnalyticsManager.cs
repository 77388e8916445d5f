/*
 * Collects gameplay, purchase, ad, social and server events and forwards them to Amplitude,
 * Crashlytics, Unity Analytics and the injected attribution and Facebook managers. Each public On…
 * or SendEvent call first writes the event to the recorder of the destination event being visited,
 * if any. It then merges the caller's data with a snapshot of the current player and location
 * state and logs the result to Amplitude. Nothing reaches Amplitude until OnGameStarted has run on
 * a non-jailbroken device and set IsInited. Construct must inject the managers before any handler
 * runs, because most methods dereference them without checks. A rolling 24-hour log of ad views
 * and ad no-fills is kept in PlayerPrefs as JSON arrays of timestamps.
 */
using Fabric.Crashlytics;
using MelleVel.Boulder.Popups;
using MelleVel.Boulder.Setting;
using MelleVel.Boulder.State;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.Friends;
using MelleVel.Http;
using MelleVel.IAP;
using MelleVel.Localization;
using MelleVel.Monetization;
using MelleVel.Persisting.Base;
using MelleVel.Persisting.DestinationEventRecorder;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Scenes.Prestige;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Zenject;

namespace MelleVel.Persisting
{
    public class AnalyticsManager : BasePersistingSubManager
    {
        #region Properties
        /// <summary>
        /// Becomes true only in OnGameStarted, after consent is applied and Amplitude is
        /// initialised. SendEvent, SavePlayerID, SavePlayerFacebook and the purchase coroutine
        /// check it, so events sent before start, or on a jailbroken device, go only to the event
        /// recorder.
        /// </summary>
        protected bool IsInited = false;
        /// <summary>
        /// Holds the first non-empty player ID pushed to Amplitude and Crashlytics. Once it is set,
        /// SavePlayerID returns at once, so identity is pushed a single time per instance.
        /// </summary>
        protected string savedPlayerID = null;
        protected PlayerStateManager PlayerStateManager = null;
        protected AttributionManager AttributionManager = null;
        protected AdsManager AdsManager = null;
        protected FacebookManager FacebookManager = null;
        protected GameTime.TimeManager TimeManager = null;
        protected GameSettingsManager GameSettingsManager = null;
        protected LocalizationManager LocalizationManager = null;
        protected Location.LocationManager LocationManager = null;
        protected IAPManager IAPManager = null;
        /// <summary>
        /// Backing cache for DeviceID, shared by every instance because it is static.
        /// </summary>
        protected static string mDeviceID { get; set; }
        public static string DeviceID
        {
            get
            {
                // Asks the plugin again whenever the cache is null or empty, so a device that has
                // not yet returned an ID is queried again on the next read.
                if (string.IsNullOrEmpty(mDeviceID))
                {
                    mDeviceID = AdvertisingIdPlugin.GetIDFA();
                }
                // Turns null into an empty string, so callers never get null. An empty value still
                // triggers a new plugin query on the next read.
                if (mDeviceID == null)
                {
                    mDeviceID = string.Empty;
                }
                return mDeviceID;
            }
        }
        private static string mDeviceName = null;
        public static string DeviceName
        {
            get
            {
                // Prefers the user-facing device name and falls back to the model string when that
                // is empty. If both are empty, the lookup runs again on every read.
                if (string.IsNullOrEmpty(mDeviceName))
                {
                    var DeviceName = SystemInfo.deviceName;
                    if (string.IsNullOrEmpty(DeviceName))
                    {
                        DeviceName = SystemInfo.deviceModel;
                    }
                    mDeviceName = DeviceName;
                }
                return mDeviceName;
            }
        }
        public static AnalyticsManager Instance { get; protected set; }
        #endregion Properties

        void Awake()
        {
            // Each Awake overwrites the static Instance, so the most recently woken component is
            // the one other code reaches.
            Instance = this;
        }
        #region API
        public override int EventExecutionOrder { get { return 10; } }

        /// <summary>
        /// Consent flags are applied through RefreshConsent before Amplitude.init, so the opt-out
        /// state is already set when the SDK starts. On a jailbroken device none of this runs and
        /// IsInited stays false for the whole session.
        /// </summary>
        public override void OnGameStarted()
        {
            if (!PlayerStateManager.IsJailBroken())
            {
                Amplitude.Instance.logging = false;
                Amplitude.Instance.trackSessionEvents(true);
                RefreshConsent();
                Amplitude.Instance.init("YOUR_AMPLITUDE_API_KEY");
                IsInited = true;
            }
        }
        /// <summary>
        /// The recorder always gets the caller's raw Data, even before initialisation. Amplitude
        /// gets the state snapshot plus the caller's keys, each prefixed with an underscore by
        /// Merge. For example, a "Price" entry is logged as "_Price" next to snapshot keys such as
        /// "Level".
        /// </summary>
        public void SendEvent(string EventName, Dictionary<string, object> Data)
        {
            SendEventToRecorder(EventName, Data);
            if (IsInited)
            {
                // Tried on every event until a player ID is available, so identity attaches lazily
                // to the first event sent after the player ID is known.
                SavePlayerID();
                var BaseData = CompileCurrentState();
                var Parameters = Merge(BaseData, Data);
                Amplitude.Instance.logEvent(EventName, Parameters);
            }
        }
        /// <summary>
        /// Same path as the overload above, but the Amplitude payload is only the state snapshot.
        /// That snapshot is null while the player state is not loaded.
        /// </summary>
        public void SendEvent(string EventName)
        {
            SendEventToRecorder(EventName);
            if (IsInited)
            {
                SavePlayerID();
                var BaseData = CompileCurrentState();
                Amplitude.Instance.logEvent(EventName, BaseData);
            }
        }
        /// <summary>
        /// Sends an event that has no effect on gameplay.
        /// </summary>
        public void SendDebugEvent(string EventName, string EventValue)
        {
            // Debug events go only to the active event recorder and are never sent to Amplitude.
            SendDebugEventToRecorder(EventName, EventValue);
        }
        /// <summary>
        /// Sends an event that has no effect on gameplay.
        /// </summary>
        public void SendDebugEvent(string EventName)
        {
            SendDebugEventToRecorder(EventName);
        }

        /// <summary>
        /// Pushes the player ID to Amplitude and Crashlytics, plus the advertising ID when DeviceID
        /// is non-empty, then stores it and sends the language properties. If the ID is empty or
        /// the SDK is not initialised, nothing is stored and the next SendEvent tries again.
        /// </summary>
        protected void SavePlayerID()
        {
            if (!string.IsNullOrEmpty(savedPlayerID))
            {
                return;
            }
            string playerID = null;
            if (PlayerStateManager != null)
            {
                playerID = PlayerStateManager.GetPlayerID();
            }
            if (!string.IsNullOrEmpty(playerID) && IsInited)
            {
                Amplitude.Instance.setUserId(playerID);
                Crashlytics.SetUserIdentifier(playerID);
                Crashlytics.SetKeyValue("playerID", playerID);

                if (!string.IsNullOrEmpty(DeviceID))
                {
                    Amplitude.Instance.setUserProperty("IDFA", DeviceID);
                    Crashlytics.SetKeyValue("IDFA", DeviceID);
                }
                savedPlayerID = playerID;
                SavePlayerLanguage();
            }
        }
        /// <summary>
        /// Changes only the Amplitude user ID. Crashlytics keys and savedPlayerID keep the earlier
        /// identity, and IsInited is not checked.
        /// </summary>
        public void SwitchUser(string playerID)
        {
            Amplitude.Instance.setUserId(playerID);
        }
        /// <summary>
        /// The connection flag is written whether or not a profile is passed. The ID and name are
        /// written only for a non-null profile. Nothing is sent before initialisation.
        /// </summary>
        public void SavePlayerFacebook(Facebook.Elements.FacebookProfile Profile)
        {
            if (IsInited)
            {
                Amplitude.Instance.setUserProperty("facebookConnected", FacebookManager.IsConnected);
                Crashlytics.SetKeyValue("facebookConnected", FacebookManager.IsConnected.ToString());
                if (Profile != null)
                {
                    Amplitude.Instance.setUserProperty("facebookID", Profile.ID);
                    Amplitude.Instance.setUserProperty("name", Profile.Name);
                    Crashlytics.SetKeyValue("facebookID", Profile.ID);
                    Crashlytics.SetKeyValue("name", Profile.Name);
                }
            }
        }
        public void SavePlayerNickname()
        {
            // Skipped before initialisation or while the nickname is null or empty, so an empty
            // nickname never overwrites an earlier one.
            if (IsInited && !string.IsNullOrEmpty(PlayerStateManager.State.Nickname))
            {
                Amplitude.Instance.setUserProperty("nickname", PlayerStateManager.State.Nickname);
                Crashlytics.SetKeyValue("nickname", PlayerStateManager.State.Nickname);
            }
        }
        public void SavePlayerLanguage()
        {
            if (IsInited)
            {
                // The active language is the one the game displays. The system language is the
                // device setting. Both go to Amplitude user properties and to Crashlytics keys.
                var ActiveLanguageText = LocalizationManager.ActiveLanguage.ToString();
                var SystemLanguageText = LocalizationManager.SystemLanguage.ToString();
                Amplitude.Instance.setUserProperties(new Dictionary<string, object>()
            {
                {"Language",ActiveLanguageText },
                {"PhoneLanguage",SystemLanguageText },
            });
                Crashlytics.SetKeyValue("Language", ActiveLanguageText);
                Crashlytics.SetKeyValue("PhoneLanguage", SystemLanguageText);
            }
        }
        /// <summary>
        /// <![CDATA[
        /// https://help.amplitude.com/hc/en-us/articles/115001361248#logging_revenue_from_iaps_or_other_sources
        /// https://help.amplitude.com/hc/en-us/articles/204355279#logging-iap-transactions
        /// https://docs.unity3d.com/Manual/UnityAnalyticsRevenue.html
        /// ]]>
        /// </summary>
        public void CompletedPurchase(IReceiptValidationResponse PurchaseInfo)
        {
            // Dispatches on the runtime type to the store-specific overload. A response that is
            // neither type is ignored.
            if (PurchaseInfo is GoogleReceiptValidationResponse)
            {
                CompletedPurchase(PurchaseInfo as GoogleReceiptValidationResponse);
            }
            else if (PurchaseInfo is AppleReceiptValidationResponse)
            {
                CompletedPurchase(PurchaseInfo as AppleReceiptValidationResponse);
            }
        }
        public void CompletedPurchase(GoogleReceiptValidationResponse PurchaseInfo)
        {
            // Revenue is logged with quantity 1 and the USD default price. The order JSON and
            // signature are passed so both analytics services receive the store receipt. Logging
            // waits in a coroutine until initialisation.
            StartCoroutine(CompletedPurchaseAsync(delegate
            {
                Amplitude.Instance.logRevenue(PurchaseInfo.ProductID, 1, PurchaseInfo.DefaultPriceUSD, PurchaseInfo.OrderJSON, PurchaseInfo.Signature);
                UnityEngine.Analytics.Analytics.Transaction(PurchaseInfo.ProductID, (decimal)PurchaseInfo.DefaultPriceUSD, "USD", PurchaseInfo.OrderJSON, PurchaseInfo.Signature);
            }));
        }
        public void CompletedPurchase(AppleReceiptValidationResponse PurchaseInfo)
        {
            StartCoroutine(CompletedPurchaseAsync(delegate
            {
                // Apple responses carry only a base64 receipt, so the signature argument is null
                // for both the Amplitude and Unity revenue calls.
                Amplitude.Instance.logRevenue(PurchaseInfo.ProductID, 1, PurchaseInfo.DefaultPriceUSD, PurchaseInfo.ReceiptBase64, null);
                UnityEngine.Analytics.Analytics.Transaction(PurchaseInfo.ProductID, (decimal)PurchaseInfo.DefaultPriceUSD, "USD", PurchaseInfo.ReceiptBase64, null);
            }));
        }
        private System.Collections.IEnumerator CompletedPurchaseAsync(Action CallBack)
        {
            // Each yield of a non-instruction value makes Unity resume the coroutine one frame
            // later. The loop polls IsInited once per frame, and the callback never runs while
            // IsInited stays false.
            while (!IsInited)
            {
                yield return true;
            }
            // Waits one extra frame after initialisation before the callback logs revenue.
            yield return true;
            CallBack.Trigger();
        }
        public void OnCollectDestinationEvent(DestinationEventSetting EventSetting, DestinationEventState EventState)
        {
            // With a null EventSetting the payload stays empty but is still recorded and sent.
            // Currency values are expanded by AddCurrencyField into four keys each.
            var Data = new Dictionary<string, object>();
            if (EventSetting != null)
            {
                Data.Add("EventID", EventSetting.EventID);
                if (EventSetting.EventState != null)
                {
                    Data.Add("GemCashEarnedMultiplier", EventSetting.EventState.GemCashEarnedMultiplier);
                    Data.Add("GemProfitMultiplier", EventSetting.EventState.GemProfitMultiplier);
                    Data.Add("HasBoughtExtraTime", EventSetting.EventState.HasBoughtExtraTime);
                    Data.Add("HasSeenBuyExtraTime", EventSetting.EventState.HasSeenBuyExtraTime);
                    Data.Add("Season", EventSetting.EventState.Season);
                    AddCurrencyField(Data, "GemsSpentSinceJoining", EventSetting.EventState.GemsSpentSinceJoining);
                    AddCurrencyField(Data, "JoinedGemsSpent", EventSetting.EventState.JoinedGemsSpent);
                    AddCurrencyField(Data, "LifeTimeCashEarning", EventSetting.EventState.LifeTimeCashEarning);
                    AddCurrencyField(Data, "TotalCashBonus", EventSetting.EventState.TotalCashBonus);
                    AddCurrencyField(Data, "TotalCashBonusActual", EventSetting.EventState.TotalCashBonusActual);
                    if (EventSetting.EventState.DailyRewardState != null && EventSetting.EventState.DailyRewardState.ClaimableRewardIndex.HasValue)
                    {
                        Data.Add("ClaimableRewardIndex", EventSetting.EventState.DailyRewardState.ClaimableRewardIndex);
                    }
                    if (EventSetting.EventState.UnearnedRewards != null)
                    {
                        Data.Add("UnearnedRewards", EventSetting.EventState.UnearnedRewards.Count);
                    }
                    if (EventSetting.EventState.EarnedRewards != null)
                    {
                        Data.Add("Num Rewards", EventSetting.EventState.EarnedRewards.Count);
                        // Each earned reward adds keys named after its position. For example, the
                        // reward at index 0 adds a "0_Reward_" key ending in its type, with its
                        // quantity as the value, plus "0_Reward_CashRequirement" and that field's
                        // three suffixed variants.
                        foreach (var Index in Enumerable.Range(0, EventSetting.EventState.EarnedRewards.Count))
                        {
                            var Reward = EventSetting.EventState.EarnedRewards[Index];
                            Data.Add(Index + "_Reward_" + Reward.RewardType, Reward.RewardQuantity);
                            AddCurrencyField(Data, Index + "_Reward_CashRequirement", Reward.CashRequirement);
                        }
                    }
                }
            }
            // Recorded into the collected event's own recorder here, separately from SendEvent,
            // which writes to the recorder of the event currently being visited.
            if (EventState != null && EventState.EventRecorder != null)
            {
                EventState.EventRecorder.AddEvent(new EventRecord(EventRecord.EventTypes.Amplitude, "Destination Event Collect", Data));
            }
            SendEvent("Destination Event Collect", Data);
        }
        public void GiftAccepted(InboxGift inboxGift)
        {
            SendEvent("GiftAccepted", new Dictionary<string, object>()
            {
                {"From", inboxGift.PlayerID },
            });
            // Facebook gets a receive count of 1 per accepted gift, independent of the Amplitude
            // payload.
            FacebookManager.SendEvent("GiftReceived", 1);
        }
        public void GiftSent(List<string> recepients)
        {
            SendEvent("GiftSend", new Dictionary<string, object>()
            {
                {"To",string.Join(", ",recepients.ToArray()) },
            });
            AttributionManager.SendEvent("GiftSent");
            FacebookManager.SendEvent("GiftSent", 1);
        }
        public void OnPurchaseInitiated(string productId)
        {
            SendEvent("PurchaseInitiated", new Dictionary<string, object>()
            {
                {"productID",productId },
            });
            AttributionManager.SendEvent("PurchaseInitiated");
        }
        public void OnTutorialStarted()
        {
            SendEvent("TutorialStarted");
            AttributionManager.SendEvent("TutorialStarted");
        }
        public void OnTutorialStep(TutorialSteps Step, string Message)
        {
            SendEvent("TutorialStep", new Dictionary<string, object>()
            {
                { "Step",(int)Step },
                { "StepS",Step.ToString() },
                { "Message",Message },
            });
            // The attribution service receives the "TutorialStarted" name for every step as well.
            AttributionManager.SendEvent("TutorialStarted");
        }
        public void OnAdminGiftRecieved()
        {
            SendEvent("AdminGiftRecieved");
        }
        public void OnTutorialFinished()
        {
            SendEvent("TutorialComplete");
            AttributionManager.SendEvent("TutorialComplete");
        }
        public void OnFacebookConnected(string facebookID)
        {
            SendEvent("FacebookConnect", new Dictionary<string, object>()
            {
                {"id",facebookID },
            });
            AttributionManager.SendEvent("FacebookConnect");
        }
        public void OnPlayerLevelUp(int level)
        {
            // Attribution milestones fire only at levels 10, 20 and 30, named "Level10" and so on.
            // Facebook milestones fire only at 5, 50 and 100. The generic Facebook "LevelUp" is
            // sent for every level. No Amplitude event is sent here.
            if (level == 10 || level == 20 || level == 30)
            {
                AttributionManager.SendEvent("Level" + level, level);
            }
            if (level == 5 || level == 50 || level == 100)
            {
                FacebookManager.SendEvent("LevelUpX" + level, null, null);
            }
            FacebookManager.SendEvent("LevelUp", 1);
        }
        public void OnJoinedDestinationEvent(DestinationEventSetting EventSetting, DestinationEventState EventState)
        {
            // Both arguments are dereferenced without null checks, so callers must pass a non-null
            // setting and state.
            var Data = new Dictionary<string, object>()
            {
                { "Location",EventSetting.LocationID },
                { "EventId",EventSetting.EventID },
            };
            if (EventState.EventRecorder != null)
            {
                EventState.EventRecorder.AddEvent(new EventRecord(EventRecord.EventTypes.Amplitude, "OnJoinedDestinationEvent", Data));
            }
            SendEvent("Joined Destination Event", Data);
        }
        public void OnJoinedBoulder(BoulderSetting BoulderSetting, BoulderPurchaseMethod PurchaseMethod)
        {
            // The price and the active product ID come from IAPManager for this boulder. Cash, gem
            // and coin costs are taken from the setting as they are.
            SendEvent("Boulder Unlocked", new Dictionary<string, object>()
            {
                { "PurchaseVia",PurchaseMethod.ToString() },
                { "Price",IAPManager.GetPrice(BoulderSetting) },
                { "Cash",BoulderSetting.Cash },
                { "Gems",BoulderSetting.Gems },
                { "Coins",BoulderSetting.Coins },
                { "ProductID",IAPManager.GetActiveID(BoulderSetting) },
                { "BoulderID",BoulderSetting.BoulderID },
                { "Location",BoulderSetting.LocationID },
            });
        }
        public void OnHarvestComplete(HarvestInformation harvest)
        {
            // The reported season is one less than the harvest's Season field. For example, Season
            // 2 is reported as "1" and triggers the attribution branch below.
            var seasonNumber = harvest.Season - 1;
            var HarvestData = new Dictionary<string, object>()
            {
                { "HarvestSeason",seasonNumber.ToString() },
            };
            AddCurrencyField(HarvestData, "CashFromMarket", harvest.Cash);
            if (harvest.DebugInfo != null)
            {
                foreach (var Pair in harvest.DebugInfo)
                {
                    if (!string.IsNullOrEmpty(Pair.Key) && Pair.Value != null)
                    {
                        // Only values whose exact runtime type is Currency get the four-key
                        // expansion. Any other type, subclasses included, is added as it is. Empty
                        // keys and null values are skipped.
                        if (Pair.Value.GetType() == typeof(Currency))
                        {
                            AddCurrencyField(HarvestData, Pair.Key, (Currency)Pair.Value);
                        }
                        else
                        {
                            HarvestData.Add(Pair.Key, Pair.Value);
                        }
                    }
                }
            }
            SendEvent("HarvestComplete", HarvestData);
            // Attribution gets a single harvest milestone, when the reported season is 1. The name
            // depends on where the player is, giving "harvest1", "eventHarvest1" or
            // "boulderHarvest1". An event visit is checked before a boulder visit.
            if (seasonNumber == 1)
            {
                var harvestType = "harvest";
                if (LocationManager.IsVisitingEvent)
                {
                    harvestType = "eventHarvest";
                }
                else if (LocationManager.IsVisitingBoulder)
                {
                    harvestType = "boulderHarvest";
                }
                var name = harvestType + seasonNumber;
                AttributionManager.SendEvent(name);
            }
            FacebookManager.SendEvent("Harvest", 1);
        }
        public void OnAdview(string EventName, AdPlacement For, string ProviderName)
        {
            SendEvent("Adview", new Dictionary<string, object>()
            {
                { "Provider",ProviderName },
                { "Placement",For.ToString() },
            });
            // Stores this view's timestamp in the rolling 24-hour log before the milestone check.
            // The lifetime total itself is read from player state.
            AddAdviewStat();
            var Total = PlayerStateManager.State.AdsViewed;
            // At 10, 50 and 100 lifetime views, attribution receives "AdViewed10x" (and so on) and
            // Facebook receives "AdViewX10" (and so on). The plain "AdView" Facebook event follows
            // for every view.
            if (Total == 10 || Total == 50 || Total == 100)
            {
                var NameEvent = "AdViewed" + Total + "x";
                AttributionManager.SendEvent(NameEvent, 1);
                FacebookManager.SendEvent("AdViewX" + Total);
            }
            FacebookManager.SendEvent("AdView", 1);
        }
        public void OnAdNotAvailable(AdPlacement For, string ProviderName)
        {
            // NoFill_Last24H counts earlier no-fills in the window and leaves out this one,
            // because the helper counts before appending. Adviews_Last24H also prunes the stored
            // view log as a side effect.
            var LastCount = AdNotFill_Get24HourCount_AddOne();
            var Count1 = AdView_Get24HourCount();
            var TotalViewed = PlayerStateManager.State.AdsViewed;
            SendEvent("AdNotAvailable", new Dictionary<string, object>()
            {
                { "Provider",ProviderName },
                { "Placement",For.ToString() },
                { "Reason","NoFill" },
                { "IDFA",DeviceID },
                { "NoFill_Last24H",LastCount },
                { "Adviews_Last24H",Count1 },
                { "Adviews_LifeTime",TotalViewed },
            });
        }
        public void OnCropLevelUp(BusinessSetting businessSetting, BusinessState businessState)
        {
            SendEvent("CropLevelUp", new Dictionary<string, object>()
            {
                { "Product",LocalizationManager.Resolve(businessSetting.Name) },
            });
        }
        public void OnPieceFound(BusinessSetting businessSetting, BusinessState businessState, BusinessGachaPiece pieceFound)
        {
            var Name = "PieceFound";
            // A piece the player already holds is reported under a separate event name, so
            // duplicates and first finds are counted apart.
            if (pieceFound.Have)
            {
                Name = "PieceDuplicate";
            }
            SendEvent(Name, new Dictionary<string, object>()
            {
                { "Product",LocalizationManager.Resolve(businessSetting.Name) },
            });
        }
        public void OnGemCardPurchased(Dictionary<string, object> Data)
        {
            SendEvent("GemCardPurchased", Data);
        }
        public void OnBoulderUnlockTimeSkip(BoulderCoolDownState state)
        {
            var Data = new Dictionary<string, object>();
            AddCurrencyField(Data, "Price", state.SkipGemPrice);
            // Both price and skipped time expand into several keys. The time becomes a seconds key
            // and an "_Hr" key.
            AddSecondsField(Data, "TimeSkiped", state.TimeSkippable);
            SendEvent("Boulder Unlock TimeSkip", Data);
        }
        public void OnJarCardPurchased(Dictionary<string, object> Data)
        {
            SendEvent("JarCardPurchased", Data);
        }
        public void OnDailyRewardClaimed()
        {
            FacebookManager.SendEvent("CompleteDailyReward", 1);
            // Facebook milestones fire only when the running total equals exactly 5, 30 or 60, so
            // they depend on this being called once per claim after the total has been
            // incremented.
            if (PlayerStateManager.State.TotalDailyRewardsClaimed == 5 ||
                PlayerStateManager.State.TotalDailyRewardsClaimed == 30 ||
                PlayerStateManager.State.TotalDailyRewardsClaimed == 60)
            {
                FacebookManager.SendEvent("CompleteDailyRewardX" + PlayerStateManager.State.TotalDailyRewardsClaimed);
            }
        }
        public void OnGoalComplete()
        {
            FacebookManager.SendEvent("CompletedGoal", 1);

            // Same exact-match milestone pattern as the daily reward: 5, 50 or 100 cleared goals
            // send "CompletedGoalX" followed by the count.
            if (PlayerStateManager.State.TotalGrowGoalsCleared == 5 ||
                PlayerStateManager.State.TotalGrowGoalsCleared == 50 ||
                PlayerStateManager.State.TotalGrowGoalsCleared == 100)
            {
                FacebookManager.SendEvent("CompletedGoalX" + PlayerStateManager.State.TotalGrowGoalsCleared);
            }
        }
        public void OnServerRequestTimedOut<TRequest, TResponse>(TRequest request, HttpClient client)
            where TRequest : BaseClientEndpointRequest<TRequest, TResponse>
            where TResponse : BaseClientEndpointResponse<TRequest, TResponse>
        {
            // Timeouts are reported only while the device reports an internet connection, so
            // offline timeouts are not logged.
            if (PlayerStateManager.IsConnectedToInternet)
            {
                SendEvent("ServerRequestTimeOut", new Dictionary<string, object>()
                {
                    { "Url",request.Url },
                    { "Timeout",client.timeout },
                    { "Log",request.CustomLog },
                });
            }
        }
        public void OnServerRequestFailed<TRequest, TResponse>(TRequest request, HttpClient client)
            where TRequest : BaseClientEndpointRequest<TRequest, TResponse>
            where TResponse : BaseClientEndpointResponse<TRequest, TResponse>
        {
            // Failures are reported only when online. The raw response content and status code are
            // included.
            if (PlayerStateManager.IsConnectedToInternet)
            {
                SendEvent("ServerRequestFailed", new Dictionary<string, object>()
                {
                    { "Url",request.Url },
                    { "Response",client.Content },
                    { "StatusCode",client.StatusCode },
                });
            }
        }
        public void OnScreenShared()
        {
            SendEvent("ScreenShared");
        }
        public void OnRedeemCode(Dictionary<string, object> Parameters)
        {
            SendEvent("RedeemCode", Parameters);
        }
        public void OnSpecialOfferPurchased(Dictionary<string, object> Parameters)
        {
            SendEvent("SpecialOfferPurchased", Parameters);
        }
        #endregion API

        #region Custom Data

        /// <summary>
        /// Returns null while player state is not loaded. Otherwise it returns a fresh dictionary
        /// of session, economy, boost, drone and time fields for the current location, which
        /// SendEvent merges with the caller's data.
        /// </summary>
        private Dictionary<string, object> CompileCurrentState()
        {
            Dictionary<string, object> Parameters = null;
            if (PlayerStateManager.IsStateLoaded)
            {
                var LocationState = PlayerStateManager.CurrentLocationState;
                var ActiveSettings = GameSettingsManager.CurrentLocationSettings;
                var State = PlayerStateManager.State;
                Parameters = new Dictionary<string, object>()
                {
                    { "SessionID",State.SessionID },
                    { "Language",LocalizationManager.ActiveLanguage.ToString()},
                    { "PhoneLanguage",LocalizationManager.SystemLanguage.ToString()},

                    { "UserGroup",State.UserGroup },

                    // Basic Strains
                    {"StrainsStatus",LocationState.GetStrainStatus(BusinessTreeTypes.Common) },
                    {"Strain Regular",LocationState.GetStrainStatus(BusinessTreeTypes.Uncommon) },
                    {"Strain Mids",LocationState.GetStrainStatus(BusinessTreeTypes.Rare) },
                    {"Strain Dank",LocationState.GetStrainStatus(BusinessTreeTypes.Elite) },
                    {"Strain Fire",LocationState.GetStrainStatus(BusinessTreeTypes.Legendary) },

                    { "Season",(LocationState.Season + 1).ToString()},
                    { "GemProfitMultiplier",LocationState.GemProfitMultiplierText},
                    { "AdsViewed",State.AdsViewed},
                    { "Level",State.PlayerLevel},
                    { "FBConnected",FacebookManager.IsConnected},
                    { "GoalsCleared",State.TotalGrowGoalsCleared},
                    { "HighestProfitPerSec",LocationState.HighestProfitPerSecond},
                    { "LocationId",PlayerStateManager.CurrentLocationID},
                    { "SaveServerTime",State.SavedServerTime.HasValue?State.SavedServerTime.ToString():string.Empty},
                    { "MarketAvailable",State.MarketAvailable},
                    { "MarketOpenIn",State.MarketOpenIn.Value},
                    { "PerSeedBonus",State.PerSeedBonus},
                    { "PlotsInUseCount",State.PlotsInUseCount},
                    { "PlotsAutomated",State.PlotsAutomated},
                    { "UnlockedBusinesses",State.UnlockedBusinesses.Count},
                    { "GemCashEarnedMultiplier",LocationState.GemCashEarnedMultiplier},
                    { "DurationMultiplier",LocationState.DurationMultiplier},
                    { "DurationMultiplier_GB",LocationState.PermanentDurationMultiplier},
                    { "ProfitMultiplier",LocationState.ProfitMultiplier},
                    { "ProfitMultiplier_GB",LocationState.PermanentProfitMultiplier},
                    { "PreviousTotalDroneTaps",LocationState.PreviousTotalDroneTaps},
                    { "TotalDroneTaps",LocationState.TotalDroneTaps},
                    { "PreviousGiftSent",State.PreviousTotalGiftsSent},
                    { "GiftSent",State.TotalGiftsSent},
                    { "PreviousGiftReceived",State.PreviousTotalGiftsReceived},
                    { "GiftReceived",State.TotalGiftsReceived},

                };
                // Adds three keys per drone entry, suffixed with the dictionary key, for example
                // "Drone_Taps_" followed by the key.
                foreach (var Info in LocationState.DroneStates)
                {
                    Parameters.Add("Drone_Taps_" + Info.Key, Info.Value.TapCount);
                    Parameters.Add("Drone_Views_" + Info.Key, Info.Value.Views);
                    Parameters.Add("Drone_UniqueTaps_" + Info.Key, Info.Value.UniqueTaps);
                }

                AddCurrencyField(Parameters, "Coins", LocationState.Money.Value);
                AddCurrencyField(Parameters, "Cash", LocationState.Cash.Value);
                AddCurrencyField(Parameters, "FreeGems", State.FreeGems);
                AddCurrencyField(Parameters, "PaidGems", State.PaidGems);
                AddCurrencyField(Parameters, "GemsBalance", State.Gems.Value);
                AddCurrencyField(Parameters, "TotalGemsSpent", State.TotalGemsSpent);
                AddCurrencyField(Parameters, "GoldBarBalance", State.Metacurrency.Value);
                AddCurrencyField(Parameters, "TotalGoldBarsSpent", State.TotalGoldBarsSpent);
                AddCurrencyField(Parameters, "ActiveSeasonEarning", LocationState.SeasonEarning);
                AddCurrencyField(Parameters, "LifetimeCashEarning", LocationState.LifeTimeCashEarning);
                AddSecondsField(Parameters, "LightsBoost", LocationState.GetBoost(BoostTypes.Lights).TimeLeft());
                AddSecondsField(Parameters, "MusicBoost", LocationState.GetBoost(BoostTypes.Music).TimeLeft());
                AddSecondsField(Parameters, "TurntableBoost", LocationState.GetBoost(BoostTypes.Turntable).TimeLeft());
                AddSecondsField(Parameters, "FriendsBoost", LocationState.GetBoost(BoostTypes.Friends).TimeLeft());
                AddSecondsField(Parameters, "RealTimeSinceStartup", Time.realtimeSinceStartup);
                AddSecondsField(Parameters, "TimeSpendRealLifeMainFarm", PlayerStateManager.State.TimeSpend);
                AddSecondsField(Parameters, "TimeSpendInGameMainFarm", PlayerStateManager.State.TimeSpendInGame);
                AddSecondsField(Parameters, "TimeSpendRealLife", LocationState.TimeSpend);
                AddSecondsField(Parameters, "TimeSpendInGame", LocationState.TimeSpendInGame);
                AddCurrencyField(Parameters, "TotalCashBonus", LocationState.TotalCashBonus);
                AddCurrencyField(Parameters, "TotalCashBonusActual", LocationState.TotalCashBonusActual);
                AddCurrencyField(Parameters, "Jars", (long)LocationState.Jars.Value);
                AddCurrencyField(Parameters, "GoldJars", (long)LocationState.GoldJars.Value);
                // Event or boulder fields are added only for the location being visited, and an
                // event visit takes priority. These use the indexer, so they would overwrite an
                // earlier key of the same name rather than throw as Add does.
                if (LocationManager.IsVisitingEvent)
                {
                    var EventState = LocationManager.VisitingEventSetting.EventState;
                    AddSecondsField(Parameters, "TimeSinceJoinedEvent", GameTime.TimeManager.TimeSince(EventState.JoinedTime));
                    Parameters["GemsSpentSinceJoinedEvent"] = EventState.GemsSpentSinceJoining;
                    Parameters["EventId"] = EventState.JoinedEventId;
                    Parameters["HasBoughtExtraTime"] = EventState.HasBoughtExtraTime;
                    Parameters["HasJoinedEventTournament"] = EventState.HasJoinedEventTournament;
                    Parameters["HasSeenHarvestPopup"] = EventState.HasSeenHarvestPopup;
                    Parameters["RewardsCount"] = EventState.EventSetting.Rewards.Count;
                    Parameters["EarnedRewardsCount"] = EventState.EarnedRewards.Count;
                    Parameters["UnearnedRewardsCount"] = EventState.UnearnedRewards.Count;
                    AddSecondsField(Parameters, "TimeLeft", EventState.EventSetting.TimeRemaining);
                }
                else if (LocationManager.IsVisitingBoulder)
                {
                    var State1 = LocationManager.VisitingBoulderSetting.BoulderState;
                    Parameters["BoulderId"] = State1.BoulderID;
                }

            }
            return Parameters;
        }
        /// <summary>
        /// Adds the raw value and an hours copy. For example, 5400 seconds gives Key = 5400 and
        /// Key_Hr = 1.5. Add throws if either key already exists.
        /// </summary>
        protected void AddSecondsField(Dictionary<string, object> Data, string Key, double Value)
        {
            Data.Add(Key, Value);
            Data.Add(Key + "_Hr", TimeSpan.FromSeconds(Value).TotalHours);
        }
        public void AddCurrencyField(Dictionary<string, object> Data, string Key, Currency Value)
        {
            // A null value is replaced by a zero Currency, so the four keys are always present.
            if (Value == null)
            {
                Value = 0;
            }
            // Writes four keys: the plain key from ToString(true), "_Sci" from ToString(), and the
            // numerator and exponent parts. For example, Key "Cash" yields Cash, Cash_Sci,
            // Cash_Num and Cash_Exp.
            Data.Add(Key, Value.ToString(true));
            Data.Add(Key + "_Sci", Value.ToString());
            Data.Add(Key + "_Num", Value.Numerator);
            Data.Add(Key + "_Exp", Value.Exponent);
        }
        /// <summary>
        /// Copies the caller's entries into the snapshot dictionary under keys prefixed with "_",
        /// so they stay apart from snapshot keys of the same name. Empty keys and null values are
        /// dropped. A null snapshot becomes an empty dictionary.
        /// </summary>
        private Dictionary<string, object> Merge(Dictionary<string, object> main, Dictionary<string, object> data)
        {
            if (main == null)
            {
                main = new Dictionary<string, object>();
            }
            if (data != null)
            {
                foreach (var Attr in data)
                {
                    if (!string.IsNullOrEmpty(Attr.Key) && Attr.Value != null)
                    {
                        main.Add("_" + Attr.Key, Attr.Value);
                    }
                }
            }
            return main;
        }

        /// <summary>
        /// Loads the stored no-fill timestamps, keeps those later than now minus 86400, counts
        /// them, then appends now and saves. For example, with now = 100000 an entry at 13600 is
        /// dropped and one at 13601 is kept. Any parse or storage error returns 0 without saving.
        /// </summary>
        protected int AdNotFill_Get24HourCount_AddOne()
        {
            try
            {
                var CurrentTimestamp = GetCurrentTimestamp();
                var CappedTime = CurrentTimestamp - 86400;
                var Saved = PlayerPrefs.GetString("AdsNoFillLast24Hour", "[]");
                var List = JsonConvert.DeserializeObject<List<long>>(Saved);
                List = List.Where(x => x > CappedTime).ToList();
                var Count = List.Count;
                List.Add(CurrentTimestamp);
                PlayerPrefs.SetString("AdsNoFillLast24Hour", JsonConvert.SerializeObject(List));
                return Count;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Only appends. Pruning of this list happens in AdView_Get24HourCount. If reading or
        /// saving fails, the key is deleted so the next read starts again from an empty array.
        /// </summary>
        protected void AddAdviewStat()
        {
            try
            {
                var CurrentTimestamp = GetCurrentTimestamp();
                var Saved = PlayerPrefs.GetString("AdsViewsLast24Hour", "[]");
                var List = JsonConvert.DeserializeObject<List<long>>(Saved);
                List.Add(CurrentTimestamp);
                PlayerPrefs.SetString("AdsViewsLast24Hour", JsonConvert.SerializeObject(List));
            }
            catch
            {
                try
                {
                    PlayerPrefs.DeleteKey("AdsViewsLast24Hour");
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Prunes the stored view log to the same 24-hour window, saves the pruned list back and
        /// returns how many remain. Errors return 0.
        /// </summary>
        protected int AdView_Get24HourCount()
        {
            try
            {
                var CurrentTimestamp = GetCurrentTimestamp();
                var CappedTime = CurrentTimestamp - 86400;
                var Saved = PlayerPrefs.GetString("AdsViewsLast24Hour", "[]");
                var List = JsonConvert.DeserializeObject<List<long>>(Saved);
                List = List.Where(x => x > CappedTime).ToList();
                PlayerPrefs.SetString("AdsViewsLast24Hour", JsonConvert.SerializeObject(List));
                return List.Count;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// All rolling-window timestamps come from the game clock, so they are compared in its
        /// units rather than device time.
        /// </summary>
        protected long GetCurrentTimestamp()
        {
            return GameTime.TimeManager.Time;
        }
        public override void OnGameStateLoaded()
        {
            // Runs once state is loaded, since the terms data lives in player state.
            SendGDPRProperties();
        }
        public void SendGDPRProperties()
        {
            // Sent only when state is loaded and terms are accepted. It does not check IsInited.
            if (PlayerStateManager.IsStateLoaded && PlayerStateManager.TermsAccepted)
            {
                Amplitude.Instance.setUserProperty("termsVersionDate", PlayerStateManager.State.TermsAcceptedVersion.ToString());
                Amplitude.Instance.setUserProperty("termsAcceptanceDate", PlayerStateManager.State.TermsAcceptanceDate.ToString());
            }
        }
        public void OnPlotUnlocked(PlotSetting plotSetting, PlotState plotState, BusinessSetting businessSetting, BusinessState businessState)
        {
            SendEvent("PlotUnlocked", new Dictionary<string, object>()
            {
                { "PlotIndex",plotSetting.Index },
                { "UnlockPrice",plotSetting.UnlockPrice },

                { "Business",businessSetting.Key },
                { "Business_Name",LocalizationManager.Resolve(businessSetting.Name) },
                { "Business_Rarity",businessState.BusinessTreeState.CurrentRarity.ToString() },
                { "Business_Pieces_Required",businessState.TotalPiecesCount() },
                { "Business_Pieces_Have",businessState.UnlockedPiecesCount() },

                { "Plot_Profit", plotState.ProfitMultiplier},
                { "Plot_Duration", plotState.DurationMultiplier},

                { "Plot_Permanent_Profit",plotState.PermanentProfitMultiplier},
                { "Plot_Permanent_Duration",plotState.PermanentDurationMultiplier},

                { "Business_Profit",businessState.ProfitMultiplier},
                { "Business_Duration",businessState.DurationMultiplier},

                { "Business_Rarity_Profit",businessState.RarityProfitMultiplier},
                { "Business_Rarity_Duration",businessState.RarityDurationMultiplier},

                { "Business_Permanent_Profit",businessState.PermanentProfitMultiplier},
                { "Business_Permanent_Duration",businessState.PermanentDurationMultiplier},
            });
        }
        public void FriendsSyncEvent()
        {
            var Now = GameTime.TimeManager.DeviceTime;
            // Throttles the event: it is sent only when more seconds than the configured sync
            // duration have passed since the last recorded sync. The timestamp is updated before
            // sending, so a failure while building the payload still counts as a sync.
            if ((Now - PlayerStateManager.StateMeta.LastFriendsSyncAt).TotalSeconds > GameSettingsManager.Setting.Defaults.FriendsSyncTimerDuration)
            {
                PlayerStateManager.StateMeta.LastFriendsSyncAt = Now;
                Dictionary<string, object> Data = new Dictionary<string, object>()
            {
                { "InvitedWithFacebook",PlayerStateManager.FriendsState.FacebookFriendsNonPlayer.Count },
                { "Connected",PlayerStateManager.FriendsState.BonusFriendsCount },
                { "GiftsCount",PlayerStateManager.FriendsState.GiftCount.Value },
                { "CurrentBonus",PlayerStateManager.State.FriendsBonus },
                { "MaxBonus",PlayerStateManager.State.CurrentXPLevel.MaxFriendsBonus },
            };
                SendEvent("FriendsSync2", Data);
            }
        }
        public void RefreshConsent()
        {
            try
            {
                // Each consent setting has its own try block, so an exception from one SDK
                // property does not stop the rest from being applied.
                UnityEngine.Analytics.Analytics.enabled = PlayerStateManager.TermsAccepted;
            }
            catch
            {
            }
            try
            {
                PerformanceReporting.enabled = PlayerStateManager.TermsAccepted;
            }
            catch
            {
            }
            try
            {
                UnityEngine.Analytics.Analytics.deviceStatsEnabled = PlayerStateManager.TermsAccepted;
            }
            catch
            {
            }
            try
            {
                UnityEngine.Analytics.Analytics.limitUserTracking = !PlayerStateManager.TermsAccepted;
            }
            catch
            {
            }
            try
            {
                // The Amplitude opt-out is the inverse of terms acceptance.
                Amplitude.Instance.setOptOut(!PlayerStateManager.TermsAccepted);
            }
            catch
            {
            }
            // Fabric is initialised only after terms are accepted. Nothing here reverses it if
            // consent is later withdrawn.
            if (PlayerStateManager.TermsAccepted)
            {
                Fabric.Runtime.Fabric.Initialize();
            }
        }
        /// <summary>
        /// Writes the flag to Crashlytics as a string and to Amplitude as a bool. IsInited is not
        /// checked.
        /// </summary>
        public void SetUserProperty(string Key, bool Value)
        {
            Crashlytics.SetKeyValue(Key, Value.ToString());
            Amplitude.getInstance().setUserProperty(Key, Value);
        }

        /// <summary>
        /// Returns a recorder only while visiting a destination event whose setting, state and
        /// recorder are all non-null. Otherwise it returns null, and the recorder helpers do
        /// nothing.
        /// </summary>
        protected EventRecorder GetActiveEventRecorder()
        {
            if (LocationManager.IsVisitingEvent && LocationManager.VisitingEventSetting != null && LocationManager.VisitingEventSetting.EventState != null &&
                LocationManager.VisitingEventSetting.EventState.EventRecorder != null)
            {
                return LocationManager.VisitingEventSetting.EventState.EventRecorder;
            }
            return null;
        }
        protected void SendDebugEventToRecorder(string EventName, string EventValue = "")
        {
            var EventRecorder = GetActiveEventRecorder();
            if (EventRecorder == null)
            {
                return;
            }
            // Debug entries are stored with the Bong event type and a plain string value, unlike
            // Amplitude entries, which carry a dictionary.
            EventRecorder.AddEvent(new EventRecord(EventRecord.EventTypes.Bong, EventName, EventValue));
        }
        protected void SendEventToRecorder(string EventName, Dictionary<string, object> Data = null)
        {
            var EventRecorder = GetActiveEventRecorder();
            if (EventRecorder == null)
            {
                return;
            }
            // Chooses the record constructor by whether data was given, so data-less events are
            // stored without a payload.
            if (Data == null)
            {
                EventRecorder.AddEvent(new EventRecord(EventRecord.EventTypes.Amplitude, EventName));
            }
            else
            {
                EventRecorder.AddEvent(new EventRecord(EventRecord.EventTypes.Amplitude, EventName, Data));
            }
        }

        /// <summary>
        /// Zenject calls this to supply the collaborators. Until it runs, all manager fields are
        /// null and any handler that uses them throws.
        /// </summary>
        [Inject]
        public void Construct(PlayerStateManager playerStateManager,
            AttributionManager attributionManager,
            AdsManager adsManager,
            FacebookManager facebookManager,
            GameTime.TimeManager timeManager,
            GameSettingsManager gameSettingsManager,
            LocalizationManager localizationManager,
            Location.LocationManager locationManager,
            IAPManager iAPManager)
        {
            PlayerStateManager = playerStateManager;
            AttributionManager = attributionManager;
            AdsManager = adsManager;
            FacebookManager = facebookManager;
            TimeManager = timeManager;
            GameSettingsManager = gameSettingsManager;
            LocalizationManager = localizationManager;
            LocationManager = locationManager;
            IAPManager = iAPManager;
        }
        #endregion Custom Data
    }
}
