/*
 * Builds the request that resumes a player session on the "players/session/resume" endpoint. It
 * adds the stored player id only when one exists.
 */
using Newtonsoft.Json;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Utils;

namespace MelleVel.Server.Endpoints.Player
{
	public class SessionResume : BaseClientEndpointRequest<SessionResume, SessionResumeResponse>
	{
		
		#region implemented abstract members of BaseCryptEndpoint
		
		public override string Url {
			get {  
				return "players/session/resume";
			}
		}
		
		#endregion
		
		/// <summary>
		/// Runs base.OnCreated first, so whatever the base request sets up is in place before the
		/// player id is added.
		/// </summary>
		public override void OnCreated ()
		{
			base.OnCreated ();
			var playerId = PlayerStateManager.GetPlayerID();
			// A null or empty id leaves "playerID" out of the request entirely, so no blank value
			// is sent.
			if (!string.IsNullOrEmpty(playerId))
			{
				Data.Add("playerID", playerId);
			}
		}
	}
}
