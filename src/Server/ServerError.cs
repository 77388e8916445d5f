/*
 * Records a server error's status code, error code and message. It classifies the error by HTTP
 * status alone.
 */
using Newtonsoft.Json;
using MelleVel.Utils;

namespace MelleVel.Server {
	public class ServerError {

		[JsonProperty("statusCode")]
		public int ResponseStatusCode;

		[JsonProperty("errorCode")]
		public int ErrorCode;

		[JsonProperty("errorMessage")]
		public string ErrorMessage;

		/// <summary>
		/// JsonIgnore keeps this derived value out of the JSON.
		/// </summary>
		[JsonIgnore]
		public ServerErrorType ErrorType
		{
			// A status of 0 gives NotReachable and 200 gives ServerHandled. Any other status, such
			// as 500, gives ServerCrashed.
			get
			{
				if (ResponseStatusCode == 0)
				{
					return ServerErrorType.NotReachable;
				}
				if (ResponseStatusCode == 200)
				{
					return ServerErrorType.ServerHandled;
				}
				return ServerErrorType.ServerCrashed;
			}
		}
	}
}
