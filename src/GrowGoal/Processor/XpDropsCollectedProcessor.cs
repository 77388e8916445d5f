/*
 * Progress is the location's total count of collected XP drops.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class XpDropsCollectedProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalXpDropCount;
	}
}
