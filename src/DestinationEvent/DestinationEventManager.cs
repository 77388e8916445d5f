/*
 * Runs the game's destination events: it selects active, upcoming and collectible events from the
 * settings list, chains the popups shown when an event ends, shows other event popups, posts
 * tournament scores and looks up leaderboard rewards by tier and rank. The end-of-event path runs
 * TriggerEventComplete, then EventCompleteClaimLeaderboardRewards, then EventCompleteClaimRewards,
 * then EventCompleteCallBack. Each step runs inside the previous popup's hide or collect callback,
 * so the popups appear one after another and the trip back to the main farm comes last. Per-event
 * progress lives in each setting's EventState. Zenject fills the manager fields through Construct
 * before anything else uses them. OnEnable keeps every event refreshed once per second, and
 * OnGameSceneLoaded watches the event being visited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Base;
using MelleVel.GameTime;
using MelleVel.IAP;
using MelleVel.RemoteAssets;
using MelleVel.Persisting;
using MelleVel.Persisting.Base;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Popups.DailyReward;
using MelleVel.Scenes.Game.Popups.DestinationEvent;
using MelleVel.Scenes.Game.Popups.DestinationEvent.ExtendDestinationEvent;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.State.Elements;
using UniRx;
using UnityEngine;
using MelleVel.State;
using Zenject;
using MelleVel.Location;
using MelleVel.Localization;
using DG.Tweening;


namespace MelleVel.DestinationEvent
{
    public class DestinationEventManager : BasePersistingSubManager
    {
        /// <summary>
        /// Holds the subscription to the visited event's active flag. OnGameSceneLoaded clears it
        /// first, so only the subscription made for the current scene can start completion.
        /// </summary>
        protected CompositeDisposable EventCompleteSubscriber = new CompositeDisposable();
        
        public override int EventExecutionOrder => 20;
        /// <summary>
        /// Backing field for EmptyEventList. It is created on first use, and the same instance is
        /// returned every time after that.
        /// </summary>
        private List<DestinationEventSetting> mEmptyEventList;
        
        /// <summary>
        /// Rebuilt on every access. The sort on EndTime puts the event that ends soonest first.
        /// </summary>
        public List<DestinationEventSetting> ActiveEventsSetting => GameSettingsManager.Setting.DestinationEvents
            .Where
            (
                x => x.IsActive
            )
            .OrderBy
            (
                x => x.EndTime
            ).ToList();

        private List<DestinationEventSetting> EmptyEventList => mEmptyEventList ??= new List<DestinationEventSetting>();

        /// <summary>
        /// Holds at most one event: the upcoming event that starts soonest. It is filled only while
        /// no event is active. Otherwise it returns the shared empty list.
        /// </summary>
        public List<DestinationEventSetting> UpcomingEventsSetting
        {
            get
            {
                if (ActiveEventsSetting.Count > 0)
                {
                    return EmptyEventList;
                }

                return GameSettingsManager.Setting.DestinationEvents
                    .Where
                    (
                        x => x.IsUpcoming
                    )
                    .OrderBy
                    (
                        x => x.StartTime
                    )
                    .Take(1)
                    .ToList();
            }
        }

        /// <summary>
        /// Lists events whose rewards can still be claimed, with the one that ends soonest first.
        /// </summary>
        public List<DestinationEventSetting> CollectibleEventsSettings => GameSettingsManager.Setting.DestinationEvents
            .Where
            (
                x => x.IsCollectible
            )
            .OrderBy
            (
                x => x.EndTime
            ).ToList();

        /// <summary>
        /// Last step of the end-of-event chain. It travels to the main farm and reports the
        /// finished event to LocationManager only when that travel's callback runs. The progress
        /// popup also receives this method as its collect callback.
        /// </summary>
        public void EventCompleteCallBack(DestinationEventSetting EventSetting)
        {
            LocationManager.TravelToMainFarm(() =>
                LocationManager.FinsihedEvent(EventSetting)
            );
        }
        
        /// <summary>
        /// Shows the progress popup in collect mode only when EventState exists and still has an
        /// uncollected reward, and that popup then runs EventCompleteCallBack. If EventState is
        /// null or nothing is left to collect, the trip home starts at once.
        /// </summary>
        protected void EventCompleteClaimRewards(DestinationEventSetting EventSetting)
        {
            if (EventSetting.EventState != null && EventSetting.EventState.PlayerHasUncollectedReward)
            {
                DestinationEventProgressPopup DestinationEventProgressPopup = GetEventProgressPopup(EventSetting);
                    
                DestinationEventProgressPopup
                    .SetupForCollect(EventCompleteCallBack)
                    .Show();
            }
            else
            {
                EventCompleteCallBack(EventSetting);
            }
        }

        public DestinationEventProgressPopup GetEventProgressPopup(DestinationEventSetting EventSetting)
        {
            return GameScene.ControllerSettings.PopupManager.GetEventPopup<DestinationEventProgressPopup>(EventSetting);
        }
        
        public void ShowEventProgressPopup(DestinationEventSetting EventSetting)
        {
            DestinationEventProgressPopup DestinationEventProgressPopup = GetEventProgressPopup(EventSetting);
            DestinationEventProgressPopup.Show();
        }

        /// <summary>
        /// The leaderboard popup appears only if the player joined the event, the leaderboard is
        /// active and the player entered the tournament. Its hide callback continues to the
        /// progress rewards. This makes the order leaderboard, then progress rewards, then travel.
        /// In every other case the leaderboard step is skipped.
        /// </summary>
        protected void EventCompleteClaimLeaderboardRewards(DestinationEventSetting EventSetting)
        {
            if (EventSetting.HasPlayerJoinedEvent && EventSetting.EventState.IsEventLeaderboardActive && EventSetting.EventState.HasJoinedEventTournament)
            {
                GameScene.ControllerSettings.PopupManager.GetDynamicPopup<DestinationEventLeaderboardPopup>()
                    .SetupForCollect(EventSetting)
                    .ReleaseCallBack<DestinationEventLeaderboardPopup>()
                    .SetGeneralHideCallBack<DestinationEventLeaderboardPopup>
                    (e =>
                    {
                        EventCompleteClaimRewards(EventSetting);
                    })
                    .Show();
            }
            else
            {
                EventCompleteClaimRewards(EventSetting);
            }
        }
        
        /// <summary>
        /// Entry point for finishing an event. It closes all open popups first and starts the
        /// reward chain only in HideAllPopups' callback. This way the new reward popups are not
        /// among those being closed. It also switches to the gameplay interface if another
        /// interface is showing.
        /// </summary>
        public void TriggerEventComplete(DestinationEventSetting EventSetting)
        {
           GameScene.ControllerSettings.PopupManager.HideAllPopups(
             () =>
            {
                if (GameScene.GameInterface.Value != GameInterfaceType.Gameplay)
                {
                    GameScene.SwitchInterface(GameInterfaceType.Gameplay);
                }
                EventCompleteClaimLeaderboardRewards(EventSetting);
            });

        }
        
        /// <summary>
        /// Only matters while visiting an event the player has joined. An event that is already
        /// over finishes at once. A running event is watched until it ends.
        /// </summary>
        public override void OnGameSceneLoaded()
        {
            EventCompleteSubscriber.Clear();

            DestinationEventSetting EventSetting = LocationManager.VisitingEventSetting;
            
            if(LocationManager.IsVisitingEvent && EventSetting.HasPlayerJoinedEvent)
            {
                if (!EventSetting.IsActive)
                {
                    TriggerEventComplete(EventSetting);
                }
                else
                {
                    // SubscribeWithState hands the setting to the handler. The subscription is
                    // disposed when this manager is destroyed or when the next scene load clears
                    // EventCompleteSubscriber.
                    EventSetting.IsActiveReactive
                    .SubscribeWithState(EventSetting, OnEventActiveStatusChanged)
                    .AddTo(this)
                    .AddTo(EventCompleteSubscriber);

                    // The tutorial appears only until EventState records that it was seen.
                    if (!EventSetting.EventState.HasSeenTutorial)
                    {
                        ShowEventTutorialPopup(EventSetting);
                    }
                }
            }
        }

        /// <summary>
        /// The emitted value is ignored and IsActive is read again. The extra IsVisitingEvent check
        /// stops completion from firing after the player has left the event.
        /// </summary>
        protected void OnEventActiveStatusChanged(bool IsActive, DestinationEventSetting EventSetting)
        {
            if(LocationManager.IsVisitingEvent && !EventSetting.IsActive)
            {
               TriggerEventComplete(EventSetting);
            }
        }

        public void ShowEventTournamentPopup(DestinationEventSetting EventSetting)
        {
            GameScene.ControllerSettings.PopupManager
                .GetDynamicPopup<DestinationEventLeaderboardPopup>()
                .Setup(EventSetting)
                .Show();
        }
        
        /// <summary>
        /// The hide callback continues to the progress rewards whenever the popup closes, whether
        /// or not extra time was bought.
        /// </summary>
        public void ShowEventTimeExtendPopup(DestinationEventSetting EventSetting)
        {
            GameScene.ControllerSettings.PopupManager.GetEventPopup<ExtendDestinationEventPopup>(
                    EventSetting
                )
                .ReleaseCallBack<ExtendDestinationEventPopup>()
                .SetGeneralHideCallBack<ExtendDestinationEventPopup>
                (e =>
                {
                    EventCompleteClaimRewards(EventSetting);
                })
                .Show(true);
        }

        /// <summary>
        /// Runs on the game scene's coroutine runner. Nothing starts once HasSeenHarvestPopup is
        /// set for the visited event.
        /// </summary>
        public void ShowEventHarvestPopup()
        {
            if (LocationManager.IsVisitingEvent
                && !LocationManager.VisitingEventSetting.EventState.HasSeenHarvestPopup)
            {
                GameScene.StartCoroutine(
                    ShowEventHarvestPopupAsync(
                        LocationManager.VisitingEventSetting
                    )
                );
            }
        }
        
        /// <summary>
        /// Waits one second, then checks every second until the harvest controller allows popups.
        /// The seen flag is set only right before the popup is fetched, so the popup can be offered
        /// again until this point is reached.
        /// </summary>
        protected IEnumerator ShowEventHarvestPopupAsync(DestinationEventSetting EventSetting)
        {
            if (GameScene == null) yield break;
            
            yield return new WaitForSeconds(1f);
                
            while (!GameScene.ControllerSettings.HarvestController.CanShowPopup)
            {
                yield return new WaitForSeconds(1f);
            }
            
            EventSetting.EventState.HasSeenHarvestPopup = true;
            
            var HarvestReadyPopup = GameScene
                .ControllerSettings
                .PopupManager
                .GetEventPopup<Popups.DestinationEventHarvestReadyPopup>
                (
                    EventSetting
                );
                            
            HarvestReadyPopup.Show(true);
        }

        /// <summary>
        /// Unlike the harvest popup, this coroutine runs on the manager itself. It starts only when
        /// the visited event has unseen strain rewards.
        /// </summary>
        public void ShowEventStrainsEarned()
        {
            if (LocationManager.IsVisitingEvent)
            {
                var EventSetting = LocationManager.VisitingEventSetting;
                
                var Strains = EventSetting.EventState.UnseenBusinessRewards;
                if (Strains.Count > 0)
                {
                    this.StartCoroutine(
                        ShowEventStrainsEarnedAsync(
                            EventSetting, Strains
                        )    
                    );
                }
            }
        }
        
        /// <summary>
        /// Uses the same wait as the harvest popup: one second, then one-second checks until popups
        /// are allowed.
        /// </summary>
        protected IEnumerator ShowEventStrainsEarnedAsync(DestinationEventSetting EventSetting, List<DestinationEventReward> Strains)
        {
            if (GameScene == null) yield break;
            
            yield return new WaitForSeconds(1f);
                
            while (!GameScene.ControllerSettings.HarvestController.CanShowPopup)
            {
                yield return new WaitForSeconds(1f);
            }

            var Popup = GameScene
                .ControllerSettings
                .PopupManager
                .GetEventPopup<EventEarnedRewardComponent>
                (
                    EventSetting
                );
            
            // Each reward's RewardValue is recorded as seen before the popup is shown. This
            // happens even when no popup could be obtained.
            foreach (var strainReward in Strains)
            {
                EventSetting.EventState.EarnedStrainsSeenStatus.Add(strainReward.RewardValue);
            }
            
            if (Popup != null)
            {
                Popup.ShowUnseenRewardedStrains(Strains);
                Popup.Show(true);
            }
        }

        public void ShowDailyRewardPopup()
        {
            DestinationEventSetting EventSetting = LocationManager.VisitingEventSetting;
            
            DailyRewardPopup DailyRewardPopup = GameScene.ControllerSettings
                .PopupManager.GetEventPopup<DailyRewardPopup>(
                    EventSetting
                );
            
            DailyRewardPopup
                .Show();
        }

        /// <summary>
        /// Offline calls show the must-be-online popup through IsConnectedToInternet and no join
        /// popup. The force flag is passed straight to Show.
        /// </summary>
        protected void ShowEventJoinPopup(DestinationEventSetting EventSetting, bool force = false)
        {
            if (IsConnectedToInternet())
            {
                DestinationEventJoinPopup	DestinationEventJoinPopup = GameScene.ControllerSettings
                    .PopupManager.GetEventPopup<DestinationEventJoinPopup	>(
                        EventSetting
                    );

                if (DestinationEventJoinPopup != null)
                {
                    DestinationEventJoinPopup.Show(force);
                }
            }
        }

        /// <summary>
        /// A null EventState counts as not joined. The join popup is forced, and no travel happens
        /// until EventState exists.
        /// </summary>
        public void TravelToEvent(DestinationEventSetting EventSetting)
        {
            // if not joined already, show the popup to join event
            if (EventSetting.EventState == null)
            {
                ShowEventJoinPopup(EventSetting, true);
                return;
            }

            // else perform the travel
            LocationManager.TravelTo(EventSetting);
        }

        /// <summary>
        /// Fills the "strains" parameter. No rewards gives an empty string and one reward gives its
        /// title. With more, all titles but the last are joined by a comma with no space, then "
        /// and " adds the last. Example: A, B, C gives "A,B" and then "A,B and C". Two rewards give
        /// "A and B".
        /// </summary>
        public void GetEventDescription(LocalizedTextParameters LocalizeDescription, List<DestinationEventReward> EventRewards)
        {
            if (EventRewards.Count == 0)
            {
                LocalizeDescription.SetParameter("strains", string.Empty);
            }
            else if(EventRewards.Count == 1)
            {
                LocalizeDescription.SetParameter("strains", EventRewards.FirstOrDefault().Title);
            }
            else
            {
                string[] Titles = EventRewards.Select(x => x.Title).ToArray();
                
                string[] Beginning = Titles.Take(Titles.Length -1).ToArray();
                Beginning = new string[] {string.Join(",",Beginning), Titles.LastOrDefault()};
                
                string JoinedTitle = string.Join(" and ", Beginning);
                
                LocalizeDescription.SetParameter("strains", JoinedTitle);
            }
        }

        /// <summary>
        /// Sends LifeTimeCashEarning as the score, and only for a joined tournament with an active
        /// leaderboard.
        /// </summary>
        public void PostTournamentScore(DestinationEventSetting EventSetting)
        {
            if (EventSetting == null || EventSetting.EventState == null)
            {
                return;
            }
            DestinationEventState EventState = EventSetting.EventState;
            if (!EventState.IsEventLeaderboardActive || !EventState.HasJoinedEventTournament)
            {
                return;
            }
            
            //if we're currently posting scores, don't spam the server
            if (!EventState.IsPostingScores)
            {
                // block the posting
                EventState.IsPostingScores = true;
                // IsPostingScores marks a request in flight. Calls made while it is set are
                // dropped, not queued. The flag is cleared on both success and error, so the next
                // call can post again.
                ServerManager.Create<EventScore, EventScoreResponse>()
                    .SetEventSetting(EventSetting)
                    .SetScore(EventState.LifeTimeCashEarning)
                    .Call((EventScore Request, EventScoreResponse Response) =>
                        {
                            // unblock
                            EventState.IsPostingScores = false;
                        },
                        (ServerError Error) =>
                        {
                            // unblock
                            EventState.IsPostingScores = false;
                        }
                    );
            }
        }
        /// <summary>
        /// FindAll returns a new list, so the sort leaves the settings list alone. The ascending
        /// RankMin order puts the best ranks first.
        /// </summary>
        public List<GoalTournamentReward> GetRewardsByTierID(string pTierID)
        {
            var rewardsList = GameSettingsManager.Instance.Setting.DestinationLeaderboardRewards;
            List<GoalTournamentReward> rewards = GameSettingsManager.Instance.Setting.DestinationLeaderboardRewards.FindAll(r => r.TierId == pTierID);
            
            rewards.Sort((a, b) => a.RankMin.CompareTo(b.RankMin));
            
            return rewards;
        }

        /// <summary>
        /// Returns the first bracket whose inclusive RankMin to RankMax range holds the rank, or
        /// null if none does. Example: with brackets 1–1, 2–5 and 6–20, rank 4 matches 2–5 and rank
        /// 50 returns null.
        /// </summary>
        public GoalTournamentReward GetRewardByTierIdAndRank(string pTierID, int pRank)
        {
            List<GoalTournamentReward> rewards = GetRewardsByTierID(pTierID);
            
            GoalTournamentReward reward = rewards
                .Where(x => (pRank >= x.RankMin && pRank <= x.RankMax))
                .FirstOrDefault();


            return reward;
        }
        
        public void ShowEventTutorialPopup(DestinationEventSetting EventSetting)
        {
            DestinationEventTutorial DestinationEventTutorial = GameScene.ControllerSettings
                .PopupManager.GetEventPopup<DestinationEventTutorial>(
                    EventSetting
                );
            
            DestinationEventTutorial.Show();
        }

        /// <summary>
        /// "Next" means one bracket better, at the lower index in the RankMin-sorted list. Using
        /// the brackets 1–1, 2–5 and 6–20: rank 4 gives 1–1 and rank 1 gives null because it is
        /// already at the top. Rank 50 matches no bracket, so the worst bracket, 6–20, is returned
        /// as the first goal.
        /// </summary>
        public GoalTournamentReward GetNextRewardByRank(string pTierID, int pRank)
        {
            List<GoalTournamentReward> rewards = GetRewardsByTierID(pTierID);

            GoalTournamentReward humanRankRewards = GetRewardByTierIdAndRank(pTierID, pRank);

            if (humanRankRewards != null)
            {
                int indexOfCurrentReward = rewards.IndexOf(humanRankRewards);
                
                if (indexOfCurrentReward > 0)
                {
                    return rewards[indexOfCurrentReward -1];
                }

                return null;
            }
            else
            {
                return rewards.LastOrDefault();
            }
        }

        // show must be online popup, in case of no internet.
        public bool IsConnectedToInternet()
        {
            bool IsConnected = PlayerStateManager.IsConnectedToInternet;
            
            if (!IsConnected)
            {
                GameScene.ControllerSettings.PopupManager.MustBeOnlinePopup.Show(true);
            }
            
            return IsConnected;
        }

        /// <summary>
        /// The analytics event is sent before the state changes. The trip back into the event
        /// happens only while a game scene is active.
        /// </summary>
        public void AddExtendedDuration(DestinationEventSetting EventSetting)
        {
            long Extension = EventSetting.TimeExtension.Duration;


            AnalyticsManager.SendEvent("Purchased Extra Time",
                new Dictionary<string, object>
                {
                    {"CurrencyType", EventSetting.TimeExtension.CurrencyType.ToString()},
                    {"GemsPrice", EventSetting.TimeExtension.DefaultPrice.ToString()},
                    {"ProductID", IAPManager.GetActiveID(EventSetting.TimeExtension)},
                    {"EventID", EventSetting.EventState.JoinedEventId},
                    {"TimePurchased", Extension},
                });
            
            // Adds the time that passed since the event's actual end to the purchase, so the
            // player gets the full extension from the moment of buying. Example: extension 3600,
            // ActualEndTime 1000 and Time 1600 give DeltaTime 600 and BuyExtraDuration 4200. All
            // values are in TimeManager's units.
            long DeltaTime = TimeManager.Time - EventSetting.ActualEndTime;  // time player was locked, if the time between exiting event and  buying the item was too long

            EventSetting.EventState.BuyExtraDuration = Extension + DeltaTime;
            if (GameScene != null)
            {
                LocationManager.TravelTo(EventSetting);
            }
            
        }
        /// <summary>
        /// Every second, once player state is loaded, it refreshes each event setting.
        /// RepeatUntilDisable ends the loop when the game object is disabled, and every enable
        /// starts a new loop. AddTo disposes it when the object is destroyed.
        /// </summary>
        public void OnEnable()
        {
            
            Observable.Timer(
                    TimeSpan.FromSeconds(1)
                )
                .RepeatSafe()
                .RepeatUntilDisable(this.gameObject)
                .Subscribe
                (
                    (_) =>
                    {
                        if (!PlayerStateManager.IsStateLoaded)
                        {
                            return;
                        }
                        GameSettingsManager.Setting.DestinationEvents.ForEach
                        (
                            (Item) =>
                            {
                                Item.Refresh();
                            }    
                        );
                    }    
                )
                .AddTo(this);
        }
        
        /// <summary>
        /// The reminder cooldown advances by the added seconds only while a reminded event id is
        /// stored.
        /// </summary>
        public void OnAddSeconds(double Seconds)
        {

            if (!string.IsNullOrEmpty(PlayerStateManager.State.DestinationState.EventReminded))
            {
                PlayerStateManager.State.DestinationState.EventReminderCoolDown += Seconds;
            }
        }

        /// <summary>
        /// Null whenever the active scene is not a GameScene. The coroutines and
        /// AddExtendedDuration check for this case.
        /// </summary>
        protected GameScene GameScene
        {
            get
            {
                if (StageManager.ActiveScene is GameScene)
                {
                    return StageManager.ActiveScene as GameScene;
                }

                return null;
            }
        }

        protected GameSettingsManager GameSettingsManager;
        protected RemoteAssetsManager RemoteAssetsManager;
        protected LocalizationManager LocalizationManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected LocationManager LocationManager;
        protected ServerManager ServerManager;
        protected StageManager StageManager;
        protected DiContainer DiContainer;
        protected IAPManager IAPManager;
        
        /// <summary>
        /// Zenject calls this injection method. Every manager field used above is set here, so
        /// calling any method before injection finds those fields null. ServerManager is used in
        /// PostTournamentScore.
        /// </summary>
        [Inject]
        public void Construct
        (
            PlayerStateManager playerStateManager, 
            StageManager stageManager,
            GameSettingsManager gameSettingsManager,
            RemoteAssetsManager remoteAssetsManager,
            DiContainer diContainer,
            AnalyticsManager analyticsManager,
            // Dependency, do not remove
            ServerManager serverManager,
            LocalizationManager localizationManager,
            LocationManager locationManager,
            IAPManager iAPManager
            
        )
        {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            StageManager = stageManager;
            RemoteAssetsManager = remoteAssetsManager;
            DiContainer = diContainer;
            AnalyticsManager = analyticsManager;
            ServerManager = serverManager;
            LocalizationManager = localizationManager;
            LocationManager = locationManager;
            IAPManager = iAPManager;
        }
    }
}
