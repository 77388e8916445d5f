/*
 * Plain mutable pair of an integer index and a boolean flag.
 */
namespace MelleVel.State.Elements
{
	public class GachaPieceIndexer
	{
		public int Index { get; set; }
		public bool Have { get; set; }
	}
}
