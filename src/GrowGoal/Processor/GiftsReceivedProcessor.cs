/*
 * Progress is the total of gifts received at this location, and the goal is marked as requiring
 * Facebook.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class GiftsReceivedProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => CurrentLocationState.TotalGiftsReceived;
		public override bool RequiresFacebook => true;
	}
}
