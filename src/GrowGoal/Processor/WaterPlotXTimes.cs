/*
 * Tracks watering one chosen plot a number of levels. CustomDataForState stores, as text in
 * GoalState.Custom, a random plot index whose water level is at least 1. OnPlotWatered adds the
 * watered levels when the plot index matches. The title shows the plot as a 1-based ordinal and
 * the target as a level count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class WaterPlotXTimes : BaseGrowGoalProcessor
	{
		public override double CurrentValue => GoalState != null ? GoalState.Counter : 0;

		public override void OnPlotWatered (PlotBusinessState businessState, int levels)
		{
			var plotIndex = businessState.PlotIndex;
			// Custom holds the index as text, so the plot index is converted to a string before
			// comparing.
			if (GoalState != null && plotIndex.ToString() == GoalState.Custom)
				GoalState.Counter += levels;
		}

		public override string CustomDataForState (GrowGoalState goalState)
		{
			var target = EligiblePlotIndexes.ToArray ().Random ();
			return target.ToString ();
		}

		public override string CustomTitle {
			get {
				var plot = (TargetPlotIndex + 1).Ordinal ();
				var value = Mathf.RoundToInt ((int) GoalState.TargetValue).ToString ();
				return LocalizationManager.Resolve ("[#GrowGoal.WaterPlotXTimes]")
										  .Replace ("{plot}", plot)
										  .Replace ("{count}", value);
			}
		}

        public override double TargetValueForState (GrowGoalState goalState)
        {
            var plotIndex = TargetPlotIndex;
            // Prices come from the first unlocked business whose supported plot is the target
            // plot.
            var businessSetting = CurrentLocationState.UnlockedBusinessSettings.FirstOrDefault(x => x.PlotSupported == plotIndex);
            var percentage = goalState.GrowGoalSetting.RandomBetweenMinMaxRound;
            var moneyGoal = CurrentLocationState.HighestProfitPerSecond * percentage;
            int level = 1;
            // Counts the upgrade levels paid for by the profit rate times the random percentage;
            // e.g. a goal of 250 with each price 100 leaves 150, 50, then -50, ending at level 4.
            while (moneyGoal > 0)
            {
                Currency price = businessSetting.GetUpgradePriceForLevel(level);
                moneyGoal -= price;
                level++;
            }

			// Targets are at least 10 and then rounded by the setting's roundToNearest, so the
			// example's 4 becomes 10 before rounding.
			level = Mathf.Max (10, level).RoundToNearest (goalState.GrowGoalSetting.roundToNearest);
            return level;
        }


		private List<int> EligiblePlotIndexes {
			get {
				var eligible = new List<int> ();
				var levelStats = CurrentLocationState.PlotWaterLevelStats;
				foreach (var kvp in levelStats) {
					var plotIndex = kvp.Key;
					var waterLevel = kvp.Value;

					if (waterLevel < 1)
						continue;

					eligible.Add (plotIndex);
				}
				// With no watered plots, plot 0 is used so a choice always exists.
				if (eligible.Count == 0)
					eligible.Add (0); // Add a plug if no crops planted:
				return eligible;
			}
		}

		private int TargetPlotIndex {
			get {
				// Defaults to plot 0 until a goal with custom data is bound; otherwise the stored
				// index is parsed.
				if (GoalState == null || string.IsNullOrEmpty (GoalState.Custom))
					return 0;
				else
					return int.Parse (GoalState.Custom);
			}
		}
	}
}
