/*
 * Plain data holders pairing a plot index with its list of profit-over-time splits.
 */
using System.Collections.Generic;
using MelleVel.DataTypes;
namespace MelleVel.State.Helpers
{
	public class PlotTimeSplitCollection
	{
		public int PlotIndex;
		public List<PlotTimeSplit> Splits;
	}

	public class PlotTimeSplit
	{
		public Currency Profit;
		public double Time;
	}
}
