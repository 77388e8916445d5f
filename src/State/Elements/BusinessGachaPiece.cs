/*
 * Plain mutable record for one piece of a business, with no logic of its own; CollectionIndexes
 * stays null until assigned.
 */
using System.Collections.Generic;

namespace MelleVel.State.Elements
{
	public class BusinessGachaPiece
	{
		public string BusinessKey { get; set; }
		public int PieceIndex { get; set; }
		public bool Have { get; set; }
		public BusinessTreeTypes Rarity { get; set; }
		public List<int> CollectionIndexes { get; set; }
		public bool MaxedOut { get; set; }
	}
}
