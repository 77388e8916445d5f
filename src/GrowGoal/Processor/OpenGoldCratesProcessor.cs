/*
 * Progress is the location's total of gold crates opened; the base defaults apply otherwise.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class OpenGoldCratesProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalGoldCratesOpened;
	}
}
