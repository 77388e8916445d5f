/*
 * Progress is the number of jars the location has gained from harvesting.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class JarCollectHarvestProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalJarsFromHarvesting;
	}
}
