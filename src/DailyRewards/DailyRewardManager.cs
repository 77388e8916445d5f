using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;
using MelleVel.DailyRewards.Settings;
using MelleVel.DailyRewards.States;
using MelleVel.DataTypes;
using MelleVel.Dependency;
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.Location;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Helper;
using MelleVel.State;

namespace MelleVel.DailyRewards {
    /// <summary>
    /// Class that handles the logic of daily rewards
    /// </summary>
    public class DailyRewardManager : MonoBehaviour {
        /// <summary>
        /// Enabled/Disabled flag to know if the manager notifications counter needs to display in the UI
        /// </summary>
        private ReactiveBool mNotificationStatus;
        private Coroutine TriggerCoroutine;

        #region Injections
        /// <summary>
        /// Instance of <see cref="GameSettingsManager"/>
        /// </summary>
        protected GameSettingsManager GameSettingsManager;
        /// <summary>
        /// Instance of <see cref="PlayerStateManager"/>
        /// </summary>
        protected PlayerStateManager PlayerStateManager;
        /// <summary>
        /// Instance of <see cref="TimeManager"/>
        /// </summary>
        protected TimeManager TimeManager;
        /// <summary>
        /// Instance of <see cref="GameScene"/>
        /// </summary>
        protected GameScene GameScene;
        /// <summary>
        /// Instance of <see cref="DestinationEventManager"/>
        /// </summary>
        protected DestinationEventManager DestinationEventManager;
        /// <summary>
        /// Instance of <see cref="LocationManager"/>
        /// </summary>
        protected LocationManager LocationManager;
        /// <summary>
        /// Instance of <see cref="DependencyManager"/>
        /// </summary>
        protected DependencyManager DependencyManager;

        /// <summary>
        /// Constructor for the <see cref="DailyRewardManager"/> class.
        /// </summary>
        /// <param name="gameSettingsManager">Instance of <see cref="GameSettingsManager"/></param>
        /// <param name="playerStateManager">Instance of <see cref="PlayerStateManager"/></param>
        /// <param name="timeManager">Instance of <see cref="TimeManager"/></param>
        /// <param name="gameScene">Instance of <see cref="GameScene"/></param>
        /// <param name="destinationEventManager">Instance of <see cref="DestinationEventManager"/></param>
        /// <param name="locationManager">Instance of <see cref="LocationManager"/></param>
        /// <param name="dependencyManager">Instance of <see cref="DependencyManager"/></param>
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, TimeManager timeManager, GameScene gameScene, DestinationEventManager destinationEventManager, LocationManager locationManager, DependencyManager dependencyManager) {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            TimeManager = timeManager;
            GameScene = gameScene;
            DestinationEventManager = destinationEventManager;
            LocationManager = locationManager;
            DependencyManager = dependencyManager;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Check if the Reward Calender can be recycled
        /// </summary>
        public bool Recyclable {
            get {
                if (LocationManager.IsVisitingEvent) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Get the start Date Time for the Daily Reward. For normal locations will return now, and for Events the start at of the event
        /// </summary>
        public DateTime? StartDateTime {
            get {
                if (LocationManager.IsVisitingEvent) {
                    return TimeManager.EpochToDateTime(LocationManager.VisitingEventSetting.StartTime);
                }

                return CurrentDateTime;
            }
        }

        /// <summary>
        /// Get the count of the span current calendar. This is a default value, and can be cutted on events. Nomally using the Settings value.
        /// </summary>
        public int SpanCount {
            get {
                if (LocationManager.IsVisitingEvent) {
                    return EventSpanCount;
                }

                // A stored calendar keeps its own length, so the span follows what was generated,
                // which may be shorter than the settings count when too few rewards could be
                // picked.
                if (DailyRewardState != null && DailyRewardState.RewardsIndexes != null && DailyRewardState.RewardsIndexes.Count > 0) {
                    return DailyRewardState.RewardsIndexes.Count;
                }

                return LocationDefaults.DailyRewardCalenderCount;
            }
        }

        /// <summary>
        /// Get the possible number of days for the daily span of the current session
        /// </summary>
        protected int EventSpanCount {
            // Rounds up, so a partial period still yields a day. Example: ActualDuration 250000
            // with DailyRewardDuration 86400 gives 2.89, which becomes 3 days.
            get { return Convert.ToInt32(Math.Ceiling(LocationManager.VisitingEventSetting.ActualDuration / (double)LocationDefaults.DailyRewardDuration)); }
        }

        /// <summary>
        /// Check if the daily rewards are available to be shown and collected
        /// </summary>
        public bool AreDailyRewardsUnlocked {
            get {
                if (PlayerStateManager == null || PlayerStateManager.CurrentLocationState == null || PlayerStateManager.CurrentLocationState.IsTutorialActive || GameSettingsManager == null || GameSettingsManager.Setting == null) {
                    return false;
                }

                if (!DailyRewardSetting.Any()) {
                    return false;
                }

                // During an event, rewards only show while extra time has not been bought. Once it
                // has, control falls through to the final false.
                if (LocationManager.IsVisitingEvent) {
                    if (!LocationManager.VisitingEventSetting.EventState.HasBoughtExtraTime) {
                        return DailyRewardSetting.Count > 0;
                    }
                }
                else {
                    // Outside events, rewards unlock from season 1 on, or once the plots in use
                    // reach the configured threshold. Example: threshold 4 with 3 plots in use
                    // stays locked in season 0.
                    return PlayerStateManager.CurrentLocationState.Season >= 1 || !(PlayerStateManager.CurrentLocationState.PlotsInUseCount < GameSettingsManager.CurrentLocationDefaults.PlotsInUseForDailyRewards);
                }

                return false;
            }
        }

        /// <summary>
        /// Get and set the Player state related to the Daily Rewards
        /// </summary>
        public DailyRewardState DailyRewardState {
            get {
                DailyRewardState Setting = PlayerStateManager.CurrentLocationState.DailyRewardState;
                return Setting;
            }
            set { PlayerStateManager.CurrentLocationState.DailyRewardState = value; }
        }

        /// <summary>
        /// Instance of <see cref="DailyRewardSetting"/>
        /// </summary>
        public List<BaseDailyRewardSetting> DailyRewardSetting {
            get {
                if (LocationManager.IsVisitingEvent) {
                    return LocationManager.VisitingEventSetting.DailyRewards.Cast<BaseDailyRewardSetting>().ToList();
                }

                return GameSettingsManager.CurrentLocationSettings.DailyRewards.Cast<BaseDailyRewardSetting>().ToList();
            }
        }

        /// <summary>
        /// Get the <see cref="BaseDailyRewardSetting"/> with <see cref="DailyRewardSettingOrganized.RewardIndex"/>.
        /// This index refers to the own session order on rewards list. <see cref="DailyRewardSetting"/>
        /// </summary>
        public List<DailyRewardSettingOrganized> DailyRewardSettingOrganized {
            get {
                var Organized = DailyRewardSetting.Select((e, i) => {
                    return new DailyRewardSettingOrganized() {
                        Element = e,
                        RewardIndex = i
                    };
                }).ToList();

                // Credit rewards are dropped until the gold bar HUD is unlocked. RewardIndex is
                // assigned before this filter, so indexes keep pointing into the full settings
                // list.
                if (!PlayerStateManager.State.GoldBarHudUnlocked.Value) {
                    Organized = Organized.Where(x => x.Element.Reward != DailyRewardType.Credit).ToList();
                }

                return Organized;
            }
        }

        /// <summary>
        /// Flag used to know when <see cref="DailyRewardManager"/> has been initialized
        /// </summary>
        public bool HasInitialized { get; set; }

        /// <summary>
        /// Get the current Synchronized Time <see cref="DateTime"/>
        /// </summary>
        public DateTime? CurrentDateTime {
            get {
                if (!TimeManager.IsOnlineAndSynced) {
                    return null;
                }

                return TimeManager.EpochToDateTime(TimeManager.Time);
            }
        }

        /// <summary>
        /// Get or set the status of the <see cref="NotificationStatus"/>
        /// </summary>
        public ReactiveBool NotificationStatus {
            get {
                if(mNotificationStatus == null) {
                    mNotificationStatus = new ReactiveBool(false);
                }
                return mNotificationStatus;
            }
        }

        /// <summary>
        /// Get the seconds from now to refresh the daily rewards span
        /// </summary>
        public int DefaultFarmDailyRewardAvailableIn {
            get {
                DailyRewardState State = PlayerStateManager.State.DailyRewardState;
                if (State != null && State.LastRewardReceivedAt != null) {
                    if (CurrentDateTime != null && GameSettingsManager.DefaultLocationDefaults != null) {
                        return (int)State.LastRewardReceivedAt.Value.AddSeconds(GameSettingsManager.DefaultLocationDefaults.DailyRewardDuration).Subtract(CurrentDateTime.Value).TotalSeconds;
                    }
                }

                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Initialize the manager
        /// </summary>
        public void Initialize() {
            if (!AreDailyRewardsUnlocked) {
                return;
            }

            if (CurrentDateTime == null) {
                return;
            }

            // A missing state is generated first. Generation can still give null, for example with
            // no synced start time or no reward settings, so the state is checked again below.
            if (DailyRewardState == null) {
                RecycleDailyRewards();
            }

            if (DailyRewardState == null) {
                return;
            }

            var OrganizedList = DailyRewardSettingOrganized;

            if (Recyclable && DailyRewardState != null) {
                // Finds calendar slots whose stored reward index is no longer offered, because it
                // was filtered out or removed from settings, and re-rolls each one uniformly from
                // the offered list. An empty offered list would make Range return 0, and indexing
                // it would throw.
                var LimitedRewards = DailyRewardState.RewardsIndexes.Select((RewardIndex, StateIndex) => {
                    return new
                    {
                        RewardIndex = RewardIndex,
                        StateIndex = StateIndex
                    };
                }).Where(Item => OrganizedList.Where(x => x.RewardIndex == Item.RewardIndex).Any() == false).Select(Item => Item.StateIndex).ToArray();

                if (LimitedRewards.Length > 0) {
                    foreach (var Index in LimitedRewards) {
                        int RandomRewardIndex = UnityEngine.Random.Range(0, OrganizedList.Count);
                        DailyRewardState.RewardsIndexes[Index] = OrganizedList[RandomRewardIndex].RewardIndex;
                    }
                }
            }

            if (Recyclable && DailyRewardState != null && CurrentDateTime != null) {
                // A non-event calendar whose end date has passed is replaced with a new one before
                // refreshing.
                if (GetEndDate(DailyRewardState) < CurrentDateTime.GetValueOrDefault()) {
                    RecycleDailyRewards();
                }
            }

            Refresh();

            HasInitialized = true;
        }

        /// <summary>
        /// Refresh the span and calculate if the player can claim the next daily rewards
        /// </summary>
        public void Refresh() {
            if (DailyRewardState == null) {
                return;
            }

            var Rewards = GetRewardsCalender();

            if (Rewards != null) {
                for (int i = 0; i < Rewards.Count; i++) {
                    if (Rewards[i] != null) {
                        // Cached quantities are cleared on every refresh, so percentage-based
                        // rewards are recomputed from the player's current balances.
                        DiscardActualQuantity(Rewards[i]);
                    }
                }
            }

            if (!DailyRewardState.LastRewardReceivedIndex.HasValue) {
                // Player doesn't have any remindet Daily Reward
                DailyRewardState.ClaimableRewardIndex = 0;
            } else {
                if (DailyRewardState.LastRewardReceivedAt.HasValue && CurrentDateTime.HasValue) {
                    // Check if the duration is Elapsed and can claim the next reward
                    if (DailyRewardState.LastRewardReceivedAt.Value.AddSeconds(LocationDefaults.DailyRewardDuration) < CurrentDateTime.Value) {
                        DailyRewardState.ClaimableRewardIndex = DailyRewardState.LastRewardReceivedIndex.Value + 1;

                        // Past the last day, a recyclable calendar is regenerated and restarts at
                        // day 0. Event calendars are left with an index beyond the span.
                        if (DailyRewardState.ClaimableRewardIndex.Value >= SpanCount) {
                            if (Recyclable) {
                                // Recycle if index is greater than total span available
                                RecycleDailyRewards();
                                DailyRewardState.ClaimableRewardIndex = 0;
                            }
                        }
                    }
                }
            }

            // Restarts the timed refresh so only one runs. The string form is needed for
            // StopCoroutine by name to find it.
            if (LocationManager != null && !LocationManager.IsVisiting) {
                StopCoroutine("RefreshAfterTimeEnd");
                StartCoroutine("RefreshAfterTimeEnd");
            }

            UpdateNotificationStatus();
        }


        /// <summary>
        /// Refresh <see cref="Refresh()"/> after duration ends
        /// </summary>
        /// <returns>Wait Fine Time </returns>
        protected IEnumerator RefreshAfterTimeEnd() {
            // Waits one frame before reading the remaining time.
            yield return true;
            int UpdateAfterSeconds = DefaultFarmDailyRewardAvailableIn;
            // Remaining time is measured from the default location's state and duration. At 1
            // second or less no wait is scheduled.
            if (UpdateAfterSeconds > 1) {
                yield return new WaitForSeconds(UpdateAfterSeconds);

                Refresh();
            }
        }

        /// <summary>
        /// Update the value of <see cref="NotificationStatus"/>
        /// </summary>
        public void UpdateNotificationStatus() {
            if (DailyRewardState != null) {
                // The notification shows whenever any day is claimable.
                NotificationStatus.Value = DailyRewardState.ClaimableRewardIndex != null;
			}
        }
        #region Logics
        /// <summary>
        /// Start the recycle the current Daily Rewards calendar session. Generates new rewards based in the current settings.
        /// </summary>
        /// <returns>Reaw <see cref="DailyRewardState"/> generated instance</returns>
        protected DailyRewardState RecycleDailyRewards() {
            // Event calendars are never regenerated while one exists. A null state is still
            // created even when not recyclable.
            if (!Recyclable && DailyRewardState != null) {
                return DailyRewardState;
            }

            if (StartDateTime == null) {
                return null;
            }

            if (DailyRewardSetting == null || DailyRewardSetting.Count == 0) {
                return null;
            }

            bool IsFixedRewards = LocationManager.IsVisitingEvent;
            // Cleared before SpanCount is read, so the span comes from settings and not from the
            // old calendar's length.
            DailyRewardState = null;

            int CalenderSpan = SpanCount;

            DailyRewardState = new DailyRewardState() {
                IsFixedRewards = IsFixedRewards,
                StartAt = StartDateTime.Value,
                LastRewardReceivedAt = null,
                LastRewardReceivedIndex = null
            };

            if (!IsFixedRewards) {
                var RewardIndexes = GenerateRewardsIndexes(CalenderSpan);

                // When fewer distinct rewards exist than requested days, the end date is shortened
                // to match. Example: 7 days requested and 5 indexes give 5 times
                // DailyRewardDuration.
                if (CalenderSpan > RewardIndexes.Count) {
                    CalenderSpan = RewardIndexes.Count;
                }

                DailyRewardState.RewardsIndexes = RewardIndexes;

            }
            else {
                // Event calendars store no indexes, because their rewards come straight from the
                // event settings in order.
                DailyRewardState.RewardsIndexes = new List<int>();
            }

            DailyRewardState.EndAt = StartDateTime.Value.AddSeconds(CalenderSpan * LocationDefaults.DailyRewardDuration);

            return DailyRewardState;
        }

        /// <summary>
        /// Check if the player can claim next available Span
        /// </summary>
        /// <param name="Index">Span Index</param>
        /// <returns>Instance of <see cref="CanClaimResponse"/> with claimable information</returns>
        public CanClaimResponse CanClaimInSpan(int Index) {
            if (CurrentDateTime == null) {
                return null;
            }

            CanClaimResponse Response = new CanClaimResponse();
            int DifferenceFromClaimableDaily = 0;
            
            // The claimable index, when set, overrides the last received index as the reference
            // day.
            if(DailyRewardState.LastRewardReceivedIndex.HasValue) {
                DifferenceFromClaimableDaily = DailyRewardState.LastRewardReceivedIndex.Value;
            }

            if (DailyRewardState.ClaimableRewardIndex.HasValue) {
                DifferenceFromClaimableDaily = DailyRewardState.ClaimableRewardIndex.Value;
            }

            // Each day of distance from the reference adds one duration. Example: Index 4 with
            // reference 2 and a duration of 86400 gives a claim time 172800 seconds from now.
            int DifferenceIndex = Index - DifferenceFromClaimableDaily;

            TimeSpan DifferenceSpan = TimeSpan.FromSeconds(DifferenceIndex * LocationDefaults.DailyRewardDuration);

            DateTime TheoricalNextClaimDateTime = CurrentDateTime.Value.Add(DifferenceSpan);
            DateTime CurrentDailyRewardEndDate = GetEndDate(DailyRewardState);

            // Days that would fall after the calendar's end are not claimable. Their duration
            // counts past the end date plus one extra period.
            if (TheoricalNextClaimDateTime >= CurrentDailyRewardEndDate) {
                Response.Claimable = false;
                Response.Duration = TheoricalNextClaimDateTime.Subtract(CurrentDailyRewardEndDate).Add(TimeSpan.FromSeconds(LocationDefaults.DailyRewardDuration));
			}
			else {
                Response.Claimable = true;
                Response.Duration = TheoricalNextClaimDateTime.Subtract(CurrentDateTime.Value);
			}

			return Response;
        }

        /// <summary>
        /// Trigger <see cref="DailyRewardManager.Initialize"/> if can show the Daily Rewards.
        /// </summary>
        /// <param name="dailyRewardButton">Instance of <see cref="DailyRewardButtonController"/> that will or not remains hide</param>
        public void CheckToShow(DailyRewardButtonController dailyRewardButton) {
            bool Enabled = AreDailyRewardsUnlocked;
            if (Enabled) {
                Initialize();
            }

            dailyRewardButton.gameObject.SetActive(Enabled);
        }

        /// <summary>
        /// Calculate the actual quantity of a Daily Reward to be claimed based in the <see cref="DailyRewardType"/> and <see cref="BaseDailyRewardSetting.MinQuantity"/>
        /// </summary>
        /// <param name="ItemSetting">Instance of <see cref="BaseDailyRewardSetting"/></param>
        /// <returns>Actual <see cref="BaseDailyRewardSetting.ActualQuantity"/> with Min <see cref="BaseDailyRewardSetting.MinQuantity"/></returns>
        public object GetActualQuantity(BaseDailyRewardSetting ItemSetting) {
            // The computed amount is cached on the setting until Refresh discards it, so repeated
            // display and claim calls agree.
            if (ItemSetting.ActualQuantity == null) {

                switch (ItemSetting.Reward) {
                    case DailyRewardType.Coins:
                    case DailyRewardType.Coin:
                        // The Amount of Coins percentage in the daily reward means % of Cash in Bank
                        Currency MoneyReward = PlayerStateManager.CurrentLocationState.Money.Value * ItemSetting.Quantity;
                        if (ItemSetting.MinQuantity > MoneyReward) {
                            MoneyReward = ItemSetting.MinQuantity;
                        }

                        ItemSetting.ActualQuantity = MoneyReward;
                        break;
                    case DailyRewardType.Cash:
                        // Based on the cash balance after the last harvest, not the current money.
                        Currency CashBalance = PlayerStateManager.CurrentLocationState.CashBalanceAfterLastHarvest;
                        Currency CashReward = CashBalance * ItemSetting.Quantity;
                        if (ItemSetting.MinQuantity > CashReward) {
                            CashReward = ItemSetting.MinQuantity;
                        }

                        ItemSetting.ActualQuantity = CashReward;
                        break;
                    case DailyRewardType.XP:
                        int CurrentLevelIndex = PlayerStateManager.State.PlayerLevel;

                        ExperienceSetting CurrentLevel =
                            GameSettingsManager.Setting.ExperienceSettingCollection.Where(x => x.Level >= CurrentLevelIndex).FirstOrDefault();

                        ExperienceSetting NextLevel =
                            GameSettingsManager.Setting.ExperienceSettingCollection.Where(x => x.Level > CurrentLevel.Level).FirstOrDefault();

                        // When there is no next level, the reward stays at MinQuantity.
                        int Result = ItemSetting.MinQuantity.ToInt();
                        if (NextLevel != null) {
                            // Example: a next level needing 2000 XP at Quantity 0.1 gives 200.
                            Result = Mathf.RoundToInt(NextLevel.Experience * ItemSetting.Quantity);

                            if (ItemSetting.MinQuantity > Result) {
                                Result = ItemSetting.MinQuantity.ToInt();
                            }
                        }

                        ItemSetting.ActualQuantity = Result;

                        break;
                    default:
                        // The cast truncates fractional quantities before the minimum is applied.
                        int Quantity = (int)ItemSetting.Quantity;

                        if (ItemSetting.MinQuantity > Quantity) {
                            Quantity = ItemSetting.MinQuantity.ToInt();
                        }

                        ItemSetting.ActualQuantity = Quantity;
                        break;
                }
            }

            return ItemSetting.ActualQuantity;
        }

        /// <summary>
        /// Get the display quantity to be shown in the Daily Reward Item based in the <see cref="DailyRewardType"/>
        /// </summary>
        /// <param name="ItemSetting">Instance of <see cref="BaseDailyRewardSetting"/></param>
        public string GetDisplayQuantity(BaseDailyRewardSetting ItemSetting) {
            string Response = string.Empty;

            switch (ItemSetting.Reward) {
                case DailyRewardType.Coin:
                case DailyRewardType.Coins:
                    // Coins show the raw multiplier and Cash shows a percentage, for example 0.25
                    // as "25%". Neither computes the actual amount.
                    Response = ItemSetting.Quantity + "x";
                    break;
                case DailyRewardType.Cash:
                    int Percentage = Mathf.RoundToInt(ItemSetting.Quantity * 100f);
                    Response = Percentage + "%";
                    break;
                case DailyRewardType.TimeSkip:
                    Response = TimeSpan.FromSeconds(ItemSetting.Quantity).ToReadableString(true);
                    break;
                default:
                    var ActualQuantity = GetActualQuantity(ItemSetting);

                    if (ActualQuantity is Currency) {
                        Response = ((Currency)ActualQuantity).ToString(true);
                    }
                    else {
                        Response = ActualQuantity.ToString();
                    }

                    break;
            }

            return Response;
        }

        /// <summary>
        /// Discard the value of <see cref="BaseDailyRewardSetting.ActualQuantity"/>
        /// </summary>
        /// <param name="ItemSetting">Instance of the <see cref="BaseDailyRewardSetting"/> to reset </param>
        public void DiscardActualQuantity(BaseDailyRewardSetting ItemSetting) {
            ItemSetting.ActualQuantity = null;
        }

        /// <summary>
        /// Get all the rewards based in the current settings
        /// </summary>
        /// <returns>Collection of <see cref="BaseDailyRewardSetting"/></returns>
        public List<BaseDailyRewardSetting> GetRewardsCalender() {
            if (DailyRewardState.IsFixedRewards) {
                int CalenderSpan = EventSpanCount;
                List<BaseDailyRewardSetting> AdditionBlocks = null;

                // When an event has more days than configured rewards, the missing days are filled
                // with Gem rewards whose quantity equals the day number. Example: 2 settings over
                // 4 days add gems of 3 and 4.
                if (DailyRewardSetting.Count < CalenderSpan) {
                    AdditionBlocks = new List<BaseDailyRewardSetting>();

                    for (int i = 0; i < CalenderSpan; i++) {
                        if (i >= DailyRewardSetting.Count) {
                            EventDailyRewardSetting ItemSetting = DependencyManager.Create<EventDailyRewardSetting>();
                            ItemSetting.Span = i;
                            ItemSetting.Reward = DailyRewardType.Gem;
                            ItemSetting.Quantity = i + 1;
                            AdditionBlocks.Add(ItemSetting);
                        }
                    }
                }

                // Uses SpanCount, which during an event equals EventSpanCount.
                List<BaseDailyRewardSetting> Result = DailyRewardSetting.Take(SpanCount).ToList();

                if (AdditionBlocks != null && AdditionBlocks.Count > 0) {
                    Result.AddRange(AdditionBlocks);
                }

                return Result;
            }

            if (DailyRewardState.RewardsIndexes != null && DailyRewardState.RewardsIndexes.Count > 0) {
                var DailyRewardsIndexes = DailyRewardSetting.Select((e, i) => {
                    return new
                    {
                        Element = e,
                        Index = i,
                    };
                });

                return DailyRewardState.RewardsIndexes.Select(Index => {
                    // Maps each stored index back to its setting. Indexes missing from the current
                    // settings are silently dropped, so the list can be shorter than the calendar.
                    return DailyRewardsIndexes.Where(x => x != null).Where(x => x.Index == Index).FirstOrDefault();
                }).Where(x => x != null && x.Element != null).Select(x => {
                    return x.Element;
                }).ToList();
            }

            return new List<BaseDailyRewardSetting>();
        }

        /// <summary>
        /// Generates the Rewards Indexes to be stored and used to know what reward was assigned to indexes
        /// </summary>
        /// <param name="SpanToCalulate">Span for witch one to generate the Indexes</param>
        public List<int> GenerateRewardsIndexes(int SpanToCalulate) {
            var RewardItems = DailyRewardSettingOrganized;

            // Must-have rewards are always included. The remaining slots are drawn by weight from
            // the others.
            var AlwaysRewards = RewardItems.Where(x => x.Element.GetMustHave()).ToList();
            ChanceStackRequest<DailyRewardSettingOrganized> ChanceProvider = new ChanceStackRequest<DailyRewardSettingOrganized>();
            ChanceProvider.AddRange(RewardItems.Where(x => x != null && !x.Element.GetMustHave()).Select(x => {
                return new ChanceStackRequestItem<DailyRewardSettingOrganized>() {
                    Chance = x.Element.GetWeight(),
                    Item = x
                };
            }));

            // A negative count is possible when must-haves exceed the span. Take trims the result
            // afterwards.
            var Rewards = ChanceProvider.GetChanceItemsByStack(SpanToCalulate - AlwaysRewards.Count).Where(x => x != null).ToList();

            // Union removes duplicates, so repeated weighted picks collapse and the calendar can
            // come out shorter than requested. The result is then sorted by each reward's order.
            var All = AlwaysRewards.Union(Rewards).Take(SpanToCalulate).OrderBy(x => x.Element.GetOrder()).ToList();

            var AllIndexes = All.Where(x => x != null).Select(x => x.RewardIndex).ToList();

            return AllIndexes;
        }

        /// <summary>
        /// This method does calculated the end Date for Daily Rewards based in the state, event settings or current settings.
        /// </summary>
        /// <returns>Returns the expected end <see cref="DateTime"/> for the current Daily Reward Session</returns>
        public DateTime GetEndDate(DailyRewardState RewardState) {
            if (LocationManager.IsVisitingEvent) {
                // Event end dates are always computed from the event start rather than the stored
                // EndAt.
                var EventEndDate = TimeManager.EpochToDateTime(LocationManager.VisitingEventSetting.StartTime).AddSeconds(SpanCount * LocationDefaults.DailyRewardDuration);
                return EventEndDate;
            }

            return RewardState.EndAt;
        }

        #endregion

        #region Getters


        /// <summary>
        /// Get the Current Location Game Settings
        /// </summary>
        public LocationGameSettings LocationSetting {
            get { return GameSettingsManager.CurrentLocationSettings; }
        }

        /// <summary>
        /// Get the Default Settings from the Current Location
        /// </summary>
        public DefaultSettings LocationDefaults {
            get { return GameSettingsManager.CurrentLocationDefaults; }
        }

        public void CheckAndTriggerDailyRewardPopup() {

            if (DailyRewardState != null) {
                // Nothing is scheduled while a reward is already claimable.
                if (DailyRewardState.ClaimableRewardIndex != null) {
                    return;
                } else {
                    if (DailyRewardState.LastRewardReceivedAt != null) {
                        if (GameScene.DailyRewardManager.CurrentDateTime != null) {
                            DateTime dateTime1 = DailyRewardState.LastRewardReceivedAt.Value;
                            DateTime dateTime2 = GameScene.DailyRewardManager.CurrentDateTime.Value;

                            DateTime targetDateTime = dateTime1.AddSeconds(GameSettingsManager.CurrentLocationDefaults.DailyRewardDuration);
                            TimeSpan difference = targetDateTime.Subtract(dateTime2);

                            // Waits out the remaining cooldown and re-initializes then. If the
                            // cooldown has already passed, it initializes right away.
                            if (difference.TotalSeconds > 0) {
                                // Daily rewards span done and trigger popup after remain time
                                StopTriggerCoroutine();
                                TriggerCoroutine = StartCoroutine(TriggerDailyRewardPopup(difference.TotalSeconds));
                            }
                            else {
                                Initialize();
                            }
                        }
                    }
                }
            }
        }

        protected IEnumerator TriggerDailyRewardPopup(double TimeDelay) {
               
                // The double is narrowed to float for WaitForSeconds.
                yield return new WaitForSeconds((float) TimeDelay);
                Initialize();
    
        }

        protected void StopTriggerCoroutine() {
                if(TriggerCoroutine != null) {
                StopCoroutine(TriggerCoroutine);
            }
        }




        #endregion


        #region UnityBuiltinMethods

        public void OnApplicationPause(bool PauseStatus) {
            // On resume, the check waits for the end of the frame. On pause, any pending popup
            // timer is cancelled.
            if (!PauseStatus) {
                StartCoroutine(CheckDailyRewardAvailabilityAfterDelay());
            } else {
                StopTriggerCoroutine();
			}
		}

        protected IEnumerator CheckDailyRewardAvailabilityAfterDelay() {
            yield return new WaitForEndOfFrame();
            CheckAndTriggerDailyRewardPopup();
        }


        #endregion
    }

}
