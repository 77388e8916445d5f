/*
 * Holds the shared rules for grow goal processors, where each subclass measures one kind of player
 * progress and sets a goal's eligibility, target and starting values. Zenject calls Construct to
 * supply the managers. SetGoalState binds the goal whose Counter the event-driven subclasses raise
 * from the OnMoneyAdded, OnCashAdded, OnGemsSpent and OnPlotWatered hooks, which do nothing here.
 * By default a goal's target is CurrentValue plus a random amount from its setting, and its
 * counter starts at 0. CurrentLocationState and CurrentLocationSetting are read again on every
 * call, so results follow the player's current location.
 */
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.GameTime;
using MelleVel.GrowGoal;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class BaseGrowGoalProcessor
	{
		/// <summary>
		/// The manager fields stay null until Zenject invokes this method, and every member that
		/// reads state or settings depends on them.
		/// </summary>
		[Inject]
		public void Construct
		(
			PlayerStateManager playerStateManager,
			GameSettingsManager gameSettingsManager,
			LocalizationManager localizationManager,
			FacebookManager facebookManager,
			StageManager stageManager,
			LocationManager locationManager
		)
		{
			PlayerStateManager   = playerStateManager;
			GameSettingsManager  = gameSettingsManager;
			LocalizationManager  = localizationManager;
			FacebookManager      = facebookManager;
			StageManager         = stageManager;
			LocationManager      = locationManager;
		}

		protected PlayerStateManager    PlayerStateManager;
		protected GameSettingsManager   GameSettingsManager;
		protected LocalizationManager   LocalizationManager;
		protected FacebookManager       FacebookManager;
		protected StageManager          StageManager;
		protected LocationManager       LocationManager;
		/// <summary>
		/// The goal bound by SetGoalState is null until then, so the counter-based subclasses check
		/// it before touching Counter.
		/// </summary>
		protected GrowGoalState GoalState { get; set; }
		public void SetGoalState (GrowGoalState pGoalState)
		{
			GoalState = pGoalState;
		}

        public virtual double   CurrentValue => 0;
        public virtual bool     RequiresFacebook => false;

		/// <summary>
		/// True when a subclass supplies a sprite; CustomIconSprite is evaluated again on each
		/// read.
		/// </summary>
		public bool HasCustomIcon => CustomIconSprite != null;
		public virtual Sprite CustomIconSprite => null;

		public bool HasCustomTitle => !string.IsNullOrEmpty (CustomTitle);
		public virtual string CustomTitle => null;

		/// <summary>
		/// The checks run in order and the first failure returns false: not visiting, a cash bonus
		/// of at least MinProfitMultiplier, enough game time since the last harvest, the gem
		/// balance, then the assignment cooldown.
		/// </summary>
		public virtual bool IsPlayerEligible (GrowGoalSetting GoalSetting)
		{
			if (LocationManager.IsVisiting)
				return false;

			if (CurrentLocationState.TotalCashBonus < GoalSetting.MinProfitMultiplier)
				return false;

			if (CurrentLocationState.GameTimeSinceHarvest < GoalSetting.MinGameTimeAfterHarvest)
				return false;

			// Skipped when MinGemBalance is 0 or less or when the gem balance has no value, so an
			// unknown balance does not block the goal.
			if (GoalSetting.MinGemBalance > 0 && PlayerStateManager.State.Gems.HasValue && PlayerStateManager.State.Gems.Value < GoalSetting.MinGemBalance)
				return false;

			// Special-case timing: not within specified timespan since last assigned
			if (GoalSetting.AssignmentCooldown > 0) {
				// A stored time of 0 or less counts as never assigned. Example: cooldown 3600,
				// stored 1000, now 2000 gives 1000 < 3600, so the player is ineligible.
				var lastTime = CurrentLocationState.GetCustomData<long> (GoalSetting.Id + "_assigned");
				if (lastTime > 0 && TimeManager.Time - lastTime < GoalSetting.AssignmentCooldown)
					return false;
			}

			return true;
		}

        public virtual double TargetValueForState (GrowGoalState goalState)
        {
            // The default target asks for a further random amount on top of the present value,
            // e.g. current 40 plus a random 10 gives 50.
            return CurrentValue + goalState.GrowGoalSetting.RandomBetweenMinMaxRound;
        }

        public virtual double StartingCounterForState (GrowGoalState goalState)
        {
            return 0;
        }

        public virtual double ValueAtStartForState (GrowGoalState goalState)
        {
            return CurrentValue;
        }

        public virtual void OnMoneyAdded (Currency moneyAdded)
        {
        }

        public virtual void OnCashAdded (Currency cashAdded)
        {
        }

		public virtual void OnGemsSpent (Currency gemsSpent)
		{
		}

		public virtual void OnPlotWatered (PlotBusinessState businessState, int levels)
		{
		}

		public virtual string CustomDataForState (GrowGoalState goalState)
		{
			return string.Empty;
		}


		/// <summary>
		/// Null when the active scene is not a GameScene; the plot-based subclasses then report 0.
		/// </summary>
		protected GameScene GameScene => StageManager.ActiveScene is GameScene ? (GameScene) StageManager.ActiveScene : null;

		protected LocationGameSettings CurrentLocationSetting => GameSettingsManager.CurrentLocationSettings;
		protected GrowLocationState CurrentLocationState => PlayerStateManager.CurrentLocationState;
	
	}
}
