/*
 * A JSON-mapped session span with a start value and an optional end value.
 */
using MelleVel.Utils;
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.Server.Serializable.Batch {
	[System.Serializable]
	public class BatchSession {
		[JsonProperty("start")]
		public long Start;
		/// <summary>
		/// Nullable, so a session can be carried with no end value.
		/// </summary>
		[JsonProperty("end")]
		public long? End;
	}

}
