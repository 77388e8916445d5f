/*
 * Serializable snapshot of a business's rarity tier. Setting CurrentRarity also sets NextRarity to
 * the following enum value, or to null at Legendary. NextLevelPiecesIndexes holds the flag
 * positions belonging to that next tier.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelleVel.State.Elements
{
	public class BusinessTreeState
	{
		[JsonProperty("businessKey")]
		public string BusinessKey { get; set; }

		[JsonProperty("currentRarity")]
		protected BusinessTreeTypes mCurrentRarity { get; set; }
		[JsonIgnore]
		public BusinessTreeTypes CurrentRarity
		{
			get
			{
				return this.mCurrentRarity;
			}
			set
			{
				this.mCurrentRarity = value;
				if(this.mCurrentRarity != BusinessTreeTypes.Legendary)
				{
					this.NextRarity = (BusinessTreeTypes)((int)value + 1);
				}
				else
				{
					this.NextRarity = null;
				}
			}
		}

		[JsonProperty("nextRarity")]
		public BusinessTreeTypes? NextRarity { get; private set; }

		[JsonProperty("nextLevelPiecesIndexes")]
		public List<int> NextLevelPiecesIndexes { get; set; }
	}
}
