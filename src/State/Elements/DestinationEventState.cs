/*
 * Holds one player's progress in a single destination event: the event joined, the cash, gems and
 * time recorded on joining, UI flags already seen, and an EventRecorder saved under "logs". Every
 * derived property goes through EventSetting, which looks the event up by JoinedEventId in the
 * game settings on each access and yields null once the event is no longer listed there. Each
 * caller then falls back to null, false or an empty list. Reward lists compare the inherited
 * LifeTimeCashEarning with each reward's CashRequirement, while the tier depends on the cash held
 * on joining. Setting LifeTimeCashEarning also posts a tournament score while the leaderboard is
 * active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using UnityEngine;
using UnityEngine.UI;

using MelleVel.DataTypes;
using MelleVel.State;
using MelleVel.Settings;
using MelleVel.GameTime;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.Persisting.DestinationEventRecorder;

namespace MelleVel.State.Elements
{
    public class DestinationEventState : GrowLocationState
    {
        [JsonProperty("eventId")]
        public string JoinedEventId { get; set; }

        [JsonProperty("buyExtraDuration")]
        public long BuyExtraDuration { get; set; }

        [JsonProperty("joinedTs")]
        public long JoinedTime { get; set; }

        [JsonProperty("joinedCash")]
        public Currency JoinedCashBalance { get; set; }

        [JsonProperty("scrolledRewards")]
        public bool HasScrolledToEndOfRewards { get; set; }

        [JsonProperty("seenTutorial")]
        public bool HasSeenTutorial { get; set; }

        [JsonProperty("joinedGemsSpent2")]
        protected Currency mJoinedGemsSpent { get; set; }

        [JsonIgnore]
        public Currency JoinedGemsSpent
        {
            get
            {
                // Saves without a value for this key get the current total on first read, so
                // GemsSpentSinceJoining then counts from that read rather than from the actual
                // join.
                if (Currency.IsNull(mJoinedGemsSpent))
                {
                    mJoinedGemsSpent = PlayerStateManager.State.TotalGemsSpent;
                }
                return mJoinedGemsSpent;
            }
            set
            {
                mJoinedGemsSpent = value;
            }
        }

        [JsonProperty("seenHarvestPopup")]
        public bool HasSeenHarvestPopup { get; set; }

        [JsonProperty("seenIntroPopup")]
        public bool HasSeenIntroPopup { get; set; }

        [JsonProperty("earnedStrainsSeenStatus")]
        protected List<string> mEarnedStrainsSeenStatus { get; set; }

        [JsonIgnore]
        public List<string> EarnedStrainsSeenStatus
        {
            get
            {
                if (mEarnedStrainsSeenStatus == null)
                {
                    mEarnedStrainsSeenStatus = new List<string>();
                }

                return mEarnedStrainsSeenStatus;
            }
        }

        [JsonIgnore]
        public Currency GemsSpentSinceJoining
        {
            get
            {
                // Difference from the amount recorded on joining, e.g. 150 gems spent in total now
                // minus 100 at joining gives 50.
                return PlayerStateManager.State.TotalGemsSpent - JoinedGemsSpent;
            }
        }
        
        [JsonProperty("visitedTs")]
        public long VisitedTs { get; set;}

        [JsonProperty("leaderboardComplete")]
        public bool EventLeaderboardComplete { get; set; }

        [JsonProperty("leaderboardJoined")]
        public bool HasJoinedEventTournament { get; set;}

        [JsonIgnore]
        public override Currency LifeTimeCashEarning
        {
            get
            {
                return base.LifeTimeCashEarning;
            }
            set
            {
                base.LifeTimeCashEarning = value;
                // A score is posted on every assignment, whether or not the value changed, as long
                // as the leaderboard is active.
                if (IsEventLeaderboardActive == true)
                {
                    DestinationEventManager.PostTournamentScore(EventSetting);
                }
            }
        }

        [JsonIgnore]
        public bool IsPostingScores
        {
            get;
            set;
        }

        [JsonIgnore]
        public DestinationEventSetting EventSetting
        {
            get
            {
                return GameSettingsManager.Setting.DestinationEvents.Where(x => x.EventID == JoinedEventId).FirstOrDefault();
            }
        }
        
        [JsonIgnore]
        public bool IsEventLeaderboardActive
        {
            get
            {
                // Checks run in order: a tournament block or any bought extra time disables the
                // leaderboard before the event's own EnableEventLeaderboard setting is consulted,
                // and EventLeaderboardComplete disables it as well.
                if (PlayerStateManager.StateMeta.IsTournamentBlocked)
                {
                    return false;
                }

                if (HasBoughtExtraTime == true)
                {
                    return false;
                }

                if (EventSetting != null)
                {
                    bool isEventLeaderboardEnabled = EventSetting.Defaults.EnableEventLeaderboard;
                    if (isEventLeaderboardEnabled == true && EventLeaderboardComplete == false)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        [JsonIgnore]
        public string CurrentPlayerTierID
        {
            get
            {
                // The tier comes from the cash held on joining, not current cash, checked from
                // tier 4 downward with strict comparisons, e.g. with Tier2CashMin 1000 and higher
                // minimums above it, a joining balance of exactly 1000 gets Tier1Reward.
                Currency cbalance = JoinedCashBalance;

                if (EventSetting == null)
                {
                    return null;
                }

                if (cbalance > EventSetting.Tier4CashMin)
                {
                    return EventSetting.Tier4Reward;
                }
                if (cbalance > EventSetting.Tier3CashMin)
                {
                    return EventSetting.Tier3Reward;
                }
                if (cbalance > EventSetting.Tier2CashMin)
                {
                    return EventSetting.Tier2Reward;
                }

                return EventSetting.Tier1Reward;
            }
        }

        [JsonIgnore]
        public List<GoalTournamentReward> CurrentTournamentRewards
        {
            get
            {
                // When the event setting is missing the tier ID is null, and that null is passed
                // straight to the reward lookup.
                return DestinationEventManager.GetRewardsByTierID(CurrentPlayerTierID);

            }
        }

        [JsonIgnore]
        public bool HasBoughtExtraTime
        {
            get
            {
                // Any positive purchased duration counts as bought; zero, the default, means no
                // extension.
                return BuyExtraDuration > 0;
            }
        }

        [JsonIgnore]
        public bool IsExtendTimeAllowed
        {
            get
            {
                if (EventSetting != null)
                {
                    // Requires a server time sync this session; the window is open while the
                    // current time is before ActualEndTime plus ExtraTimeAllowedWithIn, e.g. end
                    // 1000 and delta 300 allow buying up to time 1299, and only if no extra time
                    // was bought yet.
                    if (TimeManager.HasSyncedThisSession == true)
                    {
                        long delta = EventSetting.Defaults.ExtraTimeAllowedWithIn;
                        if (delta > 0)
                        {
                            long canBuyTime = EventSetting.ActualEndTime + delta;
                            if (TimeManager.Time < canBuyTime && HasBoughtExtraTime == false)
                            {
                                return true;
                            }
                        }
                    }

                }
                return false;
            }
        }

        [JsonIgnore]
        public bool PlayerHasUncollectedReward
        {
            get
            {
                // Rebuilds EarnedRewards on each read and is true when at least one reward's cash
                // requirement is met.
                return EarnedRewards.Count > 0;
            }
        }

        [JsonIgnore]
        public List<DestinationEventReward> EarnedRewards
        {
            get
            {
                // Filter out the rewards based on cash created so far
                if (EventSetting == null)
                {
                    return new List<DestinationEventReward>();
                }
                // EarnedRewards and UnearnedRewards split Rewards by the same threshold: a
                // requirement equal to lifetime earnings counts as earned, so each reward lands in
                // exactly one of the two lists.
                List<DestinationEventReward> eventList = EventSetting.Rewards.Where(x => x.CashRequirement <= LifeTimeCashEarning).ToList();

                return eventList;
            }
        }

        [JsonIgnore]
        public List<DestinationEventReward> UnearnedRewards
        {
            get
            {
                // Filter out the  unearned rewards based on cash created so far
                if (EventSetting == null)
                {
                    return new List<DestinationEventReward>();
                }
                List<DestinationEventReward> eventList = EventSetting.Rewards.Where(x => x.CashRequirement > LifeTimeCashEarning).ToList();

                return eventList;
            }
        }

        [JsonIgnore]
        public List<DestinationEventReward> UnseenBusinessRewards
        {
            get
            {
                // Earned business rewards that have not been seen yet
                List<DestinationEventReward> eventList = EarnedRewards.Where(x => x.RewardType == RewardType.Business).Where(x => EarnedStrainsSeenStatus.Contains(x.RewardValue) == false).ToList();

                return eventList;
            }
        }

        [JsonProperty("hasSeenBuyExtraTime")]
        public bool HasSeenBuyExtraTime { get; set; }

        /// <summary>
        /// Serialized under "logs" but exposed read-only; DestinationState.ClearEventState closes
        /// it before removing this state from its list.
        /// </summary>
        [JsonProperty("logs")]
        protected EventRecorder mEventRecorder { get; set; } = null;

        [JsonIgnore]
        public EventRecorder EventRecorder
        {
            get
            {
                return mEventRecorder;
            }
        }
    }
}
