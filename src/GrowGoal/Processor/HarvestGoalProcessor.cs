/*
 * Progress is the location's Season value; the base defaults apply otherwise.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class HarvestGoalProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.Season;
	}
}
