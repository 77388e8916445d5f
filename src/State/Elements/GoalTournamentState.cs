/*
 * Serializable snapshot taken when a tournament is joined: the join timestamp, tier and
 * leaderboard id, plus the ad and gem counters as they stood then.
 */
using MelleVel.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.State.Elements
{
	public class GoalTournamentState
	{
		[JsonProperty("joinedTs")]
		public long JoinedTime { get; set; }
		[JsonProperty("joinedTier")]
		public string JoinedTier { get; set; }
		[JsonProperty("joinedLeaderboardId")]
		public string JoinedLeaderboardId { get; set; }
		[JsonProperty("adsWhenJoined")]
		public int AdsWatchedWhenJoined { get; set; }
		[JsonProperty("gemsWhenJoined")]
		public int GemsSpentWhenJoined { get; set; }
	}
}
