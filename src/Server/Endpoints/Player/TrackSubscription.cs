using UnityEngine;

using System;
using MelleVel.Persisting;
using MelleVel.Server.Endpoints.Base.Wildcard;
using MelleVel.Server.Endpoints.Player.Response;
using Newtonsoft.Json;
using MelleVel.IAP;

namespace MelleVel.Server.Endpoints.Player {
	public class TrackSubscription : BaseWildcardEndpointRequest<TrackSubscription, TrackSubscriptionResponse> {
		#region implemented abstract members of BaseEndpointRequest

        public override string Endpoint
        {
            get
            {
                return "players/subscription/track";
            }
        }
		
		public TrackSubscription SetReceipt (IReceiptValidationResponse Receipt) {
			Data["receipt"] = Receipt;
			return this;
		}
		
		public override void OnCreated () {
			base.OnCreated();

            #if UNITY_IOS
            string platform = "ios";
            #elif UNITY_ANDROID
            string platform = "android";
            #else
            string platform = null;
            throw new Exception("Unsupported platform");
            #endif

            Data.Add ("playerID", PlayerStateManager.GetPlayerID ());
			Data.Add ("idfa", AnalyticsManager.DeviceID);
            Data.Add("platform", platform);

		}
		#endregion
		
	}
}
