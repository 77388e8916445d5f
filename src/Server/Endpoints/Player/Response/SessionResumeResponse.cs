/*
 * Reply to a session resume, holding only the server timestamp.
 */
using MelleVel.Server.Endpoints.Base.Client;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response
{

	public class SessionResumeResponse : BaseClientEndpointResponse<SessionResume, SessionResumeResponse>
	{
		#region Public
		/// <summary>
		/// Nullable, so a missing timestamp can be told apart from zero. Process does not apply it
		/// anywhere.
		/// </summary>
		[JsonProperty("serverTimestamp")]
		public long? ServerTimestamp;
		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public SessionResumeResponse()
		{
		}

		#endregion

		#region Methods

		public override void Process(SessionResume Request)
		{
		}

		#endregion
	}
}
