/*
 * Plain JSON-mapped record for a plot upgrade entry that ties a location id and plot number to a
 * level, skin, title and profit multiplier, plus the price and currency needed to unlock it; it
 * holds no logic.
 */
using MelleVel.DataTypes;
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements
{
	public class PlotUpgradeSetting
	{
		[JsonProperty("location")]
		public string LocationId { get; set; }
		
		[JsonProperty("key")]
		public string Key { get; set; }
		
		[JsonProperty("plot")]
		public int Plot { get; set; }
		
		[JsonProperty("level")]
		public int Level { get; set; }
		
		[JsonProperty("skin")]
		public string Skin { get; set; }
		
		[JsonProperty("profitMultiplier")]
		public float ProfitMultiplier { get; set; }
		
		[JsonProperty("unlockPrice")]
		public Currency UnlockPrice { get; set; }
		
		[JsonProperty("title")]
		public string Title { get; set; }
		
		[JsonProperty("unlockCurrency")]
		public UnLockCurrency UnlockCurrency { get; set; }
	}
}
