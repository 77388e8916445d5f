using Newtonsoft.Json;
using UnityEngine;

using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Build;
using MelleVel.Persisting;
using MelleVel.State;

namespace MelleVel.Server.Endpoints.Player
{
	public class SessionStart : BaseClientEndpointRequest<SessionStart, SessionStartResponse>
	{
		#region implemented abstract members of BaseCryptEndpoint
		
		public override string Url {
			get {  
				return "players/session/start";
			}
		}
		
		#endregion

		public override void OnCreated ()
        {
			base.OnCreated ();
            if (BuildConfigurationManager.BuildConfiguration != null)
            {
				var buildId = BuildConfigurationManager.BuildConfiguration.BuildID;
                Data.Add("buildID", buildId);
			}
			Data.Add("sessionID", PlayerStateManager.StateMeta.SessionID);
			Data.Add("timestamp", Timestamp);
			Data.Add("version", Application.version);
            Data.Add("deviceID", AnalyticsManager.DeviceID);
			string platform = string.Empty;
			#if UNITY_ANDROID
			platform = "android";
			#elif UNITY_IOS
			platform = "ios";
			#endif
			
			Data.Add("platform", platform);
			var playerId = PlayerStateManager.GetPlayerID();
			if (!string.IsNullOrEmpty(playerId))
			{
				Data.Add("playerID", playerId);
			}
		}
	}
}
