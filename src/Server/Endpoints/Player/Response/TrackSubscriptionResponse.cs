/*
 * Pairs the TrackSubscription wildcard request with a response that reads no fields and takes no
 * action once it arrives.
 */
using MelleVel.Server.Endpoints.Base.Wildcard;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response {
	public class TrackSubscriptionResponse : BaseWildcardEndpointResponse<TrackSubscription, TrackSubscriptionResponse> {
		
		#region implemented abstract members of BaseWildcardEndpointResponse
		
		public override void Process (TrackSubscription Request) {
			// Does nothing
		}
		
		#endregion
		
	}
}
