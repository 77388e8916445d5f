/*
 * Runs the grow goal slots stored in the player state. It decides when goals unlock, fills empty
 * slots with weighted random goals once their timers finish, and forwards currency and watering
 * events to each assigned goal's processor. It also alerts the player the first time a goal
 * reaches full progress. GetProcessor maps each goal type to a processor created through
 * DependencyManager, and goal selection uses it to test eligibility. After OnGameStarted,
 * AssignAvailableGoals runs every second and Update runs each frame; these and the event handlers
 * do nothing while LocationManager.IsVisiting.
 */
using System.Collections.Generic;
using MelleVel.Achievement;
using MelleVel.Assets;
using MelleVel.DataTypes;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.GoalTournament;
using MelleVel.GrowGoal.Processor;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Persisting;
using MelleVel.Persisting.Base;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Toast;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Sound;
using MelleVel.State;
using MelleVel.State.Elements;
using MelleVel.Utils;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal {

	public class GrowGoalManager : BasePersistingSubManager {

		public override int EventExecutionOrder {
			get { return 20; }
		}

		/// <summary>
		/// Set in Awake, so reads made before any Awake see null.
		/// </summary>
		public static GrowGoalManager Instance { get; private set; }

		public void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Created lazily by the first read of AreGrowGoalsUnlocked and updated by every later
		/// read.
		/// </summary>
		protected ReactiveProperty<bool> mAreGrowGoalsUnlockedReactive;
		
		/// <summary>
		/// Recomputed on every read. It is false until state and settings are loaded, and also
		/// during the tutorial or while visiting. Otherwise it is true from season 1 on, or in
		/// season 0 once plots in use reach the location's threshold: with a threshold of 5, four
		/// plots give false and five give true. Each read also pushes the result into the reactive
		/// property, so subscribers only learn of a change when something reads this getter.
		/// </summary>
		public bool AreGrowGoalsUnlocked {
			get {
				bool unlocked = false;

				// The null and IsStateLoaded checks come first so that CurrentLocationState is
				// only touched once state exists.
				if ((PlayerStateManager == null) || (!PlayerStateManager.IsStateLoaded) || (GameSettingsManager == null) || (GameSettingsManager.Setting == null) || PlayerStateManager.CurrentLocationState.IsTutorialActive || LocationManager.IsVisiting) {
					// we are not really loaded yet
					unlocked = false;
				} else {
					// Unlock once enough plots are in use OR past the first season
					unlocked = this.CurrentLocationState.Season >= 1 || !(this.CurrentLocationState.PlotsInUseCount < CurrentLocationSetting.Defaults.PlotsInUseForGrowGoal);
				}

                // Later reads assign Value, and UniRx's ReactiveProperty notifies subscribers only
                // when the value actually changes.
                if (mAreGrowGoalsUnlockedReactive == null) {
	                mAreGrowGoalsUnlockedReactive = new ReactiveProperty<bool>(unlocked);
                } else {
	                mAreGrowGoalsUnlockedReactive.Value = unlocked;
                }

				return unlocked;
			}
		}

		public ReactiveProperty<bool> AreGrowGoalsUnlockedReactive
		{
			get
			{
				if (mAreGrowGoalsUnlockedReactive == null)
				{
					// The call exists only to run the getter above, which creates the backing
					// property.
					AreGrowGoalsUnlocked.GetHashCode();
				}

				return mAreGrowGoalsUnlockedReactive;
			}
		}

		/// <summary>
		/// Counts assigned slots whose goal progress has reached 1.0 or more, meaning it is ready
		/// to claim.
		/// </summary>
		public int PendingClaimCount
		{
			get
			{
				int count = 0;
				// state
				foreach (GrowGoalSlotState slotState in PlayerStateManager.State.GrowGoalSlots) {
					if (slotState.IsAssigned && slotState.GrowGoalState.Progress >= 1.0f) {
						count++;
					}
				}

				return count;
			}
		}
		
		/// <summary>
		/// A slot adds twice when its goal is both complete and unseen, so one such slot gives 2;
		/// treat the result as a count of reasons, not of slots.
		/// </summary>
		public int PendingClaimOrUnseenCount
		{
			get
			{
				int count = 0;
				// state
				foreach (GrowGoalSlotState slotState in PlayerStateManager.State.GrowGoalSlots) {
					
					if (slotState.IsAssigned && slotState.GrowGoalState.Progress >= 1.0f) {
						count++;
					}			
					
					if (slotState.IsAssigned && slotState.HasSeen == false) {
						count++;
					}
				}

				return count;
			}
		}

		 #region Init/Delegate
        public override void OnGameStarted()
        {
            base.OnGameStarted();

            // Unity finds the method by its string name, first calling it immediately and then
            // every second, so renaming AssignAvailableGoals silently stops slot filling.
            this.InvokeRepeating("AssignAvailableGoals", 0.0f, 1.0f);
        }

		protected GameSettingsManager GameSettingsManager;
		protected PlayerStateManager PlayerStateManager;
		protected LocalizationManager LocalizationManager;
		protected FacebookManager FacebookManager;
		protected StageManager StageManager;
		protected SoundManager SoundManager;
		protected AnalyticsManager AnalyticsManager;
		protected GoalTournamentManager GoalTournamentManager;
		protected AchievementManager AchievementManager;
		protected LocationManager LocationManager;
		protected DependencyManager DependencyManager;

		[Inject]
		public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager, LocalizationManager localizationManager, FacebookManager facebookManager, StageManager stageManager, SoundManager soundManager, AnalyticsManager analyticsManager, GoalTournamentManager goalTournamentManager, AchievementManager achievementManager, LocationManager locationManager, DependencyManager dependencyManager)
		{
			this.PlayerStateManager = playerStateManager;
			this.GameSettingsManager = gameSettingsManager;
			this.LocalizationManager = localizationManager;
			this.FacebookManager = facebookManager;
			this.StageManager = stageManager;
			this.SoundManager = soundManager;
			this.AnalyticsManager = analyticsManager;
			this.GoalTournamentManager = goalTournamentManager;
			this.AchievementManager = achievementManager;
			this.LocationManager = locationManager;
			this.DependencyManager = dependencyManager;
		}

		// Used to initialize given type of goal processor.
		public BaseGrowGoalProcessor GetProcessor(GrowGoalType GrowGoalType, GrowGoalState GrowGoalState = null)
		{

			BaseGrowGoalProcessor processor = null;

			switch (GrowGoalType) {
				
				case MelleVel.GrowGoal.GrowGoalType.ActivateDj:
					processor = this.DependencyManager.Create<ActivateDjProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.ActivateLights:
					processor = this.DependencyManager.Create<ActivateLightsProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.CashCollect:
					processor = this.DependencyManager.Create<CashCollectProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.CoinSwipe:
					processor = this.DependencyManager.Create<CoinSwipeProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.DogTaps:
					processor = this.DependencyManager.Create<DogTapsProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.DroneTaps:
					processor = this.DependencyManager.Create<DroneTapsProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.DuplicateJars:
					processor = this.DependencyManager.Create<DuplicateJarsProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.FourCorners:
					processor = this.DependencyManager.Create<FourCornersProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.CropCircle:
					processor = this.DependencyManager.Create<CropCircleProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.GiftsReceived:
					processor = this.DependencyManager.Create<GiftsReceivedProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.GiftsSent:
					processor = this.DependencyManager.Create<GiftsSentProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.Harvest:
					processor = this.DependencyManager.Create<HarvestGoalProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.JarCollectHarvest:
					processor = this.DependencyManager.Create<JarCollectHarvestProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.OpenJars:
					processor = this.DependencyManager.Create<OpenJarsProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.XpDropsCollected:
					processor = this.DependencyManager.Create<XpDropsCollectedProcessor>();
					break;				
				
				case MelleVel.GrowGoal.GrowGoalType.DroneDilemma:
					processor = this.DependencyManager.Create<DroneDilemmaProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.GemsSpent:
					processor = this.DependencyManager.Create<GemsSpentProcessor>();
					break;

				case MelleVel.GrowGoal.GrowGoalType.BakeSale:
					processor = this.DependencyManager.Create<BakeSaleProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.PlantCrop:
					processor = this.DependencyManager.Create<PlantCropProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.ClaimReward:
					processor = this.DependencyManager.Create<DailyRewardClaimProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.CompleteGoals:
					processor = this.DependencyManager.Create<GrowGoalsClearedProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.OpenWoodCrates:
					processor = this.DependencyManager.Create<OpenWoodCratesProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.OpenBronzeCrates:
					processor = this.DependencyManager.Create<OpenBronzeCratesProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.OpenSilverCrates:
					processor = this.DependencyManager.Create<OpenSilverCratesProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.OpenGoldCrates:
					processor = this.DependencyManager.Create<OpenGoldCratesProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.OpenPlatinumCrates:
					processor = this.DependencyManager.Create<OpenFireCratesProcessor>();
					break;
				
				case MelleVel.GrowGoal.GrowGoalType.OpenGoldJars:
					processor = this.DependencyManager.Create<OpenGoldJarsProcessor>();
					break;

				case MelleVel.GrowGoal.GrowGoalType.FacebookConnect:
					processor = this.DependencyManager.Create<FacebookConnectProcessor>();
					break;
					
				case MelleVel.GrowGoal.GrowGoalType.PlaceMachines:
					processor = this.DependencyManager.Create<PlaceMachinesProcessor>();
					break;
					
				case MelleVel.GrowGoal.GrowGoalType.WaterPlotXTimes:
					processor = this.DependencyManager.Create<WaterPlotXTimes>();
					break;
					
				case MelleVel.GrowGoal.GrowGoalType.WaterBusinessXTimes:
					processor = this.DependencyManager.Create<WaterBusinessXTimes>();
					break;
					
				
			}

			if (processor == null)
			{
				Diagnostics.LogError2("Unable to find Goal Processor for type: " + GrowGoalType);
			}

			if (GrowGoalState != null && processor != null)
			{
				processor.SetGoalState(GrowGoalState);
			}
			
			return processor;
		}
		#endregion

		#region Logic

		protected LocationGameSettings CurrentLocationSetting { get { return this.GameSettingsManager.CurrentLocationSettings; } }
		protected GrowLocationState CurrentLocationState { get { return this.PlayerStateManager.CurrentLocationState; } }

		/// <summary>
		/// Builds a list of types to avoid: the optional excluded type plus every type already in
		/// an assigned slot. It then keeps the settings whose processor exists and finds the player
		/// eligible, that are not already used, and that pass the Facebook, avoid-list and target
		/// checks. One goal is picked using PoolWeight as the weight. A fresh processor and state
		/// are created per setting on every call.
		/// </summary>
		public GrowGoalSetting GetRandomUnassignedGrowGoal(GrowGoalType? excludeGoalType = null)
		{
			PlayerState PlayerState = PlayerStateManager.State;
			GrowGoalSettingCollection AllGoals = GameSettingsManager.Setting.GrowGoals;
			
			List<GrowGoalType> assignedGrowGoalTypes = new List<GrowGoalType>();
			if (excludeGoalType.HasValue)
			{
				assignedGrowGoalTypes.Add(excludeGoalType.Value);
			}
			foreach (GrowGoalSlotState GoalState in PlayerState.GrowGoalSlots) {
				if (GoalState != null && GoalState.IsAssigned) {
					assignedGrowGoalTypes.Add(GoalState.GrowGoalState.GrowGoalType);
				}
			}

			List<GrowGoalSetting> PossibleGoals = AllGoals.FindAll((GrowGoalSetting GrowGoalSetting) => {

				BaseGrowGoalProcessor GoalProcessor = this.GetProcessor(GrowGoalSetting.GrowGoalType, null);
				
				bool ValidGoal = GoalProcessor != null && GoalProcessor.IsPlayerEligible(GrowGoalSetting);
				if (ValidGoal)
				{
					// Remove already assigned goals
					bool AlreadyAssigned = assignedGrowGoalTypes.Contains(GrowGoalSetting.GrowGoalType);
					if (AlreadyAssigned) {
						ValidGoal = false;
					}

					// do not offer facebook connect to unconnected players in tournament mode
					else if (GoalProcessor.RequiresFacebook && !FacebookManager.IsConnected && GoalTournamentManager.HasPlayerJoinedActiveEvent)
					{
						ValidGoal = false;
					}
					
					else {

						// Check AvoidOtherGoals list.
						bool foundInAvoidOtherGoalsList = false;
						// AvoidOtherGoals holds enum names as strings, so a setting listing
						// "Harvest" is rejected when a Harvest goal is assigned or excluded.
						for (int i = 0; !foundInAvoidOtherGoalsList && i < assignedGrowGoalTypes.Count; i++) {
							var goalType = assignedGrowGoalTypes[i];
							if (GrowGoalSetting.AvoidOtherGoals != null && GrowGoalSetting.AvoidOtherGoals.Contains(goalType.ToString())) {
								foundInAvoidOtherGoalsList = true;
								ValidGoal = false;
							}
						}

						// A throwaway state is built only to measure the distance to the target;
						// goals with no positive distance from the player's current value are
						// dropped.
						GrowGoalState goalState = GrowGoalState.CreateForSetting(DependencyManager, GrowGoalSetting);
						if (goalState.TargetValueDeltaFromStart <= 0.0f) {
							ValidGoal = false;
						}
					}
				}
				
				return ValidGoal;
			});
			
			// if there are no valid goals, return ANY goal...
			if (PossibleGoals.Count == 0) {
				Debug.LogWarning("no eligible goals! returning random goal");
				return AllGoals.ToArray().Random();
			}


			GrowGoalSetting ReturnVal = PossibleGoals.WeightedRandom((GrowGoalSetting goalSetting) => {
				return goalSetting.PoolWeight;
			});
			return ReturnVal;
		}

		public void AssignAvailableGoals()
		{
			// Reading AreGrowGoalsUnlocked here also refreshes the reactive unlock flag once a
			// second.
			if(PlayerStateManager != null && PlayerStateManager.IsStateLoaded && ExperienceController.Instance != null && this.AreGrowGoalsUnlocked && !LocationManager.IsVisiting)
			{

				GrowGoalSlotCollection Slots = PlayerStateManager.State.GrowGoalSlots;
				foreach (GrowGoalSlotState SlotState in Slots) {
					
					// Only empty slots whose cooldown has fully elapsed get a goal; other slots
					// are left untouched.
					if(!SlotState.IsAssigned && SlotState.TimePassedPercent >= 1.0f){
						SlotState.AssignRandomGoal();
					}
				}
			}
		}
	
		/// <summary>
		/// Like the cash, gem and watering handlers below, this ignores activity while visiting
		/// another location and forwards the event to the processor of every assigned goal.
		/// </summary>
		public void OnMoneyAdded(Currency moneyAdded)
		{
			if (LocationManager.IsVisiting)
			{
				return;
			}
			foreach (GrowGoalSlotState GoalState in PlayerStateManager.State.GrowGoalSlots) {
				if (GoalState != null && GoalState.GrowGoalState != null && GoalState.IsAssigned) {
					BaseGrowGoalProcessor Processor = GoalState.GrowGoalState.GoalProcessor;
					Processor.OnMoneyAdded(moneyAdded);
				}
			}
		}

		public void OnCashAdded(Currency cashAdded) {
			if (LocationManager.IsVisiting)
			{
				return;
			}
			foreach (GrowGoalSlotState GoalState in PlayerStateManager.State.GrowGoalSlots) {
				if (GoalState != null && GoalState.GrowGoalState != null && GoalState.IsAssigned) {
					BaseGrowGoalProcessor Processor = GoalState.GrowGoalState.GoalProcessor;
					Processor.OnCashAdded(cashAdded);
				}
			}
		}

		public void OnGemsSpent(Currency gemsSpent) {
			if (LocationManager.IsVisiting)
			{
				return;
			}
			foreach (GrowGoalSlotState GoalState in PlayerStateManager.State.GrowGoalSlots) {
				if (GoalState != null && GoalState.GrowGoalState != null && GoalState.IsAssigned) {
					BaseGrowGoalProcessor Processor = GoalState.GrowGoalState.GoalProcessor;
					Processor.OnGemsSpent(gemsSpent);
				}
			}
		}

		public void OnPlotWatered(PlotBusinessState businessState, int levels)
		{
			if (LocationManager.IsVisiting)
			{
				return;
			}
			
			foreach (GrowGoalSlotState GoalState in PlayerStateManager.State.GrowGoalSlots) {
				if (GoalState != null && GoalState.GrowGoalState != null && GoalState.IsAssigned) {
					BaseGrowGoalProcessor Processor = GoalState.GrowGoalState.GoalProcessor;
					// The number of levels watered is passed through unchanged for each processor
					// to count.
					Processor.OnPlotWatered(businessState, levels);
				}
			}
		}
		#endregion

		/// <summary>
		/// Runs only in the player's own, loaded GameScene. Every assigned goal at full progress is
		/// marked as having hit its target each frame. HasAlertedWhenFinished limits the toasts and
		/// sound to the first frame the goal is seen complete.
		/// </summary>
		public void Update()
		{
			if (LocationManager.IsVisiting)
			{
				return;
			}
			
			if (!this.PlayerStateManager.IsStateLoaded)
			{
				return;
			}

			if (!(this.StageManager.ActiveScene is GameScene)) {
				return;
			}

			foreach (GrowGoalSlotState currentState in this.PlayerStateManager.State.GrowGoalSlots) {
				if (currentState != null && currentState.GrowGoalState != null && currentState.IsAssigned) {
					if (currentState.GrowGoalState.Progress >= 1.0f) {
						currentState.GrowGoalState.HasHitTargetValue = true;
						if (!currentState.GrowGoalState.HasAlertedWhenFinished) {
							// The flag is set before the setting lookup, so a goal with a missing
							// setting logs its warning once and then never alerts.
							currentState.GrowGoalState.HasAlertedWhenFinished = true;

							// show toast
							GrowGoalSetting setting = currentState.GrowGoalState.GrowGoalSetting;
							if (setting == null) {
								Debug.LogWarning("Failed to find goal setting for slot state: " + currentState.GrowGoalState);
							} else {
								if (this.StageManager.ActiveScene is GameScene) {
									GameScene gameScene = (this.StageManager.ActiveScene as GameScene);
									Sprite goalIcon = null;

									// A processor's own sprite takes precedence over the icon
									// named in the goal setting.
									if (currentState.GrowGoalState.GoalProcessor.HasCustomIcon) {
										goalIcon = currentState.GrowGoalState.GoalProcessor.CustomIconSprite;
									} else {
										goalIcon = AssetResources.Instance.GetGoalIcon(setting.IconName);
									}
									
									// The title is the localized completion prefix followed by the
									// goal's description, separated by a space.
									string title = this.LocalizationManager.Resolve("[#Popups.GrowGoal.Completed]") + " " + currentState.GrowGoalState.Description;
									gameScene.ShowLevelUpToast(goalIcon, title);

									ToastManager.Instance.UnlockToastManager.CreateToast(goalIcon, "[#GameScene.UnlockToast.GoalComplete]", currentState.GrowGoalState.Description);

									// play sfx
									this.SoundManager.TriggerEvent("OnGrowGoalCompleted");
								}
							}
						}
					}
				}
			}
			
		}

		public void CheckToShowGrowGoal()
		{
			// Reading the property has the side effect of pushing the current unlock state to
			// subscribers.
			bool unlocked = AreGrowGoalsUnlocked;
		}
	}
}
