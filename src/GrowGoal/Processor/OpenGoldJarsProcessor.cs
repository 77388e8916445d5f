/*
 * Progress is the location's total of gold jars opened; the base defaults apply otherwise.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class OpenGoldJarsProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalGoldJarsOpened;
	}
}
