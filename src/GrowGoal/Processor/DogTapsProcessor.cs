/*
 * Progress is the location's running total of dog taps; the base defaults apply otherwise.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class DogTapsProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalDogTaps;
	}
}
