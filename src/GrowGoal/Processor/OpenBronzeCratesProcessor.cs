/*
 * Progress is the location's total of bronze crates opened; the base defaults apply otherwise.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class OpenBronzeCratesProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalBronzeCratesOpened;
	}
}
