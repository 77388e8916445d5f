/*
 * Progress is the location's running total of drone taps; the base defaults apply otherwise.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class DroneTapsProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalDroneTaps;
	}
}
