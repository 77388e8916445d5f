/*
 * Holds the saved state of one growth goal: its id, type, counter, start and target values, finish
 * flags, xp reward and custom data, all persisted through JSON. Progress, current value and
 * description are computed on read from a processor that the injected GrowGoalManager supplies,
 * with the CurrentValue getter returning TargetValue instead once the target is flagged as hit.
 * CreateForSetting builds a new state, populates its injected members, rolls an xp reward from the
 * player's current level experience and the setting's ranges, then asks the processor for the
 * remaining values in a fixed order. The injected managers must be populated before GoalProcessor,
 * GrowGoalSetting or Description is read, since those getters dereference them.
 */
using MelleVel.DataTypes;
using MelleVel.GrowGoal;
using MelleVel.GrowGoal.Processor;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Utils;
using Newtonsoft.Json;
using System;
using UnityEngine;
using Zenject;

namespace MelleVel.State.Elements
{

    public class GrowGoalState
    {
        [JsonProperty("goalId")]
        public string GoalId { get; set; }
        [JsonProperty("goalType")]
        public GrowGoalType GrowGoalType { get; set; }
        [JsonProperty("counter")]
        public double Counter { get; set; }
        [JsonProperty("startValue")]
        public double ValueAtStart { get; set; }
        [JsonProperty("targetValue")]
        public double TargetValue { get; set; }
        [JsonProperty("hasAlertedFinish")]
        public bool HasAlertedWhenFinished { get; set; }
        [JsonProperty("hasHitTargetValue")]
        public bool HasHitTargetValue { get; set; }
        [JsonProperty("xp")]
        public int XpDrop { get; set; }
        [JsonProperty("custom")]
        public string Custom { get; set; }

        [JsonIgnore]
        protected BaseGrowGoalProcessor mGoalProcessor;

        [JsonIgnore]
        public float Progress
        {
            get
            {
                // Returns 1 when the target is not above the start value, which also avoids
                // dividing by zero or a negative span, or once the target is flagged as hit.
                // Otherwise, with start 100, target 300 and current 200, the result is
                // (200-100)/(300-100) = 0.5. Nothing here clamps the ratio, so it can fall outside
                // 0..1 if the processor's value does.
                if (TargetValueDeltaFromStart <= 0 || HasHitTargetValue)
                {
                    return 1;
                }

                return (float)(ProgressDeltaFromStart / TargetValueDeltaFromStart);
            }
        }

        [JsonIgnore]
        public double CurrentValue
        {
            get
            {
                // Once the hit flag is set the processor is no longer consulted, and
                // ProgressDeltaFromStart becomes the full target span.
                if (HasHitTargetValue)
                {
                    return TargetValue;
                }

                return GoalProcessor.CurrentValue;
            }
        }

        [JsonIgnore]
        public double ProgressDeltaFromStart
        {
            get
            {
                return CurrentValue - ValueAtStart;
            }
        }

        [JsonIgnore]
        public double TargetValueDeltaFromStart
        {
            get
            {
                return TargetValue - ValueAtStart;
            }
        }

        [JsonIgnore]
        public string Description
        {
            get
            {
                // The processor is always read first, so GrowGoalManager must be injected even
                // when localization is not. Without a custom title, the localized template has
                // {count} replaced by the target-minus-start span formatted as Currency, and the
                // enum name is used when no LocalizationManager was injected.
                if (GoalProcessor.HasCustomTitle)
                {
                    return GoalProcessor.CustomTitle;
                }
                    
                if (LocalizationManager != null)
                {
                    return
                    LocalizationManager.Resolve("[#GrowGoal." + GrowGoalType + "]").Replace("{count}", new Currency(TargetValueDeltaFromStart).ToString(true));
                }
                else
                {
                    return GrowGoalType.ToString();
                }
               
            }
        }


        /// <summary>
        /// Injected fields are excluded from both Unity and JSON serialization and are filled by
        /// DependencyManager.Populate after construction or loading.
        /// </summary>
        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected GrowGoalManager GrowGoalManager;

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected GameSettingsManager GameSettingsManager;

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected LocalizationManager LocalizationManager;

        [JsonIgnore]
        public BaseGrowGoalProcessor GoalProcessor
        {
            get
            {
                // The processor is resolved once and cached. It is not re-resolved if GrowGoalType
                // changes afterwards.
                if (mGoalProcessor == null)
                {
                    mGoalProcessor = GrowGoalManager.GetProcessor(GrowGoalType, this);
                }

                return mGoalProcessor;
            }
        }


        [JsonIgnore]
        protected GrowGoalSetting mSetting;

        [JsonIgnore]
        public GrowGoalSetting GrowGoalSetting
        {
            get
            {
                // A null lookup result is not cached, so an unknown GoalId is searched again on
                // every access.
                if (mSetting == null)
                {
                    mSetting = GameSettingsManager.Setting.GrowGoals.FindById(GoalId);
                }

                return mSetting;
            }
        }

        /// <summary>
        /// Create a grow goal state for the given setting, with a randomised xp drop
        /// </summary>
        public static GrowGoalState CreateForSetting(Dependency.DependencyManager DependencyManager, GrowGoalSetting GrowGoalSetting)
        {
            // Callers receive null for a null setting and must handle it.
            if (GrowGoalSetting == null)
            {
                Diagnostics.LogError2("CrateForRandomSetting called with null setting");
                return null;
            }

            var resultState = new GrowGoalState
            {
                GoalId = GrowGoalSetting.Id,
                GrowGoalType = GrowGoalSetting.GrowGoalType
            };
            // Populate has to run before the GoalProcessor calls below, because the processor
            // getter uses the injected GrowGoalManager.
            DependencyManager.Populate(resultState);

            var playerExperienceAmount = ExperienceController.Instance.CurrentLevel.Experience;
            float xpMult = UnityEngine.Random.Range(GrowGoalSetting.MinXpMult, GrowGoalSetting.MaxXpMult);
            float xpRound = GrowGoalSetting.XpRoundToNearest;
            int xpCap = GrowGoalSetting.XpCap;
            float xpVariance = GrowGoalSetting.XpVariance;

            // The cap applies before the variance is added, so the final reward can exceed XpCap.
            // For example, experience 1000 with multiplier 0.5 gives 500, capped at 400. A
            // variance roll of 0.05 adds 20, giving 420.
            int xpAmountUncapped = Mathf.Min(xpCap, Mathf.RoundToInt(playerExperienceAmount * xpMult));
            int xpVarianceAmount = Mathf.RoundToInt(xpAmountUncapped * UnityEngine.Random.Range(0f, xpVariance));
            xpAmountUncapped += xpVarianceAmount;

            // Rounds to the nearest multiple of XpRoundToNearest, with that multiple as the floor.
            // Continuing the example with a rounding step of 50: 420/50 = 8.4 rounds to 8, giving
            // 400, and max(50, 400) = 400.
            resultState.XpDrop = Mathf.Max(Mathf.RoundToInt(xpRound), Mathf.RoundToInt(Mathf.RoundToInt(xpAmountUncapped / xpRound) * xpRound));

            // Each processor call receives the state with the fields assigned above it already
            // filled in, so reordering these lines changes what a processor can read.
            resultState.Custom = resultState.GoalProcessor.CustomDataForState(resultState);
            resultState.TargetValue = resultState.GoalProcessor.TargetValueForState(resultState);
            resultState.Counter = resultState.GoalProcessor.StartingCounterForState(resultState);
            resultState.ValueAtStart = resultState.GoalProcessor.ValueAtStartForState(resultState);

            return resultState;
        }
    }
}
