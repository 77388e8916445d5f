/*
 * Progress is the location's total of duplicate pieces found; the base defaults apply otherwise.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class DuplicateJarsProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalDuplicatePiecesFound;
	}
}
