/*
 * Holds the player's runtime game state and applies every change to it: money, seed cash, gems,
 * metacurrency, jars, crates, cards, harvests and the passing of time. It is a Zenject-injected
 * MonoBehaviour singleton: Awake publishes Instance, and LoadPlayerState hands over the
 * PlayerState, after which State stops throwing and OnStateLoaded requests prefabs and raises the
 * game-state-loaded event. Most operations act on CurrentLocationState, which LocationManager
 * resolves to the main farm, a visited boulder or a visited event. Elapsed time enters through
 * AddSeconds, which uses SplitTime to cut it into boost segments, advances each plot, then ticks
 * the market, boosts, goal slots and other managers; SyncLocationTime feeds it from the server
 * clock. Internet reachability and screen orientation are also polled into static reactive
 * properties for the UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;
using ModestTree;
using MelleVel.Achievement;
using MelleVel.Base;
using MelleVel.Boulder.Setting;
using MelleVel.Boulder.State;
using MelleVel.DataTypes;
using MelleVel.Dependency;
using MelleVel.DestinationEvent;
using MelleVel.Exceptions;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.FreeCrate;
using MelleVel.Friends;
using MelleVel.GameTime;
using MelleVel.GoalTournament;
using MelleVel.GrowGoal;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Settings;
using MelleVel.ItemDecoration.State;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Persisting;
using MelleVel.Persisting.Base;
using MelleVel.RemoteAssets;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers.Harvest;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.Doopers.States;
using MelleVel.Scenes.Game.Popups.CrateOpen;
using MelleVel.Scenes.Game.Popups.IdleIncome;
using MelleVel.Scenes.Prestige;
using MelleVel.Server;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Cards;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Sound;
using MelleVel.SpecialOffers;
using MelleVel.State.Bonus;
using MelleVel.State.Elements;
using MelleVel.State.Helpers;
using MelleVel.Subscription;

namespace MelleVel.State
{
    public class PlayerStateManager : BasePersistingSubManager
    {
        #region Static
        /// <summary>
        /// Cached parse of State.StartVersion, filled lazily by the StartVersion getter. It stays
        /// null until a loaded state has a non-empty value.
        /// </summary>
        public System.Version mStartVersion;

        //State in JSON
        protected PlayerStateMeta mStateMeta;
        /// <summary>
        /// Filled lazily by the FriendsState getter, either from the "FriendsData" PlayerPrefs JSON
        /// or as a fresh instance.
        /// </summary>
        protected FriendsState mFriendsState;
		/// <summary>
		/// Null until LoadPlayerState runs. IsStateLoaded tests its nullness, and the State getter
		/// throws while it is null.
		/// </summary>
		protected PlayerState mState;
        
        //Processors
        protected GatchaManager mGatchaManager;
        /// <summary>
        /// Created on first access of the PlayerStateSaveManager property, which also calls
        /// Initialize on it once.
        /// </summary>
        protected PlayerStateSaveManager mPlayerStateSaveManager;

        //Reactive Properties
        protected ReactiveBool mIsPaused;

        /// <summary>
        /// Seconds handed to AddSeconds before any state was loaded. The first AddSeconds call
        /// after loading adds them on top of its own seconds and resets this to 0.
        /// </summary>
        protected double SecondsPassedWithoutState = 0;
        #endregion

        #region Internet Connection
        /// <summary>
        /// Static and created lazily from the current reachability. Update pushes later changes
        /// into it.
        /// </summary>
        protected static BoolReactiveProperty mIsConnectedToInternetReactive;

        /// <summary>
        /// Whole seconds since startup (ceiled) after which the cached reachability is read again
        /// from Application.internetReachability.
        /// </summary>
        private static int InternetReachabilityExpireTime;
        /// <summary>
        /// Null until InternetReachability is first read, which forces that first read to query
        /// Unity.
        /// </summary>
        private static NetworkReachability? mInternetReachability;

        /// <summary>
        /// Static and created lazily by ScreenOrientation. Update writes new orientations into it.
        /// </summary>
        protected static ReactiveProperty<ScreenOrientation> mScreenOrientation;

        /// <summary>
        /// Reachability seen on the previous Update. It stays null until the first Update, so the
        /// first frame only seeds it and raises no change.
        /// </summary>
        public bool? IsConnectedToInternetCache;
        protected static bool? isJailBroken;
        #endregion

        /// <summary>
        /// Backing field for HarvestUiLock, created on first access with false.
        /// </summary>
        protected ReactiveBool mHarvestUiLock;

        #region Injections
        /// <summary>
        /// Handle of the crate-processing coroutine that is running, so UseCrateInventory can stop
        /// it before it starts a new one.
        /// </summary>
        protected Coroutine UseCrateInventoryCoroutine;

        protected DiContainer DiContainer;
        protected GameSettingsManager GameSettingsManager;
        protected StageManager StageManager;
        protected LocalizationManager LocalizationManager;
        protected SoundManager SoundManager;
        protected FacebookManager FacebookManager;
        protected AnalyticsManager AnalyticsManager;
        protected ServerManager ServerManager;
        protected GoalTournamentManager GoalTournamentManager;
        protected DestinationEventManager DestinationEventManager;
        protected AchievementManager AchievementManager;
        protected AdsManager AdsManager;
        protected GameEventManager GameEventManager;
        protected FreeCrateCardManager FreeCrateCardManager;
        protected ItemDecorationManager ItemDecorationManager;
        protected LocationManager LocationManager;
        protected DependencyManager DependencyManager;
        protected TimeManager TimeManager;
        protected RemoteAssetsManager RemoteAssetsManager;
        protected SubscriptionManager SubscriptionManager;
        protected ITrackLocationIndependentTime[] LocationIndependentTimeManagers;

        /// <summary>
        /// Zenject calls this injection method and passes every dependency. It only stores the
        /// references. The ITrackLocationIndependentTime array is what SyncIndependentTime later
        /// forwards clock deltas to.
        /// </summary>
        [Inject]
        public void Construct(
            GameSettingsManager gameSettingsManager, //Contains the current EnvironmentSettings, which the configuration.
            StageManager stageManager, //Contains the Current loaded scene
            LocalizationManager localizationManager, //Contains the current Localization Settings
            SoundManager soundManager, //AudioManager
            FacebookManager facebookManager, //Contains the current facebook manager
            AnalyticsManager analyticsManager, //Holds the current analytics service
            ServerManager serverManager, //Holds the current server manager
            GoalTournamentManager goalTournamentManager, //Holds the current Goal Tournament Manager
            DiContainer diContainer,
            DestinationEventManager destinationEventManager,
            AchievementManager achievementManager,
            ItemDecorationManager itemDecorationManager,
            AdsManager adsManager,
            GameEventManager gameEventManager,
            FreeCrateCardManager freeCrateCardManager,
            LocationManager locationManager,
            DependencyManager dependencyManager,
            TimeManager timeManager,
            RemoteAssetsManager remoteAssetsManager,
            SubscriptionManager subscriptionManager,
            ITrackLocationIndependentTime[] LocationIndependentTimeManagers
        ) {
            GameSettingsManager = gameSettingsManager;
            StageManager = stageManager;
            LocalizationManager = localizationManager;
            SoundManager = soundManager;
            FacebookManager = facebookManager;
            AnalyticsManager = analyticsManager;
            DiContainer = diContainer;
            ServerManager = serverManager;
            GoalTournamentManager = goalTournamentManager;
            DestinationEventManager = destinationEventManager;
            AchievementManager = achievementManager;
            ItemDecorationManager = itemDecorationManager;
            AdsManager = adsManager;
            GameEventManager = gameEventManager;
            FreeCrateCardManager = freeCrateCardManager;
            LocationManager = locationManager;
            DependencyManager = dependencyManager;
            TimeManager = timeManager;
            RemoteAssetsManager = remoteAssetsManager;
            SubscriptionManager = subscriptionManager;
            this.LocationIndependentTimeManagers = LocationIndependentTimeManagers;
        }
        #endregion

        #region BasePersistingSubManager
        public override int EventExecutionOrder
        {
            get { return 3; }
        }
        #endregion

        #region TOS
        public bool IsNewInstall { get; private set; }

        /// <summary>
        /// PlayerPrefs key "IsTermsAccepted" is the source of truth, and it reads as false when
        /// absent. When the location defaults disable terms, the getter reports true without
        /// reading or writing prefs. Otherwise each read also copies the value into State once a
        /// state is loaded.
        /// </summary>
        public bool TermsAccepted
        {
            get
            {
                if (GameSettingsManager.DefaultLocationDefaults.TermsDisabled)
                {
                    return true;
                }

                var Response = PlayerPrefs.GetInt("IsTermsAccepted", 0) == 1;
                if (IsStateLoaded)
                {
                    State.TermsAccepted = Response;
                }

                return Response;
            }
            // Writes to State only when one is loaded, but always to PlayerPrefs, so acceptance
            // recorded before loading is still picked up by the getter afterwards.
            set
            {
                if (IsStateLoaded)
                {
                    State.TermsAccepted = value;
                }

                PlayerPrefs.SetInt("IsTermsAccepted", (value) ? 1 : 0);
            }
        }
        #endregion

        /// <summary>
        /// Returns null before a state is loaded or while State.StartVersion is empty. The first
        /// successful parse is cached in mStartVersion and later changes to State.StartVersion are
        /// not re-read.
        /// </summary>
        public System.Version StartVersion
        {
            get
            {
                if (mStartVersion == null)
                {
                    if (IsStateLoaded && !String.IsNullOrEmpty(State.StartVersion))
                    {
                        mStartVersion = State.StartVersion.TryParseVersion();
                    }
                }
                return mStartVersion;
            }
        }
        
        /// <summary>
        /// A new array is built on every read, so a caller that changes its copy doesn't affect
        /// other callers.
        /// </summary>
        public static string[] UserGroups
        {
            get
            {
                var UserGroups = new[] { "A", "B", "C", "D" };
                return UserGroups;
            }
        }

        #region Setup Singleton
		public static PlayerStateManager Instance { get; protected set; }

		/// <summary>
		/// Publishes this component as the static Instance. It treats the install as new when
		/// StateMeta has no cached player ID (null or empty).
		/// </summary>
		private void Awake()
		{
			Instance = this;
		    IsNewInstall = string.IsNullOrEmpty(StateMeta.CachedPlayerID);
		}
		#endregion

        #region Foundational State Accessors
		/// <summary>
		/// Created on first access through DependencyManager and never null afterwards.
		/// </summary>
		public PlayerStateMeta StateMeta
		{
			get
			{
				if (mStateMeta == null)
				{
					mStateMeta = DependencyManager.Create<PlayerStateMeta>();
				}
				return mStateMeta;
			}
		}
        
        /// <summary>
        /// Reads the "FriendsData" JSON from PlayerPrefs only while no instance is cached. Any
        /// exception during the read or deserialization is swallowed, so a corrupt string, like an
        /// absent or empty one, falls back to a fresh FriendsState. Once cached, PlayerPrefs isn't
        /// consulted again.
        /// </summary>
        public FriendsState FriendsState
		{
			get
			{
				if (mFriendsState == null && PlayerPrefs.HasKey("FriendsData"))
				{
                    try
                    {
                        var FriendsDataJSON = PlayerPrefs.GetString("FriendsData");
                        if (!string.IsNullOrEmpty(FriendsDataJSON))
                        {
                            mFriendsState = DependencyManager.Deserialize<FriendsState>(FriendsDataJSON);
                        }
                    } catch
                    {
                    }
                }

                if (mFriendsState == null)
				{
					mFriendsState = DependencyManager.Create<FriendsState>();
				}
				return mFriendsState;
			}
		}

		/// <summary>
		/// Throws PlayerStateNotAvailableException until LoadPlayerState has run. SetPlayerID,
		/// GetPlayerID and AddStar depend on catching that exception.
		/// </summary>
		public PlayerState State
		{
			get
			{                
                if (!IsStateLoaded)
				{
					throw new PlayerStateNotAvailableException();
				}
				return mState;
			}
		}
        #endregion

        #region Loading State
		public bool IsStateLoaded
		{
			get
			{
				return mState != null;
			}
		}
       
        /// <summary>
        /// Replaces the current state and runs OnStateLoaded. Calling it again runs OnStateLoaded
        /// again, so SessionID is incremented once per call.
        /// </summary>
        public void LoadPlayerState(PlayerState State)
        {
            mState = State;
            OnStateLoaded();
        }
        #endregion

        #region When State Loaded
        /// <summary>
        /// Counts a new session, then collects location IDs from every boulder setting (without
        /// duplicates) and resolves each to a loaded location state. It gathers the remote prefab
        /// containers of unlocked businesses whose PrefabName is empty or equals the container, and
        /// requests each one that RemoteAssetsManager doesn't hold yet. Only after those requests
        /// does it force the main farm as location and trigger the game-state-loaded event.
        /// </summary>
        protected void OnStateLoaded() {
            State.SessionID++;
            //Fetch all the boulder prefabs
            var BoulderLocationIDs = GameSettingsManager.Setting.BoulderSettings.Select(x => x.LocationID).Distinct().ToList();
            // "Default" goes first so main-farm prefabs are requested before boulder ones. It
            // resolves through GetLocationState only when State.LocationID equals "Default";
            // locations that resolve to null are filtered out.
            BoulderLocationIDs.Insert(0, "Default");
            //Fetch all Boulder Prefabs for Business Setting
            List<string> LocationPrefabs = BoulderLocationIDs.Select(LocationID => GetLocationState(LocationID)).Where(LocationState => LocationState != null).SelectMany(LocationState => LocationState.UnlockedBusinessSettings).Where(BusinessSetting => string.IsNullOrEmpty(BusinessSetting.PrefabName) || BusinessSetting.PrefabName == BusinessSetting.RemotePrefabContainer).Select(x => x.RemotePrefabContainer).ToList();
            for (var Index = 0; Index < LocationPrefabs.Count; Index++)
            {
                var LocationPrefab = LocationPrefabs[Index];
                if (!RemoteAssetsManager.HasPrefab(LocationPrefab))
                {
                    // Both callbacks are empty, so success and failure of each request are ignored
                    // here and loading doesn't block the rest of OnStateLoaded.
                    RemoteAssetsManager.LoadPrefab(LocationPrefab, 30, (GameObject) => { },
                        (ID, Code, Message) => { }, null, null);
                }
            }

            LocationManager.ForceLocationToMainFarm();

            GameEventManager.Trigger_GameStateLoaded();
        }
		#endregion
        
        #region Shortcuts
        #region Location
		/// <summary>
		/// Throws before the state is loaded. A visited event takes precedence over a visited
		/// boulder, and with neither the main farm's "Default" ID is returned.
		/// </summary>
		public string CurrentLocationID
        {
            get
            {
                if (!IsStateLoaded)
                {
                    throw new UnityException("CurrentLocationID should be accessed before State is Loaded");
                }
                if (LocationManager.IsVisitingEvent) {
                    return LocationManager.VisitingEventSetting.LocationID;
                }
                if (LocationManager.IsVisitingBoulder) {
                    return LocationManager.VisitingBoulderSetting.LocationID;
                }
                return "Default";
            }
        }
        
		/// <summary>
		/// Uses the same precedence as CurrentLocationID: event state, then boulder state, else the
		/// PlayerState itself, which is also a GrowLocationState for the main farm.
		/// </summary>
		public GrowLocationState CurrentLocationState
        {
            get
            {
                if (!IsStateLoaded)
                {
                    throw new UnityException("State should be accessed before State is Loaded");
                }
                
	            if (LocationManager.IsVisitingEvent) {
		            return LocationManager.VisitingEventSetting.EventState;
	            }
	            if (LocationManager.IsVisitingBoulder) {
		            return LocationManager.VisitingBoulderSetting.BoulderState;
	            }
	            return State;
            }
        }

        /// <summary>
        /// Builds a new list on each read: the main farm first, then boulder states, then event
        /// states. Before loading it returns an empty list rather than throwing.
        /// </summary>
        public List<GrowLocationState> LocationStates {
            get {
                var LocationStates = new List<GrowLocationState>();
                if (IsStateLoaded) {
                    LocationStates.Add(State);
                    LocationStates.AddRange(State.BoulderState.States.Cast<GrowLocationState>());
                    LocationStates.AddRange(State.DestinationState.EventStates.Cast<GrowLocationState>());
                }
                return LocationStates;
            }
        }

        /// <summary>
        /// Returns null before loading or when nothing matches. The search order is main farm,
        /// boulders, events, so if the same ID appears in more than one group, the earlier group
        /// wins, as does the first match inside a group.
        /// </summary>
        public GrowLocationState GetLocationState(string LocationID) {
            if (!IsStateLoaded) {
                return null;
            }

			if (State.LocationID == LocationID) {
				return State;
			}
            
            var Boulder = State.BoulderState.States.Where(x => x.LocationID == LocationID).FirstOrDefault();
            if (Boulder != null) {
                return Boulder;
            }

            var Event = State.DestinationState.EventStates.Where(x => x.LocationID == LocationID).FirstOrDefault();
            if (Event != null) {
                return Event;
            };

            return null;
        }
        #endregion
        #endregion

        #region Processors
        /// <summary>
        /// Gatcha Manger, for inited gatcha calculations
        /// </summary>
        /// <value>The gatcha manager.</value>
        public GatchaManager GatchaManager
        {
            // Added on first access as a component on this GameObject through the DiContainer, so
            // its own injections are resolved.
            get
            {
                if (mGatchaManager == null)
                {
                    mGatchaManager = DiContainer.InstantiateComponent<GatchaManager>(gameObject);
                }
                return mGatchaManager;
            }
        }

        /// <summary>
        /// Main Save Manager Access
        /// </summary>
        /// <value>The player state save manager.</value>
        public PlayerStateSaveManager PlayerStateSaveManager
        {
            // Any access creates the component, including the save events raised from pause,
            // resume and quit. Initialize runs exactly once, right after creation.
            get
            {
                if (mPlayerStateSaveManager == null)
                {
                    mPlayerStateSaveManager = DiContainer.InstantiateComponent<PlayerStateSaveManager>(gameObject);
                    mPlayerStateSaveManager.Initialize();
                }
                return mPlayerStateSaveManager;
            }
        }
        #endregion

        #region Reactive Properties
		/// <summary>
		/// Created on first access with the value false.
		/// </summary>
		public ReactiveBool IsPaused
		{
			get
			{
                if (mIsPaused == null) {
                    mIsPaused = new ReactiveBool(false);
                }
				return mIsPaused;
			}
		}

        public PlayerStatePauseReason LastPausedReason { get; set; }
        /// <summary>
        /// Only inside GameScene does pausing mark IsPaused and raise the GamePaused save event; in
        /// other scenes nothing happens. OnGameResumed has no such check.
        /// </summary>
        public override void OnGamePaused()
        {
            if (StageManager.ActiveScene is GameScene)
            {
                IsPaused.Value = true;
                PlayerStateSaveManager.OnEvent(SaveMajorEvents.GamePaused);
            }
        }

        /// <summary>
        /// Raises the resume save event, retries the daily analytics, and then clears the pause
        /// flag through ContinueGame at the end of the frame instead of immediately.
        /// </summary>
        public override void OnGameResumed()
        {
			PlayerStateSaveManager.OnEvent(SaveMajorEvents.GameResumed);
            SendDailyAnalyticsEvent();
            StartCoroutine(ContinueGame());
        }

        public override void OnGameStateLoaded()
        {
            SendDailyAnalyticsEvent();
        }

        /// <summary>
        /// Requires a loaded state, internet, and a time sync in this session, so TimeManager.Time
        /// comes from a synced clock. If at least 24 hours have passed since
        /// DailyEventSentLastTime, it stamps the current time and sends gem and gold-bar balances.
        /// Example: sent at 10:00 yesterday, now 09:59 gives 23.98 h and nothing is sent. Because
        /// the stamp is the send time, not last time plus 24 h, the schedule follows actual sends.
        /// </summary>
        protected void SendDailyAnalyticsEvent()
        {
            if (!IsStateLoaded)
            {
                return;
            }

            if (IsConnectedToInternet && TimeManager.HasSyncedThisSession)
            {
                var CurrentTime = TimeManager.EpochToDateTime(TimeManager.Time);
                var LastSentTime = State.DailyEventSentLastTime;
                var TimeBetween = CurrentTime.Subtract(LastSentTime);
                if (TimeBetween.TotalHours >= 24.0f)
                {
                    State.DailyEventSentLastTime = CurrentTime;
                    AnalyticsManager.SendEvent(
                        "TotalGemBalance",
                        new Dictionary<string, object>
                        {
                            { "Gems", State.Gems }
                        }
                    );
                    AnalyticsManager.SendEvent(
                        "TotalGoldBarBalance",
                        new Dictionary<string, object>
                        {
                            { "GoldBars", State.Metacurrency }
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Waits for the end of the current frame before resetting LastPausedReason to Manual and
        /// clearing IsPaused.
        /// </summary>
        private IEnumerator ContinueGame()
        {
            yield return new WaitForEndOfFrame();
            LastPausedReason = PlayerStatePauseReason.Manual;
            IsPaused.Value = false;
            yield break;
        }

        /// <summary>
        /// Raises the GameSuspended save event so progress is saved on quit.
        /// </summary>
        public override void OnGameQuit()
        {
            PlayerStateSaveManager.OnEvent(SaveMajorEvents.GameSuspended);
        }
        #endregion

        #region Cards
        /// <summary>
        /// Dispatches on the runtime type in the order written, so a card that matches an earlier
        /// check never reaches a later overload. A card of none of the four types is ignored and
        /// the method returns false.
        /// </summary>
        public bool AddCard(BaseCardSetting Card)
        {
            var ReturnValue = false;
            if (Card is BaseGlobalCardSetting)
            {
                ReturnValue = AddCard(Card as BaseGlobalCardSetting);
            }
            else if (Card is BasePlotCardSetting)
            {
                ReturnValue = AddCard(Card as BasePlotCardSetting);
            }
            else if (Card is BaseBusinessCardSetting)
            {
                ReturnValue = AddCard(Card as BaseBusinessCardSetting);
            }
            else if (Card is GlobalGemCardSetting)
            {
                ReturnValue = AddCard(Card as GlobalGemCardSetting);
            }

            return ReturnValue;
        }

        /// <summary>
        /// Global cards always apply to whatever location is current when called.
        /// </summary>
        public bool AddCard(BaseGlobalCardSetting Card)
        {
            return CurrentLocationState.ApplyCard(Card);
        }

        public bool AddCard(BasePlotCardSetting Card)
        {
            // Finds the plot of the current location by the card's plot index. There is no null
            // check, so the plot is expected to exist there.
            var Plot = CurrentLocationState.Plots.GetByIndex(Card.PlotSetting.Index);
            return Plot.ApplyCard(Card);
        }

        public bool AddCard(BaseBusinessCardSetting Card)
        {
            // Finds the business of the current location by the card's business key, with no null
            // check.
            var Business = CurrentLocationState.BusinessStates.GetByKey(Card.BusinessSetting.Key);
            return Business.ApplyCard(Card);
        }

        /// <summary>
        /// Applies a gem-bought booster to Card.LocationState, which need not be the current
        /// location. It records the booster type, price and before/after values in CompiledData. It
        /// returns true for the five booster types handled below and false for any other.
        /// DataCompileOutput receives the dictionary even when false, and analytics are sent only
        /// when SendToAmplitude is true.
        /// </summary>
        public bool AddCard(GlobalGemCardSetting Card, bool SendToAmplitude = true, Action<Dictionary<string, object>> DataCompileOutput = null)
        {
            var LocationState = Card.LocationState;
            var CompiledData = new Dictionary<string, object>();
            CompiledData.Add("Boost", Card.Booster.BoosterType.ToString());
            CompiledData.Add("GemSpend", Card.Price.ToString(true));
            var Response = false;
            switch (Card.Booster.BoosterType)
            {
                // Records cash before the boost, then passes the card's HarvestInformation to
                // InstantHarvest, which adds its cash as seeds to the current location, not to
                // Card.LocationState.
                case BoosterTypes.InstantCash:
                    SoundManager.TriggerEvent("OnInstantCashCardPurchased");
                    var Parameters = Card.HarvestInformation;
                    CompiledData.Add("CashHad", LocationState.Cash.Value);
                    CompiledData.Add("CashGiven", Parameters);
                    Response = true;
                    InstantHarvest(new InstantHarvestParameters(){
                        HarvestParams = Parameters
                    });
                    break;
                case BoosterTypes.MoveTime:
                    //Handle Achievement for bake Sales
                    if (Card.IconKey == "Icons-Gems-TimeSkip4h")
                    {
                        // Only cards with this exact icon key count as bake-sale purchases for the
                        // location total and the achievement processor.
                        LocationState.TotalBakeSalePurchases++;
                        AchievementManager.Processor.OnBakeSalePurchased();
                    }

                    SoundManager.TriggerEvent("OnMoveTimeCardPurchase");
			        // TimestepReason.Boost makes SplitTime return a single block, multiplied only
			        // by active Lights profit. AddSeconds then skips the AutomatedIncomeSecondsMax
			        // cap, market, boost and manager timers for this skip.
			        AddSeconds(Card.Booster.BoosterEffect, TimestepReason.Boost);
                    CompiledData.Add("MoveTimeEffect", Card.Booster.BoosterEffect);
                    Response = true;
                    break;
                case BoosterTypes.PermanentProfit:
                case BoosterTypes.Profit:
                    // Plot gem cards raise one plot's GemProfitMultiplier. Other profit cards
                    // raise the location-wide one. Both add BoosterEffect rather than multiplying.
                    if (Card.IsPlotGemCard)
                    {
                        CompiledData.Add("GemPlotMultiplierBefore", LocationState.Plots.GetByIndex(Card.GetAppliedPlotIndex).GemProfitMultiplierText);
                        CompiledData.Add("GemPlotMultiplierAdded", Card.Booster.BoosterEffect);
                        var TargetPlot = LocationState.Plots.GetByIndex(Card.GetAppliedPlotIndex);
                        TargetPlot.GemProfitMultiplier += Card.Booster.BoosterEffect;
                        CompiledData.Add("GemPlotMultiplierAfter", LocationState.Plots.GetByIndex(Card.GetAppliedPlotIndex).GemProfitMultiplierText);
                    }
                    else
                    {
                        CompiledData.Add("GemProfitMultiplierBefore", State.GemProfitMultiplierText);
                        CompiledData.Add("GemProfitMultiplierAdded", Card.Booster.BoosterEffect);
                        LocationState.GemProfitMultiplier += Card.Booster.BoosterEffect;
                        CompiledData.Add("GemProfitMultiplierAfter", State.GemProfitMultiplierText);
                    }

                    SoundManager.TriggerEvent("OnProfitCardPurchased");
                    Response = true;
                    break;
                case BoosterTypes.CashEarned:
                    SoundManager.TriggerEvent("OnProfitCardPurchased");
                    CompiledData.Add("GemCashEarnedMultiplierBefore", State.GemCashEarnedMultiplier);
                    CompiledData.Add("GemCashEarnedMultiplierAdded", Card.Booster.BoosterEffect);
                    // GemCashEarnedMultiplier scales harvest cash in
                    // CalculateCashFromCurrentSeason as (1 + multiplier). Example: adding 0.5 to 0
                    // makes the next harvest pay 1.5 times.
                    LocationState.GemCashEarnedMultiplier += Card.Booster.BoosterEffect;
                    CompiledData.Add("GemCashEarnedMultiplierAfter", State.GemCashEarnedMultiplier);
                    Response = true;
                    break;
            }
            if (SendToAmplitude)
            {
                AnalyticsManager.OnGemCardPurchased(CompiledData);
            }
            if (DataCompileOutput != null)
            {
                DataCompileOutput(CompiledData);
            }
            return Response;
        }
        #endregion

        #region Jars
        /// <summary>
        /// Adds 1 Jar
        /// </summary>
        public void DropJar(GrowLocationState LocationState = null)
        {
            // Shorthand for AddJar with a count of 1, which also raises the GotJar save event.
            AddJar(1, LocationState);
        }

        /// <summary>
        /// A null location means the current one. If that location's defaults have JarStoreEnable
        /// off, the jars go to the main farm State instead. Example: three jars earned on a boulder
        /// without a jar store are added to the main farm's balance.
        /// </summary>
        public void AddJar(int Jars, GrowLocationState LocationState = null)
        {
            if (LocationState == null)
            {
                LocationState = CurrentLocationState;
            }
            var LocationDefaults = GameSettingsManager.GetLocationDefaults(LocationState.LocationID);
            if (!LocationDefaults.JarStoreEnable)
            {
                LocationState = State;
            }
            LocationState.Jars.Value += Jars;
            PlayerStateSaveManager.OnEvent(SaveMajorEvents.GotJar);
        }

        /// <summary>
        /// Same routing as AddJar for gold jars: null means the current location, and locations
        /// without a jar store forward to the main farm. It raises the same GotJar save event.
        /// </summary>
        public void AddGoldJar(int Jars, GrowLocationState LocationState = null)
        {
            if (LocationState == null)
            {
                LocationState = CurrentLocationState;
            }
            var LocationDefaults = GameSettingsManager.GetLocationDefaults(LocationState.LocationID);
            if (!LocationDefaults.JarStoreEnable)
            {
                LocationState = State;
            }
            LocationState.GoldJars.Value += Jars;
            PlayerStateSaveManager.OnEvent(SaveMajorEvents.GotJar);
        }

        /// <summary>
        /// The checked addition throws on overflow, and the empty catch then leaves Experience
        /// unchanged. The same catch also swallows the exception from State before loading, so
        /// stars are dropped silently in that case.
        /// </summary>
        public void AddStar(int v)
        {
            try {
                State.Experience.Value = checked(State.Experience.Value + v);
            } catch
            {
            }
        }
        #endregion

        #region Money

        protected Currency mCoinsCollectedInLastMusicBoost { get; set; }
        /// <summary>
        /// Running total of money earned while the Music boost is active, kept only on this
        /// manager. The getter turns a null value into 0 so callers can add to it.
        /// </summary>
        public Currency CoinsCollectedInLastMusicBoost
        {
            get
            {
                if (Currency.IsNull(mCoinsCollectedInLastMusicBoost))
                {
                    mCoinsCollectedInLastMusicBoost = 0;
                }

                return mCoinsCollectedInLastMusicBoost;
            }
            set
            {
                mCoinsCollectedInLastMusicBoost = value;
            }
        }

        protected Currency mCoinsCollectedInLastTurntableBoost { get; set; }
        /// <summary>
        /// Same as the Music total, for money earned while the Turntable boost is active.
        /// </summary>
        public Currency CoinsCollectedInLastTurntableBoost
        {
            get
            {
                if (Currency.IsNull(mCoinsCollectedInLastTurntableBoost))
                {
                    mCoinsCollectedInLastTurntableBoost = 0;
                }

                return mCoinsCollectedInLastTurntableBoost;
            }
            set
            {
                mCoinsCollectedInLastTurntableBoost = value;
            }
        }

        /// <summary>
        /// Adds to the spendable money, to SeasonEarning (which later drives harvest cash) and to
        /// lifetime earnings, then notifies the grow-goal manager if one exists and the achievement
        /// processor. It raises no save event. The boost tallies grow only while their boost is
        /// active on that same location.
        /// </summary>
        public void AddMoney(Currency money, GrowLocationState LocationState = null)
        {
            if (LocationState == null)
            {
                LocationState = CurrentLocationState;
            }
            LocationState.Money.Value += money;
            LocationState.SeasonEarning += money;
            LocationState.LifeTimeEarning.Value += money;
            if (GrowGoalManager.Instance != null)
            {
                GrowGoalManager.Instance.OnMoneyAdded(money);
            }

            AchievementManager.Processor.OnMoneyAdded(money);

            if (LocationState.GetBoost(BoostTypes.Music).IsActive)
            {
                CoinsCollectedInLastMusicBoost += money;
            }

            if (LocationState.GetBoost(BoostTypes.Turntable).IsActive)
            {
                CoinsCollectedInLastTurntableBoost += money;
            }
        }

        /// <summary>
        /// Routes to the matching deduct method. A currency type not listed deducts nothing and
        /// returns false.
        /// </summary>
        public bool Deduct(CurrencyTypes currencyType, Currency price)
        {
            var Response = false;
            switch (currencyType)
            {
                case CurrencyTypes.Gem:
                    Response = DeductGems(price);
                    break;
                case CurrencyTypes.Money:
                    Response = DeductMoney(price);
                    break;
                case CurrencyTypes.Seed:
                    Response = DeductSeeds(price);
                    break;
                case CurrencyTypes.Metacurrency:
                    Response = DeductMetacurrency(price);
                    break;
            }

            return Response;
        }
        
        /// <summary>
        /// Checks only the current location's money balance.
        /// </summary>
        public bool HasCoins(Currency Coins)
        {
            return (Coins <= CurrentLocationState.Money.Value);
        }
        
        /// <summary>
        /// All or nothing: the price is taken only when the balance covers it. Example: balance
        /// 100, price 150 returns false and the balance stays 100. No save event is raised.
        /// </summary>
        public bool DeductMoney(Currency money, GrowLocationState LocationState = null)
        {
            if (LocationState == null)
            {
                LocationState = CurrentLocationState;
            }
            if ((Currency)money <= LocationState.Money.Value)
            {
                LocationState.Money.Value -= (Currency)money;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Metacurrency always goes to the main farm State, whichever location is current.
        /// </summary>
        public void AddMetacurrency(Currency metacurrency)
        {
            State.Metacurrency.Value += metacurrency;
            PlayerStateSaveManager.OnEvent(SaveMajorEvents.GotMetacurrency);
        }

        /// <summary>
        /// On success it also adds the spend to TotalGoldBarsSpent. Like DeductMoney, it raises no
        /// save event.
        /// </summary>
        public bool DeductMetacurrency(Currency metacurrency)
        {
            if (metacurrency <= State.Metacurrency.Value)
            {
                State.Metacurrency.Value -= metacurrency;
                State.TotalGoldBarsSpent += metacurrency;
                return true;
            }
            return false;
        }
        #endregion
 
        #region Cash
		/// <summary>
		/// Adds to lifetime cash and the balance, recalculates the total cash bonus from the new
		/// balance, and notifies goals and achievements. DoSave false lets a caller skip the
		/// GotCash save event.
		/// </summary>
		public void AddSeeds(Currency Cash, GrowLocationState LocationState = null, bool DoSave = true)
        {
            if (LocationState == null)
            {
                LocationState = CurrentLocationState;
            }
            LocationState.LifeTimeCashEarning += Cash;
            LocationState.Cash.Value += Cash;
            LocationState.CalculateTotalCashBonus();
            if (GrowGoalManager.Instance != null)
            {
                GrowGoalManager.Instance.OnCashAdded(Cash);
            }

            AchievementManager.Processor.OnCashAdded(Cash);

            if (DoSave)
            {
                PlayerStateSaveManager.OnEvent(SaveMajorEvents.GotCash);
            }
		}

        /// <summary>
        /// All or nothing like DeductMoney. The total cash bonus is recalculated only when cash was
        /// actually removed.
        /// </summary>
        public bool DeductSeeds(Currency Cash, GrowLocationState LocationState = null)
        {
            if (LocationState == null)
            {
                LocationState = CurrentLocationState;
            }
            //Are you withdrawing more then you have?
            if ((Currency)Cash <= LocationState.Cash.Value)
            {
                LocationState.Cash.Value -= (Currency)Cash;
                LocationState.CalculateTotalCashBonus();
                return true;
            }
            return false;
        }
        #endregion
        #region Bux
        /// <summary>
        /// Used while no state is loaded. It converts the gems to int and adds them to the paid or
        /// free counter kept in StateMeta.
        /// </summary>
        public void AddGemsToCache(Currency gems, bool isPaid)
        {
            if (isPaid)
            {
                StateMeta.CachedPaidGems += gems.ToInt();
            }
            else
            {
                StateMeta.CachedFreeGems += gems.ToInt();
            }
        }

        /// <summary>
        /// Before loading, gems only go to the StateMeta cache. After loading, the paid or free
        /// split and the Gems total are both raised by the same amount, and doSave controls the
        /// GotGems save event.
        /// </summary>
        public void AddGems(Currency gems, bool isPaid = false, bool doSave = true)
        {
            if (!IsStateLoaded) {
                AddGemsToCache(gems, isPaid);
            } else {
                if (isPaid) {
                    State.PaidGems += gems;
                }
                else {
                    State.FreeGems += gems;
                }
                State.Gems.Value += gems;
                if (doSave) {
                    PlayerStateSaveManager.OnEvent(SaveMajorEvents.GotGems);
                }
            }
        }

		/// <summary>
		/// Compares against the total Gems balance only, not the paid/free split. It throws before
		/// the state is loaded.
		/// </summary>
		public bool HasGems(Currency gems)
		{
			return gems <= State.Gems.Value;
		}

        /// <summary>
        /// Spends free gems first and takes the shortfall from paid gems. Example: free 30, paid
        /// 50, price 40: free 30-40 = -10, so paid becomes 50-10 = 40, free 0, and the total drops
        /// from 80 to 40. Goals and achievements are notified before the total is reduced.
        /// </summary>
        public bool DeductGems(Currency gems)
        {
            if (HasGems(gems))
            {
                var FreeGems = State.FreeGems - gems;
                if (FreeGems < 0)
                {
                    var PaidGems = State.PaidGems + FreeGems;
                    State.PaidGems = PaidGems;
                    State.FreeGems = 0;
                }
                else
                {
                    State.FreeGems = FreeGems;
                }

                if (GrowGoalManager.Instance != null)
                {
                    GrowGoalManager.Instance.OnGemsSpent(gems);
                }

                AchievementManager.Processor.OnGemsSpent(gems);

                State.Gems.Value -= gems;
                State.TotalGemsSpent += gems;
                
                //For wierd edge cases, where the gem amount is incorrectly assigned.
                if (State.PaidGems < 0 || State.FreeGems < 0)
                {
                    // Reached when the split doesn't match the total. Example: free 0, paid 10,
                    // total 30, price 20 gives paid -10. The whole remaining total (10) then
                    // becomes free gems and paid is reset to 0.
                    var CurrentGems = State.Gems.Value;
                    State.PaidGems = 0;
                    State.FreeGems = CurrentGems;
                }

                return true;
            }
            return false;
        }
        #endregion

        #region Crates
        /// <summary>
        /// Adds Crates to the player balance
        /// </summary>
        public void AddCrates(CrateSkinType CrateType, int Count, GrowLocationState LocationState)
        {
            // A crate type not yet in the inventory is inserted with Count, and an existing one is
            // increased by Count. Crate processing is then restarted for this location.
            if (!LocationState.CratesInventory.ContainsKey(CrateType))
            {
                LocationState.CratesInventory[CrateType] = Count;
            }
            else
            {
                LocationState.CratesInventory[CrateType] += Count;
            }

            UseCrateInventory(LocationState);
        }
        #endregion

        #region Gems
        /// <summary>
        /// When positive, DoHarvest deducts this many gems during the harvest. DoHarvest doesn't
        /// reset it.
        /// </summary>
        public Currency PendingHarvestGems { get; set; }
        #endregion

        #region Harvest
		/// <summary>
		/// Resets the current location's season: market timer, money, per-seed bonus back to its
		/// starting value, and cash bonus totals. It moves harvest jars into the jar balance and
		/// clears the location, its plots and unlocked businesses. It pays harvest cash as seeds,
		/// records the result, then clears season earnings and bonus and increments Season.
		/// </summary>
		public HarvestInformation DoHarvest()
		{
            var TotalCoinsEarned = CurrentLocationState.SeasonEarning;

			CurrentLocationState.MarketOpenIn.Value = 0.0f;
			CurrentLocationState.Money.Value = 0;
			CurrentLocationState.PerSeedBonus.Value = GameSettingsManager.CurrentLocationDefaults.StartingPerSeedBonus;
			CurrentLocationState.TotalCashBonus = 0;
			CurrentLocationState.TotalCashBonusActual = 0;
            if (CurrentLocationState.HarvestJarCount > 0) {
                AddJar(CurrentLocationState.HarvestJarCount, CurrentLocationState);
                CurrentLocationState.HarvestJarCount = 0;
            }

			CurrentLocationState.Clear();
            for (var Index = 0; Index < CurrentLocationState.Plots.Count; Index++)
            {
                CurrentLocationState.Plots[Index].Clear();
            }

            for (var Index = 0; Index < CurrentLocationState.UnlockedBusinessState.Count; Index++)
            {
                CurrentLocationState.UnlockedBusinessState[Index].Clear();
            }

            // Has to run before SeasonEarning and SeasonHarvestBonus are zeroed below, because the
            // calculation reads both.
            var HarvestInfo = CalculateCashFromCurrentSeason(CurrentLocationState);
            if (!Currency.IsNull(PendingHarvestGems) && PendingHarvestGems > 0) {
                DeductGems(PendingHarvestGems);
            }

            // Sets HarvestUiLock before the seeds arrive. Nothing in DoHarvest releases it;
            // ReleaseCashDisplayLock clears it.
            LockCashDisplay();
            
            AddSeeds(HarvestInfo.Cash);
			
            // Stored after AddSeeds so CashBalanceAfterLastHarvest includes the harvest payout.
            CurrentLocationState.CashFromLastHarvest = HarvestInfo.Cash;
			CurrentLocationState.CashBalanceAfterLastHarvest = CurrentLocationState.Cash.Value;
			
            // Resets a counter on the main farm State even when the harvested location is a
            // boulder or event.
            State.GameTimeSinceHarvest = 0.0f;

            CurrentLocationState.SeasonHarvestBonus = 0.0;

			CurrentLocationState.SeasonEarning = 0;
            CurrentLocationState.Season++;
            
            HarvestInfo.Season = CurrentLocationState.Season + 1;
			
            // Runs last, after plots were cleared and the season counter advanced.
            CurrentLocationState.RefreshPlots();
            return HarvestInfo;
        }

        #endregion

        #region Adding Seconds 
        /// <summary>
        /// Cuts a span of elapsed seconds into consecutive segments, each with one fixed profit and
        /// duration multiplier. For Reopen, Ticks and Sync the active boosts are cloned and walked
        /// from the fewest seconds left: each segment lasts until the current boost's remaining
        /// seconds run out, and it counts that boost and every later one in the list. Whatever time
        /// is left after all boosts becomes one final segment with multipliers of 1. Example: 100 s
        /// with clones holding 60 s and 30 s left gives segments of 30 s, 30 s and 40 s.
        /// </summary>
        protected List<TimeSplit> SplitTime(GrowLocationState LocationState, float Time, TimestepReason TimestepReason)
        {
            // Running offset of the split boundaries, so each split's TimeFrom/TimeTo continue
            // where the previous one ended.
            double TimeAccumlator = 0;
            double TimeSplit = Time;
            
            var Response = new List<TimeSplit>();
            if (TimestepReason == TimestepReason.Reopen || TimestepReason == TimestepReason.Ticks || TimestepReason == TimestepReason.Sync)
            {
                // Only Reopen, Ticks and Sync are split by boosts. Any other reason, such as
                // Boost, falls through to the single last block.
                var Boosts = LocationState.Boosts.Where(x => x.IsActive).ToList();
                // On the main farm, active item-decoration boosts take part in the splitting as
                // well. Their Friends key excludes them from both multipliers below, but they
                // still end segments.
                if (LocationState.IsDefault)
                {
                    var FriendsBoosts = State.ItemDecorationState.ItemsBoosts.Where(x => x.Value != null).Select(x => x.Value).Where(x => x.IsActive).Cast<BoostState>().ToList();
                    Boosts.AddRange(FriendsBoosts);
                }

                // Sorted by time left, ascending, and cloned so the SecondsLeft subtraction below
                // never changes the live boost states.
                var ActiveBoosts = Boosts.OrderBy(x => x.TimeLeft()).Select(x => x.Clone()).ToList();
                for (var Index = 0; Index < ActiveBoosts.Count; Index++)
                {
                    var BoostState = ActiveBoosts[Index];
                    if (TimeSplit > 0)
                    {
                        double TimeSplitStateTime = 0;
                        if (TimeSplit > BoostState.SecondsLeft)
                        {
                            TimeSplitStateTime = BoostState.SecondsLeft;
                            TimeSplit -= BoostState.SecondsLeft;
                        }
                        else if (TimeSplit <= BoostState.SecondsLeft)
                        {
                            TimeSplitStateTime = TimeSplit;
                            TimeSplit -= TimeSplit;
                        }

                        // A segment counts the current boost and every later one in the list,
                        // because the earlier, shorter boosts have already run out by this point.
                        var RelevantBoostStates = ActiveBoosts.Where((x, i) => i >= Index).ToList();
                        // Sums Profit effects of the non-Friends boosts in this segment, then
                        // floors the sum at 1 and caps infinity at float.MaxValue. Example:
                        // effects 2 and 3 give 5, and a lone 0.5 gives 1.
                        var ProfitMultipler = RelevantBoostStates.Where(x => x.BoostState.Key != BoostTypes.Friends).Select(x => LocationState.ActiveBoostWithMultiplyer(x.BoostState)).Where(x => x != null && x.BoosterType == BoosterTypes.Profit).Select(x => x.BoosterEffect).Sum();
                        if (ProfitMultipler < 1)
                        {
                            ProfitMultipler = 1;
                        }
                        else if (float.IsPositiveInfinity(ProfitMultipler))
                        {
                            ProfitMultipler = float.MaxValue;
                        }
                        // Multiplies ProductionTime effects starting from 1. The result is capped
                        // at 1 so boosts can only shorten durations, and floored at Single.Epsilon
                        // so the later division by duration never divides by zero. Example: 0.5
                        // and 0.8 give 0.4.
                        var DurationMultipler = RelevantBoostStates.Where(x => x.BoostState.Key != BoostTypes.Friends).Select(x => LocationState.ActiveBoostWithMultiplyer(x.BoostState)).Where(x => x != null && x.BoosterType == BoosterTypes.ProductionTime).Select(x => x.BoosterEffect).Aggregate(1f, (a, b) => (a * b));
                        if (DurationMultipler > 1)
                        {
                            DurationMultipler = 1;
                        }
                        else if (DurationMultipler < Single.Epsilon)
                        {
                            DurationMultipler = Single.Epsilon;
                        }

                        //Run cleanup for next boost
                        RelevantBoostStates.ForEach(boostState => boostState.SecondsLeft -= TimeSplitStateTime);

                        // SecondsLeft of all boosts in this segment were just reduced by the
                        // segment length, and clones of those updated states are stored with it.
                        Response.Add(new TimeSplit()
                        {
                            Seconds = TimeSplitStateTime,
                            ProfitMultiplier = ProfitMultipler,
                            DurationMultiplier = DurationMultipler,
                            Boosts = RelevantBoostStates.Select(x => x.Clone()).ToList(),
                            TimeFrom = TimeAccumlator,
                            TimeTo = TimeAccumlator + TimeSplitStateTime
                        });

                        TimeAccumlator += TimeSplitStateTime;
                    }
                }
            }

            //Last Block
            if (TimeSplit > 0)
            {
                var TimeSplitState = new TimeSplit()
                {
                    Seconds = TimeSplit,
                    DurationMultiplier = 1,
                    ProfitMultiplier = 1,
                    Boosts = new List<BoostStateClone>(),
                    TimeFrom = TimeAccumlator,
                    TimeTo = TimeAccumlator + TimeSplit
                };

                // For time skips, the single block's profit is multiplied by the active Lights
                // profit effects, combined by the Multiple extension starting from 1.
                if (TimestepReason == TimestepReason.Boost)
                {
                    //Lights
                    var LightsValues = LocationState.Boosts.Where(x => x.Key == BoostTypes.Lights).Where(x => x.IsActive && LocationState.ActiveBoostWithMultiplyer(x).BoosterType == BoosterTypes.Profit).Select(x => LocationState.ActiveBoostWithMultiplyer(x).BoosterEffect).ToList();
                    var Lights = LightsValues.Multiple(1);
                    TimeSplitState.ProfitMultiplier *= Lights;
                }

                Response.Add(TimeSplitState);
            }
            return Response;
        }

        /// <summary>
        /// Adds up the profit of every split of every plot returned by PredictIncomeStatsBySeconds,
        /// without changing any plot.
        /// </summary>
        public Currency PredictIncomeBySeconds(GrowLocationState LocationState, float Seconds, PredictIncomeParameters Parameters = null, TimestepReason Reason = TimestepReason.Ticks, bool AllPlots = false, bool EnableLogs = false)
        {
            var DetailedSummary = PredictIncomeStatsBySeconds(LocationState, Seconds, Parameters, Reason, AllPlots, EnableLogs);
            Currency Response = 0;
            foreach (var Plots in DetailedSummary)
            {
                for(var Index = 0; Index < Plots.Value.Splits.Count; Index++)
                {
                    Response += Plots.Value.Splits[Index].Profit;
                }
            }
            return Response;
        }

        /// <summary>
        /// Does the same per-split, per-plot maths as AddSeconds without writing plot time or
        /// production. Locked plots and plots without a business setting are skipped and get no
        /// entry. Plots are keyed by index, with one PlotTimeSplit per split that produced income.
        /// </summary>
        protected Dictionary<int, PlotTimeSplitCollection> PredictIncomeStatsBySeconds(GrowLocationState LocationState, float Seconds, PredictIncomeParameters Parameters, TimestepReason Reason = TimestepReason.Ticks, bool AllPlots = false, bool EnableLogs = false)
        {
            var Tag = "PredictIncomeStatsBySeconds|" + Seconds.ToString("n2");
            var Response = new Dictionary<int, PlotTimeSplitCollection>();

            var TimeSplit = SplitTime(LocationState, Seconds, Reason);
            TimeSplit.ForEach(delegate(TimeSplit Split) {
                LocationState.Bonuses.EnableLogs = EnableLogs;
                var LocationStateBonuses = LocationState.Bonuses;
                if (Parameters != null)
                {
                    // When override parameters are given, bonuses come from CloneMutable copies,
                    // so the prediction doesn't alter the live bonus objects.
                    LocationStateBonuses = LocationStateBonuses.CloneMutable(Parameters);
                }
                LocationState.Plots.ForEach(delegate(PlotState PlotState) {
                    if (!PlotState.IsUnlocked.Value || PlotState.PlotBusinessState == null || PlotState.PlotBusinessState.BusinessSetting == null)
                    {
                        return;
                    }

                    if (!Response.ContainsKey(PlotState.Index))
                    {
                        Response.Add(PlotState.Index, new PlotTimeSplitCollection()
                        {
                            PlotIndex = PlotState.Index,
                            Splits = new List<PlotTimeSplit>()
                        });
                    }

                    PlotState.Bonuses.EnableLogs = EnableLogs;
                    var PlotStateBonuses = PlotState.Bonuses;
                    if (Parameters != null)
                    {
                        PlotStateBonuses = PlotStateBonuses.CloneMutable(Parameters);
                    }

                    var LocationDurationBonus = LocationStateBonuses.DurationBonus;
                    var PlotDurationBonus = PlotStateBonuses.DurationBonus;
                    var Duration = LocationDurationBonus * PlotDurationBonus * Split.DurationMultiplier;
                    var LocationProfitBonus = LocationStateBonuses.ProfitBonus;
                    var PlotProfitBonus = PlotStateBonuses.ProfitBonus;
                    var Profit = LocationProfitBonus * PlotProfitBonus * (Currency)Split.ProfitMultiplier;

                    // Automated plots earn one profit per full duration. Example: 2 s already
                    // passed plus a 10 s split with duration 4 gives floor(12 / 4) = 3 cycles.
                    // Every split starts again from the plot's stored TimePassed.
                    double PlotStateTimePassed = PlotState.TimePassed.Value + Split.Seconds;
                    double PlotStateTimePassedFactors = PlotStateTimePassed / Duration;
                    if (PlotState.AutoProduce)
                    {
                        double Multiples = System.Math.Floor(PlotStateTimePassedFactors);
                        Currency Income = (Currency)Multiples * Profit;
                        Response[PlotState.Index].Splits.Add(new PlotTimeSplit()
                        {
                            Profit = Income,
                            Time = Split.Seconds
                        });
                    }
                    else if (AllPlots && !(PlotState.ProductionAmount.Value > 0) && Split.TimeFrom <= Duration && Split.TimeTo >= Duration)
                    {
                        // With AllPlots, a manual plot with nothing waiting to collect predicts
                        // one profit in the split whose time range contains the moment its
                        // duration ends.
                        Response[PlotState.Index].Splits.Add(new PlotTimeSplit()
                        {
                            Profit = Profit,
                            Time = Split.Seconds
                        });
                    }
                    PlotState.Bonuses.EnableLogs = false;
                });
                LocationState.Bonuses.EnableLogs = false;
            });
            return Response;
        }

        /// <summary>
        /// Takes one second through SplitTime as Ticks and counts only automated, unlocked plots
        /// with a business. The cycle count isn't floored, so the result is a fractional rate.
        /// Example: duration 4 and profit 100 give 25 per second.
        /// </summary>
        public Currency IncomePerSecond(GrowLocationState LocationState, PredictIncomeParameters Parameters = null, bool EnableLogs = false)
        {
            Currency Response = 0;
            var Tag = "IncomePerSecond";
            var Seconds = 1;
            var TimeSplit = SplitTime(LocationState, Seconds, TimestepReason.Ticks);
            TimeSplit.ForEach(delegate(TimeSplit Split) {
                LocationState.Bonuses.EnableLogs = EnableLogs;
                var LocationStateBonuses = LocationState.Bonuses;
                if (Parameters != null)
                {
                    LocationStateBonuses = LocationStateBonuses.CloneMutable(Parameters);
                }
                LocationState.Plots.ForEach(delegate (PlotState PlotState)
                {
                    if (!PlotState.IsUnlocked.Value || PlotState.PlotBusinessState == null || PlotState.PlotBusinessState.BusinessSetting == null)
                    {
                        return;
                    }

                    if (!PlotState.AutoProduce)
                    {
                        return;
                    }

                    PlotState.Bonuses.EnableLogs = EnableLogs;
                    var PlotStateBonuses = PlotState.Bonuses;
                    if (Parameters != null)
                    {
                        PlotStateBonuses = PlotStateBonuses.CloneMutable(Parameters);
                    }

                    var LocationDurationBonus = LocationStateBonuses.DurationBonus;
                    var PlotDurationBonus = PlotStateBonuses.DurationBonus;
                    var Duration = LocationDurationBonus * PlotDurationBonus * Split.DurationMultiplier;
                    var LocationProfitBonus = LocationStateBonuses.ProfitBonus;
                    var PlotProfitBonus = PlotStateBonuses.ProfitBonus;
                    var Profit = LocationProfitBonus * PlotProfitBonus * (Currency)Split.ProfitMultiplier;
        
                    // Unlike the prediction above, the plot's stored TimePassed isn't included, so
                    // the rate doesn't depend on current plot progress.
                    double PlotStateTimePassed = Split.Seconds;
                    double PlotStateTimePassedFactors = PlotStateTimePassed / Duration;
                    double Multiples = PlotStateTimePassedFactors;
                    Currency Income = (Currency)Multiples * Profit;
                    Response += Income;
                    PlotState.Bonuses.EnableLogs = false;
                });
                LocationState.Bonuses.EnableLogs = false;
            });
            return Response;
        }

        /// <summary>
        /// Raised at the end of AddSeconds with the final seconds (backlog included), the location
        /// that was advanced and the reason, after all state changes are done.
        /// </summary>
        public event Action<double, GrowLocationState, TimestepReason> SecondsAdded;
        /// <summary>
        /// Ignores zero or negative seconds. Before a state is loaded it only adds them to the
        /// backlog. The target location defaults to the current one.
        /// </summary>
        public void AddSeconds(double seconds, TimestepReason reason, GrowLocationState LocationState = null)
        {
            var Tag = "AddSeconds";

            if (seconds <= 0)
            {
                return;
            }

            if (!IsStateLoaded) {
                SecondsPassedWithoutState += seconds;
                return;
            }

            if (LocationState == null) {
                LocationState = CurrentLocationState;
            }

            // The backlog built up before loading is applied in full to whichever location this
            // call advances.
            if (SecondsPassedWithoutState > 0) {
                seconds += SecondsPassedWithoutState;
                SecondsPassedWithoutState = 0;
            }

            // TimeSynced moves forward only for Ticks and Sync, and only once a baseline exists,
            // so SyncLocationTime later measures just the time not yet applied. Reopen and Boost
            // don't move it.
            if (reason == TimestepReason.Ticks || reason == TimestepReason.Sync) {
                if (LocationState.TimeSynced.HasValue) {
                    LocationState.TimeSynced += seconds;
                }
            }

            // The time-skip visual is shown only for Boost while the game scene is active. The
            // skip itself is applied in any scene.
            if (reason == TimestepReason.Boost) {
                if (StageManager.ActiveScene is GameScene) {
                    TimeSkipComponent.Show(seconds);
                }
            }
            // Each split is applied to each unlocked plot with a business, in order, so a plot's
            // remaining time from one split carries into the next.
            SplitTime(LocationState, (float)seconds, reason).ForEach(delegate(TimeSplit Split) {
                LocationState.Plots.ForEach(delegate(PlotState PlotState) {
                    if (!PlotState.IsUnlocked.Value || PlotState.PlotBusinessState == null || PlotState.PlotBusinessState.BusinessSetting == null)
                    {
                        return;
                    }
                    
                    //Calculate Things
                    var Duration = LocationState.Bonuses.DurationBonus * PlotState.Bonuses.DurationBonus * Split.DurationMultiplier;
                    // Duration and profit combine location bonuses, plot bonuses and the split's
                    // boost multipliers, as in the prediction methods.
                    var Profit = LocationState.Bonuses.ProfitBonus * PlotState.Bonuses.ProfitBonus * (Currency)Split.ProfitMultiplier;
                    double PlotStateTimePassed = PlotState.TimePassed.Value + Split.Seconds;
                    double PlotStateTimePassedFactors = PlotStateTimePassed / Duration;

                    //Doing Mchanisism
                    if (PlotState.AutoProduce) {

                        //Cap Time
						if (reason != TimestepReason.Boost) {
							// For any reason other than Boost, a split longer than
							// AutomatedIncomeSecondsMax earns only that many seconds of automated
							// income. Example: max 3600, a 7200 s split, TimePassed 0 and duration
							// 10 give 360 cycles instead of 720.
							if (GameSettingsManager.Setting.Defaults.AutomatedIncomeSecondsMax.HasValue) {
								if (Split.Seconds > GameSettingsManager.Setting.Defaults.AutomatedIncomeSecondsMax.Value) {
									PlotStateTimePassed = PlotState.TimePassed.Value + GameSettingsManager.Setting.Defaults.AutomatedIncomeSecondsMax.Value;
									PlotStateTimePassedFactors = PlotStateTimePassed / Duration;
								}
							}
						}

						// Whole cycles become income and the fraction carries over. Durations of
						// 0.5 s or less hide the progress bar, longer ones show it. Example: 3 s
						// passed plus 10 s with duration 4: 13 / 4 = 3.25, so 3 cycles paid and 1
						// s (0.25) kept.
						double Multiples = System.Math.Floor(PlotStateTimePassedFactors);
						double Remains = PlotStateTimePassedFactors - Multiples;

						//Show Automated Plot Timer
						if (Duration > 0.5) {
							if (!PlotState.PlotBusinessState.ProfitProgressVisibility.Value) {
								PlotState.PlotBusinessState.ProfitProgressVisibility.Value = true;
							}
						} else {
							if (PlotState.PlotBusinessState.ProfitProgressVisibility.Value) {
								PlotState.PlotBusinessState.ProfitProgressVisibility.Value = false;
							}
						}

						//Set Remaining Play Time
						PlotState.TimePassedPercent.Value = (float)Remains;
						// Stores the leftover fraction as seconds so the next split or tick
						// continues the partial cycle.
						PlotState.TimePassed.Value = Remains * Duration;

						Currency Income = (Currency)Multiples * Profit;
						// Automated income accumulates in ProductionAmount instead of going
						// straight to the money balance.
						PlotState.ProductionAmount.Value += Income;    
                    }
                    
                    //Not Doing Mchanisism
                    else if (PlotState.ProductionAmount.Value > 0) { //Show Non-Automated (Ready to collect status)
						// A manual plot with production waiting to be collected gets no time added
						// until that production is taken.
						PlotState.PlotBusinessState.ProfitProgressVisibility.Value = false;
					}

                    //Has less time accumlated then Duration. 
					else {
						PlotState.PlotBusinessState.ProfitProgressVisibility.Value = true;
						// A manual plot fills up to one duration. Once it reaches it, production
						// is set to exactly one profit and the time resets to 0, discarding any
						// extra. Example: duration 4, 3 s passed plus 2 s gives 5, so it becomes
						// ready and 1 s is lost.
						if (PlotStateTimePassed < Duration) {
                            //Add More Time
							PlotState.TimePassed.Value = PlotStateTimePassed;
							PlotState.TimePassedPercent.Value = (float)(PlotStateTimePassed / Duration);
						}

						//Ready to Produce
						else {
							PlotState.TimePassed.Value = 0;
							PlotState.PlotBusinessState.ProfitProgressVisibility.Value = false;
							PlotState.ProductionAmount.Value = Profit;
						}
					}
                });
            });
			
			//If Original, handle excess times.
			if (reason == TimestepReason.Reopen || reason == TimestepReason.Ticks || reason == TimestepReason.Sync)
            {
                //Market Counter
			    if (LocationState != null && LocationState.MarketOpenIn != null)
			    {
				    // The market counter rises by the full seconds, not per split, and is capped
				    // at the harvest timer. DoHarvest sets it back to 0.
				    var NewMarketOpenIn = LocationState.MarketOpenIn.Value + (float) seconds;
				    if (NewMarketOpenIn >= LocationState.HarvestSetting.Timer)
				    {
					    LocationState.MarketOpenIn.Value = LocationState.HarvestSetting.Timer;
				    }
				    else
				    {
					    LocationState.MarketOpenIn.Value = NewMarketOpenIn;
				    }
			    }

                //Handle Bonus Harvest Timer
                if (LocationState.HarvestBonusTimePassed.Value > 0)
                {
                    // The harvest bonus timer counts down and is clamped at 0.
                    LocationState.HarvestBonusTimePassed.Value = Math.Max(0, LocationState.HarvestBonusTimePassed.Value - seconds);
                }

                //Handle Boosts
                var Boosts = LocationState.Boosts.Where(x => (x.IsActive || x.FreeCoolDownTimeLeft.Value > 0) && x.Key != BoostTypes.Turntable).ToList();
                // Covers boosts that are active or on free cooldown, except Turntable, which has
                // its own block below.
                foreach (var Boost in Boosts)
                {
                    var TimeLeft = Boost.TimeLeft();
                    var TargetValue = TimeLeft - seconds;
                    var CanApply = true;
                    
                    // Lights run down only on live Ticks, so Sync and Reopen time doesn't consume
                    // them.
                    if (Boost.Key == BoostTypes.Lights && reason != TimestepReason.Ticks)
                    {
                        CanApply = false;
                    }
                    if (CanApply)
                    {
                        Boost.SetTime(TargetValue);
                    }
                    
                    // Free cooldowns drop by the elapsed seconds and stop at 0. The property is
                    // written only when the value changes.
                    if (Boost.FreeCoolDownTimeLeft.Value > 0)
                    {
                        var CoolDownTimeLeft = Boost.FreeCoolDownTimeLeft.Value - seconds;
                        if (CoolDownTimeLeft < 0)
                        {
                            CoolDownTimeLeft = 0;
                        }

                        if (Boost.FreeCoolDownTimeLeft.Value != CoolDownTimeLeft)
                        {
                            Boost.FreeCoolDownTimeLeft.Value = CoolDownTimeLeft;
                        }
                    }
                }

                // The turntable drains at seconds times TurntableBoostTimeDecreaseMultiplier.
                // Example: multiplier 2 over 10 s removes 20 s. Its boost time drops only on Ticks
                // while not paused, the force-end timer drops for every handled reason, and its
                // cooldown drops at the normal rate.
                if (GameSettingsManager.CurrentLocationDefaults.TurntableBoostEnabled)
                {
                    //Handle Turntables
                    var TurnTableBoost = LocationState.Boosts.Where(x => (x.IsActive || x.SecondsLeftBeforeForceEnd.Value > 0 || x.CoolDownTimeLeft.Value > 0) && x.Key == BoostTypes.Turntable).FirstOrDefault();
                    if (TurnTableBoost != null)
                    {
                        var ForceRate = GameSettingsManager.CurrentLocationDefaults.TurntableBoostTimeDecreaseMultiplier;
                        var TimeLeft = TurnTableBoost.TimeLeft();
                        var TargetValue = TimeLeft - (seconds * ForceRate);
                        var ForceTimeLeft = TurnTableBoost.TimeLeftBeforeForceEnd();
                        var ForceTargetValue = ForceTimeLeft - (seconds * ForceRate);

                        if (reason == TimestepReason.Ticks && !TurnTableBoost.IsPaused)
                        {
                            TurnTableBoost.SetTime(TargetValue);
                        }
                        TurnTableBoost.SetTimeBeforeForceEnd(ForceTargetValue);
          
                        if (TurnTableBoost.CoolDownTimeLeft.Value > 0)
                        {
                            var CoolDownTimeLeft = TurnTableBoost.CoolDownTimeLeft.Value - seconds;
                            if (CoolDownTimeLeft < 0)
                            {
                                CoolDownTimeLeft = 0;
                            }

                            if (TurnTableBoost.CoolDownTimeLeft.Value != CoolDownTimeLeft)
                            {
                                TurnTableBoost.CoolDownTimeLeft.Value = CoolDownTimeLeft;
                            }
                        }
                    }
                }

				// In-game time counts only Ticks, while TimeSpend also counts Sync and Reopen
				// time.
				if (reason == TimestepReason.Ticks) {
					//Add Time to TimeSpentInGame
					LocationState.TimeSpendInGame += (float)seconds;
				}
				//Total Time Spent
				LocationState.TimeSpend += (float)seconds;

                //Only on Main Farm
                if (LocationState.IsDefault)
                {
                    // Grow-goal slots that are unassigned and not yet full gain time, but only
                    // when the main farm is advanced.
                    for (var Index = 0; Index < State.GrowGoalSlots.Count; Index++)
                    {
                        var Slot = State.GrowGoalSlots[Index];
                        if (!Slot.IsAssigned && Slot.TimePassedPercent < 1)
                        {
                            Slot.TimePassed += (float) seconds;
                        }
                    }

                    // These three managers are advanced only by main-farm time. The subscription
                    // manager below is advanced for any location.
                    ItemDecorationManager.OnAddSeconds(seconds);
                    FreeCrateCardManager.OnAddSeconds(seconds);
                    DestinationEventManager.OnAddSeconds(seconds);
                }

                //Subscription Update.
                SubscriptionManager.OnAddSeconds(seconds, LocationState);
                
                //Doopers
                LocationState.DroneStates.ForEach((DroneState DroneState) => {
					// Each drone of the advanced location receives the full elapsed seconds.
					DroneState.OnAddSeconds(seconds);
				});
			}

            if (SecondsAdded != null)
            {
                SecondsAdded(seconds, LocationState, reason);
            }
        }
        #endregion

        #region Clock
        /// <summary>
        /// The first call only records Time as a baseline. Later calls forward the difference to
        /// every location-independent tracker. Example: stored 1000, new 1060 gives each tracker
        /// 60. A smaller Time produces a negative delta, which is forwarded unchanged.
        /// </summary>
        public void SyncIndependentTime(double Time)
        {
            double? DeltaTime = null;

            if (State.IndependentTime != null)
            {
                DeltaTime = Time - State.IndependentTime.Value;
            }

            State.IndependentTime = Time;

            if (DeltaTime != null)
            {
                LocationIndependentTimeManagers.ForEach((Manager) => {
                    Manager.AddLocationIndependentSeconds(DeltaTime.Value);
                });
            }
        }
        #endregion

        #region HarvestSettings
        /// <summary>
        /// Harvest cash is Constant × (SeasonEarning / Divisor)^Power × (1 +
        /// GemCashEarnedMultiplier), rounded. Then the summed bonus fraction is applied and
        /// decoration cash added. Example: earnings 1,000,000, divisor 1000, power 0.5, constant 2
        /// and multiplier 0 give about 63. A bonus of 0.5 adds about 31.5. Each intermediate value
        /// is recorded with AddVar.
        /// </summary>
        public HarvestInformation CalculateCashFromCurrentSeason(GrowLocationState LocationState)
        {
	        var Response = new HarvestInformation();
	        Currency Divisor = LocationState.HarvestSetting.HarvestDivisor;
	        float Power = LocationState.HarvestSetting.HarvestPower;
	        Currency Constant = new Currency(LocationState.HarvestSetting.HarvestConstant);

	        Response.AddVar("HarvestDivisor", Divisor);
	        Response.AddVar("HarvestPower", Power);
	        Response.AddVar("HarvestConstant", Constant);
	        Response.AddVar("SeasonEarning", LocationState.SeasonEarning);

	        Currency Divided = LocationState.SeasonEarning / Divisor;
	        Response.AddVar("Divided", Divided);
	        Currency Powered = Currency.Pow(Divided, Power);
	        Response.AddVar("Powered", Powered);
	        Currency Multiplied = Constant * Powered;
	        Response.AddVar("Multiplied", Multiplied);
	        Multiplied *= (1 + LocationState.GemCashEarnedMultiplier);
	        Response.Cash = Multiplied.Round();
			Response.Bonus = LocationState.HarvestBonus + CurrentLocationState.SeasonHarvestBonus + CurrentLocationState.PermanentHarvestBonus;
            Response.OriginalCash = Multiplied.Round();
            // A positive bonus adds Cash × Bonus on top of the base. Otherwise BonusCash is 0 and
            // Cash stays the rounded base.
            if (Response.Bonus > 0)
            {
		        Response.BonusCash = Response.Cash * (Currency) Response.Bonus;
                Response.Cash += Response.BonusCash;
            }
            else
            {
                Response.BonusCash = 0;
                Response.Cash = Response.OriginalCash;
            }
            Response.Cash += Response.DecorationCash;
            return Response;
        }
        #endregion

        #region Internet State
        /// <summary>
        /// Created from the reachability at first access. Update pushes changes into it, so
        /// subscribers see transitions.
        /// </summary>
        public static BoolReactiveProperty IsConnectedToInternetReactive
		{
			get
			{
				if (mIsConnectedToInternetReactive == null)
				{
					mIsConnectedToInternetReactive = new BoolReactiveProperty(IsConnectedToInternet);
				}
				return mIsConnectedToInternetReactive;
			}
		}

		/// <summary>
		/// Limited and carrier data both count as connected; only NotReachable counts as offline.
		/// </summary>
		public static bool IsConnectedToInternet {
			get {
				return InternetReachability != NetworkReachability.NotReachable;
			}
		
		}

        /// <summary>
        /// Caches Application.internetReachability for five whole seconds. Example: first read at
        /// 2.3 s ceils to 3 and expires at 8. Reads until ceil(time) exceeds 8 (from just past 8 s)
        /// reuse the cached value, and the next read refreshes it.
        /// </summary>
        public static NetworkReachability InternetReachability
        {
            get
            {
                var TimeAbsolute = Mathf.CeilToInt(Time.realtimeSinceStartup);
                var RequireRefresh = false;
                if (!mInternetReachability.HasValue)
                {
                    RequireRefresh = true;
                }
                if (!RequireRefresh && InternetReachabilityExpireTime < TimeAbsolute)
                {
                    RequireRefresh = true;
                }

                if (RequireRefresh)
                {
                    mInternetReachability = Application.internetReachability;
                    InternetReachabilityExpireTime = TimeAbsolute + 5;
                }
                
                return mInternetReachability.Value;
            }
        }
        #endregion

        #region Screen Orientation
        public static ScreenOrientation ActiveScreenOrientation
        {
            get
            {
                return Screen.orientation;
            }
        }

        /// <summary>
        /// Created from the current orientation at first access. Update writes later orientation
        /// changes into it.
        /// </summary>
        public static ReactiveProperty<ScreenOrientation> ScreenOrientation
        {
            get
            {
                if (mScreenOrientation == null)
                {
                    mScreenOrientation = new ReactiveProperty<ScreenOrientation>(ActiveScreenOrientation);
                }
                return mScreenOrientation;
            }
        }
        #endregion

        /// <summary>
        /// Runs every frame. The first frame only seeds IsConnectedToInternetCache, and later
        /// frames push a reachability change into the reactive property once. Orientation changes
        /// are logged and pushed into their reactive property in the same way.
        /// </summary>
        public void Update()
        {
            if (!IsConnectedToInternetCache.HasValue)
            {
                IsConnectedToInternetCache = IsConnectedToInternet;
            }
            else
            {
                if (IsConnectedToInternetCache.Value != IsConnectedToInternet)
                {
                    IsConnectedToInternetCache = IsConnectedToInternet;
                    IsConnectedToInternetReactive.Value = IsConnectedToInternet;
                }
            }

            if (ScreenOrientation.Value != ActiveScreenOrientation)
            {
                Debug.Log("Changed Screen Orientation: " + ActiveScreenOrientation.ToString());
                ScreenOrientation.Value = ActiveScreenOrientation;
            }
        }

        #region Internet Connection
        protected ReactiveProperty<string> mPlayerID
        {
            get;set;
        }
        /// <summary>
        /// The initial value comes from GetPlayerID at first access. After that it changes only
        /// through SetPlayerID.
        /// </summary>
        public ReactiveProperty<string> PlayerID
        {
            get
            {
                if (mPlayerID == null)
                {
                    mPlayerID = new ReactiveProperty<string>(GetPlayerID());
                }
                return mPlayerID;
            }
        }

        /// <summary>
        /// Writing to State is skipped silently while no state is loaded. The finally block still
        /// stores the ID in StateMeta and the reactive property, so the ID is kept before loading
        /// too.
        /// </summary>
        public void SetPlayerID(string playerID) {
            try
            {
                State.mPlayerID = playerID;
            }
            catch (PlayerStateNotAvailableException)
            {
            }
            finally
            {
                StateMeta.CachedPlayerID = playerID;
                PlayerID.Value = playerID;
            }
        }

        /// <summary>
        /// Falls back to the ID cached in StateMeta while no state is loaded.
        /// </summary>
        public string GetPlayerID()
        {
            try
            {
                return State.mPlayerID;
            }
            catch (PlayerStateNotAvailableException)
            {
                return StateMeta.CachedPlayerID;
            }
        }

        /// <summary>
        /// Returns true when offline and, inside GameScene, shows the must-be-online popup. Callers
        /// use true to stop an action that needs the network.
        /// </summary>
        public bool PromptIfOffline()
        {
            if (!IsConnectedToInternet)
            {
                if (StageManager.ActiveScene is GameScene)
                {
                    var GameScene = (GameScene) StageManager.ActiveScene;
                    GameScene.ControllerSettings.PopupManager.ShowMustBeOnline();
                }
                return true;
            }
            return false;
        }

        public static bool IsJailBroken() {
			if (isJailBroken != null)
				return isJailBroken.Value;
			return false;
		}
        #endregion

        #region GlobalAdminGifts
        /// <summary>
        /// Keeps only the five most recent gift keys. Example: adding a sixth key drops the oldest.
        /// Keys aren't checked for duplicates.
        /// </summary>
        public void AddGlobalGiftReceived(GlobalAdminGift activeGift)
        {
            if (State.GlobalGiftsRecieved == null)
            {
                State.GlobalGiftsRecieved = new List<string>();
            }
            State.GlobalGiftsRecieved.Add(activeGift.Key);

            //Truncate the hash ids.
            var TruncationSize = 5;
            if (State.GlobalGiftsRecieved.Count > TruncationSize)
            {
                State.GlobalGiftsRecieved = State.GlobalGiftsRecieved.Skip(Mathf.Max(0, State.GlobalGiftsRecieved.Count() - TruncationSize)).ToList();
            }
        }

        /// <summary>
        /// Creates the list on demand and returns the live list, so changes made by callers go
        /// straight into State.
        /// </summary>
        public List<string> GetGlobalGiftsReceived()
        {
            if (State.GlobalGiftsRecieved == null)
            {
                State.GlobalGiftsRecieved = new List<string>();
            }
            return State.GlobalGiftsRecieved;
        }
        #endregion

        #region UI Lock
        /// <summary>
        /// Created on first access with false. DoHarvest and InstantHarvest set it, and
        /// ReleaseCashDisplayLock clears it.
        /// </summary>
        public ReactiveBool HarvestUiLock
        {
            get
            {
                if (mHarvestUiLock == null)
                {
                    mHarvestUiLock = new ReactiveBool(false);
                }
                return mHarvestUiLock;
            }
        }

        public void ReleaseCashDisplayLock()
        {
            HarvestUiLock.Value = false;
        }

        public void LockCashDisplay()
        {
            HarvestUiLock.Value = true;
        }
        #endregion

        #region Instant Harvest
        /// <summary>
        /// Only non-null, positive cash is handled. The seeds go to the current location even
        /// outside GameScene, and the harvest controller is told to play the instant harvest only
        /// when GameScene is active.
        /// </summary>
        public void InstantHarvest(InstantHarvestParameters Parameters)
        {
            if (!Currency.IsNull(Parameters.HarvestParams.Cash)) {
                if (Parameters.HarvestParams.Cash > 0) {
                    LockCashDisplay();
                    AddSeeds(Parameters.HarvestParams.Cash);
                    if (StageManager.ActiveScene is GameScene) {
                        ((GameScene)StageManager.ActiveScene).ControllerSettings.HarvestController.InstantHarvest(Parameters);
                    }
                }
            }
        }
        #endregion
        
        #region Time stuff
        /// <summary>
        /// Needs a loaded state and a time sync in this session. The first time a location has no
        /// TimeSynced, it only records the server time as a baseline (once the clock has ever
        /// synced) and grants nothing. After that, online, the elapsed time (clamped at 0) runs
        /// through AddSeconds as Sync, which also advances TimeSynced by the same amount.
        /// </summary>
        public void SyncLocationTime(IdleIncomeReason Reason)
        {
            if (!IsStateLoaded)
            {
                return;
            }
            
            if (!TimeManager.HasSyncedThisSession)
            {
                return;
            }

            if (!CurrentLocationState.TimeSynced.HasValue)
            {
                if (TimeManager.HasSyncedWithServerOnce)
                {
                    CurrentLocationState.TimeSynced = TimeManager.Time;
                }
                return;
            }

            if (IsConnectedToInternet)
            {
                bool showIdleDialog = false;
                var TimeDifference = TimeManager.Time - CurrentLocationState.TimeSynced.Value;
                TimeDifference = Math.Max(0, TimeDifference);
                if (TimeDifference > 0)
                {
                    AddSeconds(TimeDifference, TimestepReason.Sync);
                    // The idle dialog amount is recorded only when some plots are automated and
                    // the gap exceeds IdleIncomeDialogCooldown. Collectible events suppress it.
                    showIdleDialog = CurrentLocationState.PlotsAutomated > 0 && TimeDifference > GameSettingsManager.CurrentLocationDefaults.IdleIncomeDialogCooldown;
                }

                if (showIdleDialog)
                {
                    if (LocationManager.IsVisitingEvent)
                    {
                        showIdleDialog = !LocationManager.VisitingEventSetting.IsCollectible;
                    }
                }

                if (showIdleDialog)
                {
                    CurrentLocationState.IdleTime.Value += TimeDifference;
                }
            }
        }

        /// <summary>
        /// Syncs idle time first and then clears SecondsLeft on Turntable and Lights boosts, so
        /// these two don't continue across a game scene load.
        /// </summary>
        public override void OnGameSceneLoaded()
        {
            SyncLocationTime(IdleIncomeReason.Bootup);
            CurrentLocationState.Boosts.Where(x => x.Key == BoostTypes.Turntable || x.Key == BoostTypes.Lights).ForEach((Boost) => {
				Boost.ClearSecondsLeft();
			});
        }
        #endregion

        #region Rare Chest
        /// <summary>
        /// Marks crate processing as running and stops any earlier run, so only one crate loop
        /// exists at a time.
        /// </summary>
        protected void UseCrateInventory(GrowLocationState LocationState)
        {
            IsProcessingCrates = true;
            if (UseCrateInventoryCoroutine != null)
            {
                StopCoroutine(UseCrateInventoryCoroutine);
            }
            UseCrateInventoryCoroutine = StartCoroutine(UseCrateInventoryAsync(LocationState));
        }

        /// <summary>
        /// Checks if the player state is currently processing any crates
        /// </summary>
        public bool IsProcessingCrates { get; protected set; }

        /// <summary>
        /// Waits for the end of the frame, then opens one crate: the highest crate type with a
        /// positive count. When the game scene isn't active or nothing is left, it ends processing.
        /// The popup's hide callback decrements that crate's count and restarts the loop, so crates
        /// open one after another until the inventory is empty.
        /// </summary>
        protected IEnumerator UseCrateInventoryAsync(GrowLocationState LocationState)
        {
            yield return new WaitForEndOfFrame();
            if (!(StageManager.ActiveScene is GameScene))
            {
                UseCrateInventoryFinalize();
                yield break;
            }

            var CratesInventory = LocationState.CratesInventory.Select(x => x.Value).Sum();
            if (CratesInventory < 1)
            {
                UseCrateInventoryFinalize();
                yield break;
            }

            //So, we want to start with the higest valued key
            var SelectedItem = LocationState.CratesInventory.OrderByDescending(x => x.Key).Where(x => x.Value > 0).FirstOrDefault();
            // With no positive entry, FirstOrDefault returns a default pair whose Value is 0,
            // which ends processing here.
            if (SelectedItem.Value == 0)
            {
                UseCrateInventoryFinalize();
                yield break;
            }

            var GameScene = (GameScene)StageManager.ActiveScene;
            var CratesOpenPopup = GameScene.ControllerSettings.PopupManager.CrateOpenPopup;

            while (CratesOpenPopup.IsVisible)
            {
                // Yields one frame at a time until the crate popup from an earlier crate has been
                // hidden.
                yield return true;
            }

            var CrateSetting = GameSettingsManager.Setting.Crates.FindByType(SelectedItem.Key);
            CratesOpenPopup.ReleaseCallBack<CrateOpenPopup>()
                .SetGeneralHideCallBack<CrateOpenPopup>(delegate(BasePopup Popup)
                {
                    LocationState.CratesInventory[SelectedItem.Key]--;
                    UseCrateInventory(LocationState);
                }).OpenCrate(CrateSetting, false, null, LocationState);

            yield break;
        }

        /// <summary>
        /// Clears IsProcessingCrates; every exit path of the crate loop without a popup runs this.
        /// </summary>
        protected void UseCrateInventoryFinalize()
        {
            IsProcessingCrates = false;
        }
        #endregion
    }
}
