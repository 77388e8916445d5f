/*
 * Describes one span of time with the profit and duration multipliers and boost copies active in
 * it, and lazily reports whether a Friends boost is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.State.Elements;

namespace MelleVel.State.Helpers
{
	public struct TimeSplit
	{
		public double ProfitMultiplier { get; set; }
		public float DurationMultiplier { get; set; }
		public List<BoostStateClone> Boosts { get; set; }

		public double Seconds { get; set; }
		public double TimeFrom { get; set; }
		public double TimeTo { get; set; }

		private Boolean? mHasFriendsBoost;

		public Boolean HasFriendsBoost {
			get
			{
				// The result is cached in this struct copy on first read, so later changes to
				// Boosts are not seen by it.
				if (!mHasFriendsBoost.HasValue)
				{
					if(Boosts.Where(x => x.BoostState.Key == BoostTypes.Friends).Count() > 0)
					{
						mHasFriendsBoost = true;
					} else
					{
						mHasFriendsBoost = false;
					}
				}
				return mHasFriendsBoost.Value;
			}
		}

		public override string ToString()
		{
			return "Split (" + Seconds.ToString("n2") + ") [" + TimeFrom.ToString("n0") + ">" + TimeTo.ToString("n0") + "]";
		}
	}
}
