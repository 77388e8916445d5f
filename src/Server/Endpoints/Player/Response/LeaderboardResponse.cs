/*
 * Data shapes for the tournament leaderboard reply. A TournamentLeaderboardResponse carries the
 * caller's own rank and score as integers, plus two lists of TournamentLeaderboardEntry: the top
 * players and the players ranked around the caller. Each entry holds its player's id, Facebook id,
 * display name, score and rank, all as strings. Process is empty, so the base response type only
 * fills these fields and no further step runs against the TournamentLeaderboard request.
 */
using System.Collections.Generic;
using MelleVel.Server.Endpoints.Base.Client;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response {
	
	[System.Serializable]
	public class TournamentLeaderboardEntry {
		[JsonProperty ("playerId")]
		public string PlayerId;
		[JsonProperty ("facebookId")]
		public string FacebookId;
		[JsonProperty ("name")]
		public string Nickname;
		[JsonProperty ("score")]
		public string Score;
		[JsonProperty ("rank")]
		public string Rank;
	}

	/// <summary>
	/// The generic arguments pair this response with the TournamentLeaderboard request that
	/// produces it.
	/// </summary>
	public class TournamentLeaderboardResponse : BaseClientEndpointResponse<TournamentLeaderboard, TournamentLeaderboardResponse> {
		[JsonProperty ("result")]
		public string Result;

		[JsonProperty ("playerRank")]
		public int PlayerRank;

		[JsonProperty ("playerScore")]
		public int PlayerScore;

		[JsonProperty ("top")]
		public List<TournamentLeaderboardEntry> TopPlayers;

		[JsonProperty ("surrounding")]
		public List<TournamentLeaderboardEntry> SurroundingPlayers;

		#region implemented abstract members of BaseClientEndpointResponse

		/// <summary>
		/// Left empty, so receiving a leaderboard changes nothing beyond the deserialized fields.
		/// </summary>
		public override void Process (TournamentLeaderboard Request) {

		}
		#endregion
		
	}

}
