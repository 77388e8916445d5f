/*
 * Adds each positive gem spend to the goal counter; the target is just the setting's rounded
 * random value.
 */
using MelleVel.DataTypes;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class GemsSpentProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => GoalState != null ? GoalState.Counter : 0;

		public override void OnGemsSpent (Currency gemsSpent)
		{
			// Zero or negative spends, and spends made before a goal is bound, are ignored.
			if (gemsSpent <= 0 || GoalState == null)
				return;

			GoalState.Counter += gemsSpent.ToDouble ();
		}

		public override double TargetValueForState (GrowGoalState goalState)
		{
			var randomPercentage = goalState.GrowGoalSetting.RandomBetweenMinMaxRound;
			return randomPercentage;
		}
	}
}
