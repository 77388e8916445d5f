/*
 * Progress is the total of gifts sent from this location, and the goal is marked as requiring
 * Facebook.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class GiftsSentProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalGiftsSent;
		public override bool RequiresFacebook => true;
	}
}
