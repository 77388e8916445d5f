/*
 * Progress is the location's total of claimed daily rewards; all other behavior comes from the
 * base class.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class DailyRewardClaimProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalDailyRewardsClaimed;
	}
}
