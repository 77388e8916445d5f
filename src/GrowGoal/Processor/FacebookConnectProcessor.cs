/*
 * Value is 1 when connected to Facebook and 0 otherwise, and the goal marks itself as needing
 * Facebook.
 */
using MelleVel.Settings.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class FacebookConnectProcessor : BaseGrowGoalProcessor
	{
		public override double CurrentValue => FacebookManager.IsConnected ? 1 : 0;
		public override bool RequiresFacebook => true;

		public override bool IsPlayerEligible (GrowGoalSetting setting)
		{
			if (!base.IsPlayerEligible (setting))
				return false;
			// After the base checks pass, the goal is eligible only while not yet connected.
			return !FacebookManager.IsConnected;
		}
	}
}
