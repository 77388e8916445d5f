/*
 * CurrentValue is 1 only when the plot at list position 1 is occupied and no occupied plot has an
 * Index other than 1; otherwise it is 0. The target is fixed at 1 and the start values are 0.
 */
using System;
using MelleVel.Scenes.Game;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class DroneDilemmaProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue {
			get {
				if (GameScene == null || GameScene.GameInterface.Value == GameInterfaceType.Harvesting)
					return 0;
				var plotCollection = CurrentLocationState.Plots;
				// Starts false when that plot is empty, which skips the loop and yields 0.
				var isCenterPlot = plotCollection [1].IsUnlockedAndAssigned ();
				// Any other unlocked, assigned plot clears the flag and ends the loop.
				for (var i = 0; isCenterPlot && i < plotCollection.Count; i += 1) {
					var plotState = plotCollection [i];
					if (!plotState.IsUnlockedAndAssigned ())
						continue;
					if (plotState.Index != 1)
						isCenterPlot = false;
				}
				return isCenterPlot ? 1 : 0;
			}
		}

		public override bool IsPlayerEligible (GrowGoalSetting setting)
		{
			if (!base.IsPlayerEligible (setting))
				return false;
			// Offered only while the goal is not already satisfied.
			return CurrentValue < 1;
		}

        public override double TargetValueForState (GrowGoalState goalState)
        {
			return 1;
        }

        public override double StartingCounterForState (GrowGoalState goalState)
        {
			return 0;
        }

        public override double ValueAtStartForState (GrowGoalState goalState)
        {
			return 0;
        }
	}
}
