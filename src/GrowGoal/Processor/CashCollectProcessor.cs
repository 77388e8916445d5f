/*
 * Tallies positive cash amounts reported through OnCashAdded into the bound goal's counter, and
 * sets the target from the location's highest income rate converted to cash.
 */
using MelleVel.DataTypes;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class CashCollectProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => GoalState != null ? GoalState.Counter : 0;

		public override void OnCashAdded (Currency amountAdded)
		{
			// Ignores zero or negative amounts and any call made before a goal is bound.
			if (amountAdded <= 0 || GoalState == null)
				return;

			GoalState.Counter += amountAdded.ToDouble ();
		}

		public override double TargetValueForState (GrowGoalState goalState)
		{
			var randomPercentage = goalState.GrowGoalSetting.RandomBetweenMinMaxFloat;
			var highestProfitPerSecond = CurrentLocationState.HighestProfitPerSecond;
			var rawIncomeGoal = highestProfitPerSecond * randomPercentage;
			var cashGoal = CurrentLocationState.CalculateCashFromCoins (rawIncomeGoal).ToDouble();
			// A computed goal below the configured minimum is replaced by the cash balance
			// recorded after the last harvest.
			if (cashGoal < CurrentLocationSetting.Defaults.CashGrowGoalMinTarget)
				cashGoal = CurrentLocationState.CashBalanceAfterLastHarvest.ToDouble();
			return cashGoal;
		}
	}
}
