/*
 * Loads the destination event leaderboard from the server and fills pooled rows with the player's
 * nearby ranks, the top 3, the top 100 and, when enabled, friends, plus cards for the current and
 * next prize. Each time the popup is enabled, OnEnable resets its roots and calls Refresh. The
 * server callback EventLeaderboardComplete builds the lists and stores CurrentTierID, PlayerRank
 * and CurrentReward, which the close handler, the analytics call and ShowAllRewards read later. In
 * collect mode, closing runs a coroutine that grants the reward drops, opens each crate popup in
 * turn, shows the gold bar popup, marks the event's leaderboard complete and then hides the popup.
 * SetupForCollection is read in OnEnable, so the enabled roots reflect collect mode only if
 * SetupForCollect runs before the popup is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Popups;
using MelleVel.Extensions;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.Scenes.Game.Elements.UI.FriendsPrompts;
using MelleVel.Scenes.Game.Popups.DestinationEvent.Leaderboard;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.State;
using UnityEngine;
using UnityEngine.UI;
using Zenject;


namespace MelleVel.Scenes.Game.Popups.DestinationEvent
{
    /// <summary>
    /// Implements IFriendsPromptContainer so the empty-friends prompts set up in OnEnable can
    /// refresh, hide, disable or restore this popup through the Container methods at the end of the
    /// class.
    /// </summary>
    public class DestinationEventLeaderboardPopup : BaseDestinationEventLocalPopup, IFriendsPromptContainer
    {
        public RectTransform RootRewardsAvailable;
        public RectTransform RootNoRewardsAvailable;
        public DestinationEventLeaderboardRewardCard PresetEventLeaderboardRewardCard;
        /// <summary>
        /// Created lazily by RewardsPooler and swept before each leaderboard fill, so reward cards
        /// from an earlier load are not shown again.
        /// </summary>
        protected ComponentPooler mRewardsPooler;
        
        public RectTransform Top3ListContainer;
        public RectTransform Top100ListContainer;
        public RectTransform FriendsListContainer;
        public MyLeaderboardLargeItem PresetMyLeaderboardLargeItem;
        public LeaderboardLargeItem PresetTopListItem;
        /// <summary>
        /// One pool serves the top 3, top 100 and friends containers, so all three lists share its
        /// objects and are swept together.
        /// </summary>
        protected ComponentPooler mLargeItemsPooler;

        public RectTransform PlayerRankContainer;
        public MyLeaderboardSmallItem PresetMyLeaderboardSmallItem;
        public LeaderboardSmallItem PresetLeaderboardSmallItem;

        protected ComponentPooler mSmallItemsPooler;
        
        public GameObject RootContent;
        public GameObject RootLoading;
        public GameObject RootError;

        public RectTransform MyRankTab;
        public GameObject RootMyRank;
        public RectTransform Top100Tab;
        public GameObject RootTop100;

        /// <summary>
        /// Null until HasFriendsEnabled is first read. After that the cached answer is used, so
        /// later changes to the settings or to FriendsTab are not picked up.
        /// </summary>
        protected bool? mHasFriendsEnabled;
        public RectTransform FriendsTab;
        public GameObject RootFriends;

        public TMPro.TextMeshProUGUI[] TextPlayersCount;

        public string TextPlayerCountDefault;

        public GameObject[] RootsCollectRewards;
        public GameObject[] RootsLeaderboards;
        public EmptyFriendsPrompt[] ComponentsFriendsPrompt;
        public GameObject[] RootsFriendsListEmpty;
        public GameObject[] RootsFriendsList;
        
        public ScreenshotShareButton ShareButton;

        public GameObject[] RootsRewardingProgress;
        public Transform[] ExcludeScreenshot;

        /// <summary>
        /// Copied from the event state on each successful load; ShowAllRewards does nothing while
        /// this is null or empty.
        /// </summary>
        protected string CurrentTierID;
        protected int PlayerRank;
        /// <summary>
        /// True only after SetupForCollect. It switches the popup between claiming rewards and
        /// browsing the leaderboard.
        /// </summary>
        protected bool SetupForCollection;
        /// <summary>
        /// Cleared when a request starts and set when it succeeds; in collect mode a close click is
        /// ignored until this is true.
        /// </summary>
        protected bool EventLeaderboardLoaded;
        protected GoalTournamentReward CurrentReward;

        /// <summary>
        /// Crate counts by skin, built up while rewards are granted and then opened one popup at a
        /// time.
        /// </summary>
        protected Dictionary<CrateSkinType, int> RewardsCrates = new Dictionary<CrateSkinType, int>();
        protected int RewardsGoldBar;

        /// <summary>
        /// Set when the reward coroutine starts, so any later close click takes the ManualHide
        /// branch and cannot start a second grant.
        /// </summary>
        protected bool RewardedInProgress = false;

        public RectTransform RootViewAll;
        public RectTransform RootViewAllList;
        public DestinationEventLeaderboardRewardCard PresetViewAllPrice;

        protected ComponentPooler mAllRewardsPooler;
        public GameObject RootViewAllButton;
        
        protected DestinationEventManager DestinationEventManager;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;   
        protected AnalyticsManager AnalyticsManager;
        protected AssetResources AssetResources;
        
        protected ServerManager ServerManager;
        protected DiContainer DiContainer;
        protected GameScene  GameScene;
      
        /// <summary>
        /// Zenject calls this to inject the managers, the container used by the poolers and the
        /// game scene.
        /// </summary>
        [Inject]
        public void Construct(DestinationEventManager destinationEventManager,GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, AssetResources AssetResources, ServerManager serverManager, DiContainer diContainer, GameScene gameScene)
        {
            DestinationEventManager = destinationEventManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            this.AssetResources = AssetResources;
            AnalyticsManager = analyticsManager;
            this.ServerManager = serverManager;
            DiContainer = diContainer;
            GameScene = gameScene;
        }


        public override InventoryFlag HasInventory
        {
            // Reports local crate opening as inventory only in collect mode, since that is when
            // crates are granted from this popup.
            get { return SetupForCollection ? InventoryFlag.CrateOpenLocal : InventoryFlag.None; }
        }

        public override GrowLocationState InventoryState
        {
            get { return this.PlayerStateManager.State; }
        }

        public ComponentPooler RewardsPooler
        {
            get
            {
                // The pool starts with 2 cards, enough for the current and next prize that a
                // single load can show.
                if (this.mRewardsPooler == null)
                {
                    this.mRewardsPooler =
                        ComponentPooler.Create<DestinationEventLeaderboardRewardCard>(DiContainer, RootRewardsAvailable,
                            PresetEventLeaderboardRewardCard, 2);
                }

                return this.mRewardsPooler;
            }
        }

        protected ComponentPooler LargeItemsPooler
        {
            get
            {
                if (this.mLargeItemsPooler == null)
                {
                    // Starts with 105 pooled rows of the other-player type. The top 3, up to 100
                    // top rows and the friends rows are all drawn from this pool.
                    List<IComponentPoolerParameter> poolingData = new List<IComponentPoolerParameter>()
                    {
                        new ComponentPoolerParameter<LeaderboardLargeItem>(35 + 35 + 35, PresetTopListItem)
                    };

                    // The player's own large row type is pooled only when its preset is assigned;
                    // without it, CreateItem uses the other-player type for every row.
                    if (HasMyLeaderboardLargeItem)
                    {
                        poolingData.Add(new ComponentPoolerParameter<MyLeaderboardLargeItem>(3, PresetMyLeaderboardLargeItem));
                    }

                    // Unassigned containers are dropped, so a layout without a friends list still
                    // builds the pool.
                    List<Transform> containers = new List<Transform>() { Top3ListContainer, Top100ListContainer, FriendsListContainer }.Where(x => x != null).ToList();
                    
                    this.mLargeItemsPooler = ComponentPooler.Create(DiContainer, poolingData, containers);
                }

                return this.mLargeItemsPooler;
            }
        }

        public bool HasMyLeaderboardLargeItem
        {
            get { return PresetMyLeaderboardLargeItem != null; }
        }

        protected ComponentPooler SmallItemsPooler
        {
            get
            {
                if (this.mSmallItemsPooler == null)
                {
                    // Starts with 3 pooled rows for other players and, if the preset exists, 1 row
                    // for the player, all under PlayerRankContainer.
                    var poolingData = new List<IComponentPoolerParameter>()
                    {
                        new ComponentPoolerParameter<LeaderboardSmallItem>(3, PresetLeaderboardSmallItem)
                    };

                    if (HasMyLeaderboardSmallItem)
                    {
                        poolingData.Add(new ComponentPoolerParameter<MyLeaderboardSmallItem>(1, PresetMyLeaderboardSmallItem));
                    }
                    
                    this.mSmallItemsPooler = ComponentPooler.Create(DiContainer, poolingData, new List<Transform>() { PlayerRankContainer });
                }

                return this.mSmallItemsPooler;
            }
        }

        public bool HasMyLeaderboardSmallItem
        {
            get { return PresetMyLeaderboardSmallItem != null; }
        }

        public bool HasFriendsEnabled
        {
            get
            {
                if(mHasFriendsEnabled.HasValue == false)
                {
                    // Friends count as enabled only when the location defaults do not hide event
                    // friends and the popup has a friends tab.
                    mHasFriendsEnabled = GameSettingsManager.CurrentLocationDefaults.HideEventFriends == false && FriendsTab != null;
                }

                return mHasFriendsEnabled.Value;
            }
        }


        /// <summary>
        /// Runs the base Setup, hides the leaderboard roots and switches to collect mode. It
        /// returns this so the call can be chained.
        /// </summary>
        public DestinationEventLeaderboardPopup SetupForCollect(DestinationEventSetting EventSetting)
        {
            this.Setup(EventSetting);

            RootsLeaderboards.SetActiveOptimized(false);
            
            this.SetupForCollection = true;

            return this;
        }

        public void OnMyRankClicked()
        {
            ShowTab(RootMyRank);
        }

        public void OnTop100Clicked()
        {
            ShowTab(RootTop100);
        }

        public void OnFriendsClicked()
        {
            ShowTab(RootFriends);
        }

        /// <summary>
        /// Shows only the selected tab root, scales that tab button to 1.2 and moves it last among
        /// its siblings so it draws over the other tabs.
        /// </summary>
        protected void ShowTab(GameObject Container)
        {
            bool show_my = Container == RootMyRank;
            bool show_top100 = Container == RootTop100;

            RootMyRank.SetActiveOptimized(show_my);
            RootTop100.SetActiveOptimized(show_top100);

            MyRankTab.localScale = show_my ? Vector3.one * 1.2f : Vector3.one;
            Top100Tab.localScale = show_top100 ? Vector3.one * 1.2f : Vector3.one;

            if (show_my) MyRankTab.transform.SetAsLastSibling();
            if (show_top100) Top100Tab.transform.SetAsLastSibling();

            // The friends root and tab are touched only when friends are enabled. The friends tab
            // object is then shown or hidden to match that flag.
            if (this.HasFriendsEnabled)
            {
                bool show_friends = Container == RootFriends;
                RootFriends.SetActiveOptimized(show_friends);
                FriendsTab.localScale = show_friends ? Vector3.one * 1.2f : Vector3.one;
                if (show_friends) FriendsTab.transform.SetAsLastSibling();
            }

            FriendsTab.SetActiveOptimized(HasFriendsEnabled);
        }

        /// <summary>
        /// Makes exactly one of content, loading and error visible; any other argument hides all
        /// three.
        /// </summary>
        protected void ShowContainer(GameObject Container)
        {
            bool show_content = Container == RootContent;
            bool show_loading = Container == RootLoading;
            bool show_error = Container == RootError;

            RootContent.SetActiveOptimized(show_content);
            RootLoading.SetActiveOptimized(show_loading);
            RootError.SetActiveOptimized(show_error);
        }

        /// <summary>
        /// Hides the reward progress roots, shows either the collect roots or the leaderboard
        /// roots, hides the card preset and hands this popup to every friends prompt. It then opens
        /// the My Rank tab and starts a server load.
        /// </summary>
        public void OnEnable()
        {
            RootsRewardingProgress.SetActiveOptimized(false);
            RootsCollectRewards.SetActiveOptimized(SetupForCollection);
            RootsLeaderboards.SetActiveOptimized(!SetupForCollection);

            PresetEventLeaderboardRewardCard.SetActiveOptimized(false);

            ComponentsFriendsPrompt.ForEach(Component=>Component.Setup(this));

            ShowTab(RootMyRank);

            this.Refresh();
        }

        /// <summary>
        /// Marks data as not loaded and shows the loading view until one of the two callbacks runs.
        /// The request carries the current EventSetting.
        /// </summary>
        public void Refresh()
        {
            this.EventLeaderboardLoaded = false;
            
            ShareButton.SetActiveOptimized(false);
            ShowContainer(RootLoading);

            ServerManager.Create<EventLeaderboard, EventLeaderboardResponse>()
                .SetEventSetting(this.EventSetting)
                .Call(EventLeaderboardComplete, EventLeaderboardFailed);
        }

        protected void EventLeaderboardComplete(EventLeaderboard Request, EventLeaderboardResponse Response)
        {
            // A destroyed Unity object compares equal to null, so a reply that arrives after the
            // popup is destroyed is dropped here.
            if (this == null)
                return;
            
            if (this.gameObject == null)
                return;

            this.EventLeaderboardLoaded = true;

            // All three pools are cleared before refilling, so a repeated Refresh replaces the
            // rows instead of adding to them.
            this.LargeItemsPooler.Sweep();
            this.SmallItemsPooler.Sweep();
            this.RewardsPooler.Sweep();


            // Builds a short window around the player. With neighbours on both sides, only the
            // first of each list is kept: Before [A,B] and After [C,D] give [A, Player, C]. With
            // one side empty, the other side is kept whole: Before [A,B] and no After give [A, B,
            // Player].
            if (Response.Player != null)
            {
                List<EventLeaderboardItem> PlayerBox = new List<EventLeaderboardItem>();

                if (Response.Before.Count > 0)
                {
                    if (Response.After.Count > 0)
                    {
                        PlayerBox.Add(Response.Before.FirstOrDefault());
                    }
                    else
                    {
                        PlayerBox.AddRange(Response.Before);
                    }
                    
                }

                PlayerBox.Add(Response.Player);

                if (Response.After.Count > 0)
                {
                    if (Response.Before.Count > 0)
                    {
                        PlayerBox.Add(Response.After.FirstOrDefault());
                    }
                    else
                    {
                        PlayerBox.AddRange(Response.After);
                    }
                }

                // Drops null entries, for example a null first element taken from Before or After,
                // before the rows are created.
                PlayerBox = PlayerBox.Where(x => x != null).ToList();

                CreateItem<LeaderboardSmallItem, MyLeaderboardSmallItem>
                (
                    HasMyLeaderboardSmallItem,
                    this.SmallItemsPooler,
                    this.PlayerRankContainer,
                    PlayerBox
                );
            }
            
            LargeItemsPooler.Sweep();
            // Top3 and Top100 both read from the start of Response.List, so the first three
            // entries appear in both containers.
            List<EventLeaderboardItem> Top3 = Response.List.Take(3).ToList();
            if (Top3.Count > 0)
            {
                CreateItem<LeaderboardLargeItem, MyLeaderboardLargeItem>(HasMyLeaderboardLargeItem,LargeItemsPooler, Top3ListContainer, Top3);
            }


            #region Setup Top 100 list

            List<EventLeaderboardItem> Top100 = Response.List.Take(100).ToList();
            CreateItem<LeaderboardLargeItem, MyLeaderboardLargeItem>(HasMyLeaderboardLargeItem, LargeItemsPooler, Top100ListContainer, Top100);

            #endregion

            #region Setup Friends List

            if (HasFriendsEnabled)
            {
                // Friends rows use the same large pool and prefabs; the empty state or the list is
                // shown depending on whether any friends came back.
                CreateItem<LeaderboardLargeItem, MyLeaderboardLargeItem>(HasMyLeaderboardLargeItem, LargeItemsPooler, FriendsListContainer, Response.Friends);

                bool has_friends = Response.Friends.Count > 0;
                
                RootsFriendsListEmpty.SetActiveOptimized(!has_friends);
                RootsFriendsList.SetActiveOptimized(has_friends);
            }
            else
            {
                // With friends disabled, both the empty state and the list stay hidden.
                RootsFriendsListEmpty.SetActiveOptimized(false);
                RootsFriendsList.SetActiveOptimized(false);
            }

            #endregion

            // The localized template's {players} placeholder is replaced with the server's total
            // player count.
            string totalPlayers = LocalizationManager.Resolve(TextPlayerCountDefault).Replace("{players}", Response.TotalPlayers.ToString(true));
            TextPlayersCount.SetLocalText(totalPlayers);

            this.CurrentTierID = this.EventSetting.EventState.CurrentPlayerTierID;
            // A reward section is shown only when the response contains the player, meaning the
            // player is ranked in this event.
            RootRewardsAvailable.SetActiveOptimized(Response.Player != null);
            RootNoRewardsAvailable.SetActiveOptimized(Response.Player == null);
           
            
            if (Response.Player != null)
            {
                // Rewards are looked up by the stored tier and the player's rank; CurrentReward is
                // kept for the close flow and analytics.
                this.CurrentReward = DestinationEventManager.GetRewardByTierIdAndRank(this.CurrentTierID, (Response.Player.Rank));
                GoalTournamentReward NextReward = DestinationEventManager.GetNextRewardByRank(CurrentTierID, Response.Player.Rank);
                this.PlayerRank = (Response.Player.Rank);

                if (CurrentReward != null)
                {
                    RewardsPooler.CreateObject<DestinationEventLeaderboardRewardCard>(Component =>
                    {
                        Component.Initialize("[#Tournament.CurrentPrize]", CurrentReward);
                    });
                }

                // The next-prize card appears only when browsing; collect mode shows just the
                // prize being claimed.
                if (!SetupForCollection)
                {
                    if (NextReward != null)
                    {
                        RewardsPooler.CreateObject<DestinationEventLeaderboardRewardCard>(Component =>
                        {
                            Component.Initialize("[#Tournament.NextPrize]", NextReward);
                        });
                    }
                }
            }

            ShareButton.SetActiveOptimized(false);

            ShowContainer(RootContent);

            if (SetupForCollection)
            {
                // In collect mode these roots are set again, now by whether a reward exists for
                // the rank, so a ranked player with no reward sees the no-rewards view.
                RootsCollectRewards.SetActiveOptimized(CurrentReward != null);
                RootRewardsAvailable.SetActiveOptimized(CurrentReward != null);
                RootNoRewardsAvailable.SetActiveOptimized(CurrentReward == null);
            }
            else
            {
                // A share screenshot is captured only in browse mode, after the content view is
                // visible.
                this.CaptureScreenshot();
            }
            
            this.RootViewAllButton.SetActiveOptimized(!SetupForCollection);
        }

        /// <summary>
        /// Captures the screen without the ExcludeScreenshot transforms, passing the parent canvas.
        /// OnCaptureComplete then enables sharing.
        /// </summary>
        protected void CaptureScreenshot()
        {
            if (ShareButton != null)
            {
                GameScene.CaptureController.CaptureScreen(OnCaptureComplete, ExcludeScreenshot, new Canvas[] {gameObject.GetComponentInParent<Canvas>() });
            }
        }
        
        /// <summary>
        /// Keeps the order of Data. When the player's own prefab exists, the row with
        /// IsCurrentPlayer uses TMyPlayer and every other row uses TOtherPlayers; otherwise all
        /// rows use TOtherPlayers.
        /// </summary>
        protected void CreateItem<TOtherPlayers, TMyPlayer>(bool HasMultiplePrefabs, ComponentPooler Pooler, Transform Container, List<EventLeaderboardItem> Data)
        where TOtherPlayers : BaseLeaderboardItem
        where TMyPlayer : BaseLeaderboardItem
        {
            if (!HasMultiplePrefabs)
            {
                CreateItem<TOtherPlayers>(Pooler, Container, Data);
                return;
            }
            
            Data.ForEach(Item =>
            {
                if (!Item.IsCurrentPlayer)
                {
                    Pooler.CreateObject<TOtherPlayers>(Container, Component =>
                    {
                        Component.Setup(Item);
                    });
                }
                else
                {
                    Pooler.CreateObject<TMyPlayer>(Container, Component =>
                    {
                        Component.Setup(Item);
                    });
                }
            });
        }

        protected void CreateItem<T>(ComponentPooler Pooler, Transform Container, List<EventLeaderboardItem> Data)
        where T : BaseLeaderboardItem
        {
            Data.ForEach(Item =>
            {
                Pooler.CreateObject<T>(Container, Component =>
                {
                    Component.Setup(Item);
                });
            });
        }

        /// <summary>
        /// Shows the error view. The request is sent again when OnEnable or a friends prompt calls
        /// Refresh.
        /// </summary>
        protected void EventLeaderboardFailed(ServerError Error)
        {
            ShowContainer(RootError);
        }

        /// <summary>
        /// The share button appears only for a non-null sprite and is wired to hide this popup.
        /// </summary>
        protected void OnCaptureComplete(Sprite processedSprite)
        {
            if (ShareButton != null && processedSprite != null)
            {
                ShareButton.Setup(processedSprite, true, ManualHide);
                ShareButton.SetActiveOptimized(true);
            }
        }

        public void OnCloseClicked()
        {
            // In collect mode, clicks before the leaderboard has loaded do nothing. The first
            // click after loading logs analytics and starts the reward grant. Any other case
            // simply hides the popup.
            if (SetupForCollection && !RewardedInProgress)
            {
                if (!EventLeaderboardLoaded) return;

                this.SendAmplitudeEvent();

                StartCoroutine(DORewardPlayerAsync());
            }
            else
            {
                ManualHide();
            }
        }

        /// <summary>
        /// Logs event id, nickname and rank. When a reward exists, it also logs each of the four
        /// drop slots, keyed by slot number and drop type, with its quantity.
        /// </summary>
        protected void SendAmplitudeEvent()
        {
            Dictionary<string, object> eventProperties = new Dictionary<string, object>();
            eventProperties.Add("EventId", EventSetting.EventID);
            eventProperties.Add("Nickname", PlayerStateManager.State.Nickname);
            eventProperties.Add("Rank", PlayerRank);

            if (CurrentReward != null)
            {
                eventProperties.Add("1_Reward_" + CurrentReward.DropType1, CurrentReward.DropQuantity1);
                eventProperties.Add("2_Reward_" + CurrentReward.DropType2, CurrentReward.DropQuantity2);
                eventProperties.Add("3_Reward_" + CurrentReward.DropType3, CurrentReward.DropQuantity3);
                eventProperties.Add("4_Reward_" + CurrentReward.DropType4, CurrentReward.DropQuantity4);
            }

            AnalyticsManager.SendEvent("Event Leaderboard Collect", eventProperties);
        }

       /// <summary>
       /// Pauses player state saving for the whole grant and disposes the lock only after the popup
       /// is hidden. Gems, jars and gold jars are granted at once with an animation. Crates and
       /// credits are first added up, then shown through their own popups, which run one after
       /// another.
       /// </summary>
       protected IEnumerator DORewardPlayerAsync()
        {
            IDisposable SaveLock = PlayerStateManager.PlayerStateSaveManager.Pause();

            FlyingCoinsController Doober = GameScene.ControllerSettings.FlyingCoinController;
            DooperParameters DooberParameters = new DooperParameters
            {
                StartPosition = (Vector2)GameScene.LayoutReferences.CenterScreenPosition,
                Count = 3
            };
            
            RewardedInProgress = true;

            // The popup content and share button are hidden and the progress roots shown before
            // any reward is given.
            Container.SetActiveOptimized(false);
            ShareButton.SetActiveOptimized(false);

            RootsRewardingProgress.SetActiveOptimized(true);

            // Waits one frame end so the hidden content and the progress view are drawn before the
            // first animation.
            yield return new WaitForEndOfFrame();

            if (CurrentReward != null)
            {
                var RewardDropsOrdered = CurrentReward.RewardDropsOrdered;
                for (int iIndex = 0; iIndex < RewardDropsOrdered.Count; iIndex++)
                {
                    var Reward = RewardDropsOrdered[iIndex];
                    switch (Reward.RewardType)
                    {
                        case GoalTournamentRewardType.Gems:
                            PlayerStateManager.AddGems(Reward.Quantity,false, true);
                            Doober.DOAnimateGem(DooberParameters);
                            yield return new WaitForSeconds(0.2f);
                            break;
                        case GoalTournamentRewardType.Jars:
                            // Quantities are doubles rounded with Mathf.RoundToInt: 2.6 gives 3,
                            // and a halfway 2.5 gives the even 2.
                            PlayerStateManager.AddJar(Mathf.RoundToInt((float) Reward.Quantity),
                                PlayerStateManager.State);
                            Doober.DOAnimateJarDrop(DooberParameters);
                            yield return new WaitForSeconds(0.2f);
                            break;
                        case GoalTournamentRewardType.GoldJar:
                            // Gold jars have no delay after their animation, unlike gems and jars,
                            // which wait 0.2 seconds each.
                            int NoOfJars = Mathf.RoundToInt((float) Reward.Quantity);

                            GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(DooberParameters);
                            PlayerStateManager.AddGoldJar(NoOfJars, this.PlayerStateManager.State);
                            break;

                        case GoalTournamentRewardType.WoodCrate:
                            this.AddRewardCrate(CrateSkinType.Wood, Reward.Quantity);
                            break;
                        case GoalTournamentRewardType.SilverCrate:
                            this.AddRewardCrate(CrateSkinType.Silver, Reward.Quantity);
                            break;
                        case GoalTournamentRewardType.BronzeCrate:
                            this.AddRewardCrate(CrateSkinType.Bronze, Reward.Quantity);
                            break;
                        case GoalTournamentRewardType.GoldCrate:
                            this.AddRewardCrate(CrateSkinType.Gold, Reward.Quantity);
                            break;
                        case GoalTournamentRewardType.Credit:
                            int NoOfGoldBars = Mathf.RoundToInt((float) Reward.Quantity);
                            // Credits are summed as gold bars and shown together in one popup
                            // after all crates.
                            this.RewardsGoldBar += NoOfGoldBars;
                            break;
                    }
                }

                // Waits 0.1 seconds per crate before opening them: 3 wood plus 2 gold crates wait
                // 0.5 seconds.
                float RewardCounts = RewardsCrates.Sum(x => x.Value);
                GamePopupManager PopupManager = GameScene.ControllerSettings.PopupManager;
                
                yield return new WaitForSeconds(RewardCounts * 0.1f);
                foreach (var CrateItem in RewardsCrates)
                {
                    // The crate setting is looked up once per skin and reused for every crate of
                    // that skin.
                    CrateSetting crateSetting = GameSettingsManager.Instance.Setting.Crates.FindByType(CrateItem.Key);

                    for (var iIndex = 0; iIndex < CrateItem.Value; iIndex++)
                    {
                        PopupManager.CrateOpenPopup.OpenCrate(crateSetting, true,false,this.PlayerStateManager.State);
                        yield return new WaitForEndOfFrame();
                        // Each crate popup must close before the next one opens; yield return true
                        // waits one frame per check.
                        while (PopupManager.CrateOpenPopup.IsActiveInHierarchy)
                        {
                            yield return true;
                        }
                    }
                }
                
                // This option is set on the gold bar popup even when no gold bars are shown.
                PopupManager.GoldBarRewardPopup.SetHidePreviousPopupOnShow(false);
                
                if (RewardsGoldBar > 0)
                {
                    yield return new WaitForSeconds(0.1f);
                    PopupManager.GoldBarRewardPopup.Show(RewardsGoldBar, true, GoldBarEarnedFrom.EventLeaderboardRewards);
                    
                    // Holds the coroutine until the gold bar popup closes, so the leaderboard is
                    // not hidden beneath it.
                    while (PopupManager.GoldBarRewardPopup.IsActiveInHierarchy)
                    {
                        yield return true;
                    }
                }
            }

            // Set whether or not a reward existed, so a player without a prize also finishes the
            // event leaderboard.
            EventSetting.EventState.EventLeaderboardComplete = true;

            yield return new WaitForEndOfFrame();
            ManualHide();
            SaveLock.SafeDispose();
        }

        protected void AddRewardCrate(CrateSkinType pCrateSkinType, double pCount)
        {
            // Rounds the count and adds it to any count already stored for that skin: Wood drops
            // of 1 and 2 give Wood = 3.
            int count = Mathf.RoundToInt((float)pCount);

            if (this.RewardsCrates.ContainsKey(pCrateSkinType))
            {
                this.RewardsCrates[pCrateSkinType] += count;
            }
            else
            {
                this.RewardsCrates.Add(pCrateSkinType, count);
            }
        }

        public ComponentPooler AllRewardsPooler
        {
            get
            {
                if (mAllRewardsPooler == null)
                {
                    // The view-all pool starts with 20 cards under RootViewAllList.
                    mAllRewardsPooler = ComponentPooler.Create<DestinationEventLeaderboardRewardCard>(DiContainer, RootViewAllList,
                        PresetViewAllPrice, 20);
                }

                return mAllRewardsPooler;
            }
        }

        public void ShowAllRewards()
        {
            // No tier is known until a load succeeds, so the view-all list stays closed before
            // that.
            if (string.IsNullOrEmpty(CurrentTierID))
            {
                return;
            }
            
            AllRewardsPooler.Sweep();
            
            // Lists every reward row in the settings for the current tier, in settings order,
            // after sweeping the previous cards.
            GameSettingsManager.Setting.DestinationLeaderboardRewards.Where(x => x.TierId == CurrentTierID).ToList()
                .ForEach(Item =>
                {
                    AllRewardsPooler.CreateObject<DestinationEventLeaderboardRewardCard>(component =>
                    {
                        component.Initialize(Item);
                    });
                });
            
            RootViewAll.SetActiveOptimized(true);
        }

        public void HideAllRewards()
        {
            RootViewAll.SetActiveOptimized(false);
        }

        /// <summary>
        /// The four Container methods let a friends prompt reload the leaderboard, close the popup
        /// or lock and unlock its buttons.
        /// </summary>
        public void ContainerRefresh()
        {
            this.Refresh();
        }

        public void ContainerHide()
        {
            ManualHide();
        }

        public void ContainerDisableControls()
        {
            DisableButtons();
        }

        public void ContainerRestoreControls()
        {
            RestoreButtons();
        }
    }
}
