/*
 * Counts the occupied plots at indexes 0, 2, 6 and 8, and CurrentValue drops to 0 as soon as any
 * other plot is occupied. The target is fixed at 4 and the start values are 0.
 */
using System;
using MelleVel.Scenes.Game;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class FourCornersProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue {
			get {
				// Returns 0 outside the game scene or while harvesting.
				if (GameScene == null || GameScene.GameInterface.Value == GameInterfaceType.Harvesting)
					return 0;
				var plotCollection = CurrentLocationState.Plots;
				var isCorners = true;
				var count = 0;
				for (var i = 0; isCorners && i < plotCollection.Count; i += 1) {
					var plotState = plotCollection[i];
					if (!plotState.IsUnlockedAndAssigned ())
						continue;
					// E.g. plots 0 and 8 occupied give 2; also occupying plot 5 clears the flag
					// and gives 0.
					if (plotState.Index == 0 ||plotState.Index == 2 || plotState.Index == 6 || plotState.Index == 8)
						count += 1;
					else
						isCorners = false;
				}
				return isCorners ? count : 0;
			}
		}


		public override bool IsPlayerEligible (GrowGoalSetting setting)
		{
			if (!base.IsPlayerEligible (setting))
				return false;
			// Offered only while fewer than 4 qualifying plots are held.
			return CurrentValue < 4;
		}


        public override double TargetValueForState (GrowGoalState goalState)
        {
			return 4;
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
