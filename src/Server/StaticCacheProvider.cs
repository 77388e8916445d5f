/*
 * Serializable pair of body text and the last-modified time it was stored with.
 */
using System;

namespace MelleVel.Server
{
	[Serializable]
	public class StaticCacheProvider
	{
		public DateTime LastModified { get; set; }
		public string Content { get; set; } 
	}
}
