/*
 * Progress is the location's count of grow goals cleared so far.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class GrowGoalsClearedProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalGrowGoalsCleared;
	}
}
