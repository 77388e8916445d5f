/*
 * Adds positive amounts from OnMoneyAdded to the goal counter; the target is an income rate times
 * a rounded random multiplier from the setting.
 */
using System;
using MelleVel.DataTypes;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class CoinSwipeProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => GoalState != null ? GoalState.Counter : 0;

		public override void OnMoneyAdded (Currency amountAdded)
		{
			if (amountAdded <= 0 || GoalState == null)
				return;

			GoalState.Counter += amountAdded.ToDouble ();
		}

		public override double TargetValueForState (GrowGoalState goalState)
		{
			var minIncomeRate = CurrentLocationSetting.Defaults.CoinSwipeGrowGoalMinIncomeRate;
			// The configured minimum rate is scaled by the actual cash bonus only when that bonus
			// is above 1.
			if (CurrentLocationState.TotalCashBonusActual > 1)
				minIncomeRate *= (float)CurrentLocationState.TotalCashBonusActual.ToDouble();
			var currentIncomeRate = CurrentLocationState.ProfitPerSecond.ToDouble();
			var maxChoice = Math.Max(minIncomeRate, currentIncomeRate);
			var randomValue = goalState.GrowGoalSetting.RandomBetweenMinMaxRound;
			// Example: minimum 5 with bonus 2 gives 10, the current rate is 8, the larger is 10,
			// and a random 30 gives a target of 300.
			var coinsAmount = maxChoice * randomValue;
			return coinsAmount;
		}
	}
}
