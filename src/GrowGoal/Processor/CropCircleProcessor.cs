/*
 * Progress counts the unlocked, assigned plots, but drops to 0 once the plot with Index 4 is
 * occupied. The target is fixed at 8, and the counter and start value are 0.
 */
using System;
using MelleVel.Scenes.Game;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class CropCircleProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue {
			get {
				// Outside the game scene or while harvesting, the value is 0.
				if (GameScene == null || GameScene.GameInterface.Value == GameInterfaceType.Harvesting)
					return 0;
				var plotCollection = CurrentLocationState.Plots;
				var isCircle = true;
				var count = 0;
				// The loop stops at the first occupied plot with Index 4; e.g. plots 0, 1 and 2
				// occupied give 3, and also occupying plot 4 gives 0.
				for (var i = 0; isCircle && i < plotCollection.Count; i += 1) {
					var plotState = plotCollection[i];
					if (!plotState.IsUnlockedAndAssigned ())
						continue;
					if (plotState.Index != 4)
						count += 1;
					else
						isCircle = false;
				}
				return isCircle ? count : 0;
			}
		}


		public override bool IsPlayerEligible (GrowGoalSetting setting)
		{
			if (!base.IsPlayerEligible (setting))
				return false;
			// Offered only while the goal is not already complete.
			return CurrentValue < 8;
		}


        public override double TargetValueForState (GrowGoalState goalState)
        {
			return 8;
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
