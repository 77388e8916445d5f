/*
 * Represents one slot that holds at most one grow goal along with a timer. A slot with no goal
 * counts as unassigned, and TimePassed measures progress toward the Cooldown from the defaults
 * settings. AssignRandomGoal fills the slot by asking the goal manager for a goal, passing the
 * previous goal's type. Claim pays out only once progress reaches 1, but it always empties the
 * slot and restarts the timer. SkipGoal empties the slot with only the skip cooldown left to run,
 * and SkipCooldown empties it and refills it at once. New slots come from CreateDefault, which
 * injects the managers and starts the timer at its maximum.
 */
using System;
using MelleVel.Achievement;
using MelleVel.GameTime;
using MelleVel.GrowGoal;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;
using MelleVel.Dependency;

namespace MelleVel.State.Elements
{
    public class GrowGoalSlotState
    {
        [NonSerialized]
        [Inject, JsonIgnore]
        protected GrowGoalManager GrowGoalManager;
        [NonSerialized]
        [Inject, JsonIgnore]
        protected PlayerStateManager PlayerStateManager;
        [NonSerialized]
        [Inject, JsonIgnore]
        protected GameSettingsManager GameSettingsManager;
		[NonSerialized]
		[Inject, JsonIgnore]
		protected AnalyticsManager AnalyticsManager;
        [NonSerialized]
        [Inject, JsonIgnore]
        protected AchievementManager AchievementManager;
        [NonSerialized]
        [Inject, JsonIgnore]
        protected DependencyManager DependencyManager;

        [JsonProperty("index")]
        public int Index { get; set; }
        [JsonProperty("prevGoalType")]
        public GrowGoalType PreviousGoalType { get; set; }
        [JsonProperty("slotGrowGoal")]
        public GrowGoalState GrowGoalState { get; set; }
        [JsonProperty("timePassed")]
        public float TimePassed { get; set; }
        [JsonProperty("hasSeenSlotAssigned")]
        public bool HasSeen { get; set; }

        [JsonIgnore]
        public bool IsAssigned
        {
            get
            {
                return this.GrowGoalState != null;
            }
        }

        [JsonIgnore]
        public float TimePassedPercent
        {
            get
            {
                // The ratio is clamped to 0..1: 30 of 120 gives 0.25, and the float.MaxValue start
                // of a default slot gives 1.
                return Mathf.Clamp(this.TimePassed / this.Cooldown, 0, 1);
            }
        }

        [JsonIgnore]
        public float Cooldown
        {
            get
            {
                return this.GameSettingsManager.Setting.Defaults.GrowGoalSlotCooldown;
            }
        }

        [JsonIgnore]
        public bool IsReadyToClaim
        {
            get
            {
                return this.IsAssigned && this.GrowGoalState.Progress >= 1;
            }
        }

        /// <summary>
        /// Returns the goal's crate setting only when the goal is ready, and null otherwise. Either
        /// way the slot is emptied and its timer reset, so a call made too early discards the goal
        /// with no reward.
        /// </summary>
        public CrateSetting Claim()
        {
            CrateSetting CrateSetting = null;
            if(this.IsReadyToClaim)
            {
                this.PlayerStateManager.CurrentLocationState.TotalGrowGoalsCleared++;
                this.AchievementManager.Processor.OnGrowGoalCleared();
                GrowGoalSetting GrowGoalSetting = this.GameSettingsManager.Setting.GrowGoals.FindById(this.GrowGoalState.GoalId);
                CrateSetting = GrowGoalSetting.CrateSetting;
                this.PlayerStateManager.AddStar(this.GrowGoalState.XpDrop);
                AnalyticsManager.OnGoalComplete();
            }
            this.TimePassed = 0;
            if(this.GrowGoalState != null)
            {
                // Remembered so the next AssignRandomGoal can pass it to the goal manager.
                this.PreviousGoalType = this.GrowGoalState.GrowGoalType;
            }
            this.GrowGoalState = null;
            return CrateSetting;
        }

        public void MarkAsSeen()
        {
            this.HasSeen = true;
        }

        public void SkipGoal()
        {
            if(this.GrowGoalState != null)
            {
                this.PreviousGoalType = this.GrowGoalState.GrowGoalType;
            }
            this.GrowGoalState = null;
            this.HasSeen = false;
            // Starts the timer partway, so only the skip cooldown remains: a cooldown of 120 with
            // a skip cooldown of 30 gives TimePassed 90, which is 75% done.
            this.TimePassed = this.Cooldown - this.GameSettingsManager.Setting.Defaults.GrowGoalSkipCooldown;
        }

        public void SkipCooldown()
        {
            // Unlike SkipGoal, this does not record PreviousGoalType, and it assigns a new goal
            // right away; the slot stays empty if the manager finds none.
            this.GrowGoalState = null;
            this.TimePassed = this.Cooldown;
            this.AssignRandomGoal();
        }

        public GrowGoalState AssignRandomGoal()
        {
            GrowGoalSetting GetRandomUnassignedGrowGoalSetting = this.GrowGoalManager.GetRandomUnassignedGrowGoal(this.PreviousGoalType);
            if(GetRandomUnassignedGrowGoalSetting != null)
            {
                this.GrowGoalState = GrowGoalState.CreateForSetting(this.DependencyManager, GetRandomUnassignedGrowGoalSetting);
                this.HasSeen = false;
                if(GetRandomUnassignedGrowGoalSetting.AssignmentCooldown > 0)
                {
                    // Only goals with an assignment cooldown store a timestamp in the player's
                    // custom data, keyed by goal id plus an _assigned suffix.
                    this.PlayerStateManager.State.SetCustomData<long>(GetRandomUnassignedGrowGoalSetting.Id + "_assigned", TimeManager.Time);
                }
            }
            return this.GrowGoalState;
        }

        public static GrowGoalSlotState CreateDefault(DependencyManager DependencyManager, int Index)
        {
            // TimePassed at float.MaxValue makes a new slot count as past its cooldown from the
            // start.
            GrowGoalSlotState GrowGoalSlotState = new GrowGoalSlotState(){Index = Index, GrowGoalState = null, TimePassed = float.MaxValue};
            // Injects the managers into the object built with new; without this call every manager
            // field stays null.
            DependencyManager.Populate(GrowGoalSlotState);
            return GrowGoalSlotState;
        }
    }
}
