/*
 * Wraps one Unity WWW request and records when it started and how long callers may wait for it.
 * Callers poll isDone and isTimeout, then read isSuccess, Content and StatusCode. When the second
 * constructor finds no connection, or gets a method other than GET or POST, www stays null. All
 * the readers treat a null www as a finished, failed request with no text. StatusCode is parsed
 * from the response headers once and then cached in mStatusCode.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelleVel.Http
{
	public class HttpClient
	{
		protected WWW www;
		protected int? mStatusCode;

		/// <summary>
		/// Sends Data as a UTF-8 body; Unity's WWW issues a POST when post data is supplied. The
		/// timeout is fixed at 300 seconds.
		/// </summary>
		public HttpClient (string Url, string Data, Dictionary<string, string> Headers)
		{
			var data = UTF8Encoding.UTF8.GetBytes (Data);
			www = new WWW (Url, data, Headers);

			startTime = Time.realtimeSinceStartup;
			timeout = 300;
		}

		/// <summary>
		/// The request is only created when PlayerStateManager reports a connection, but startTime
		/// and timeout are set in every case.
		/// </summary>
		public HttpClient (string Url, HttpMethod Method, Dictionary<string, string> Data, Dictionary<string, string> Headers, float Timeout)
		{
			//Check internet connection
			if (State.PlayerStateManager.IsConnectedToInternet) {
				if (Method == HttpMethod.POST) {
					string serialized = Utils.ObjectUtil.Serialize (Data);
					byte[] data = UTF8Encoding.UTF8.GetBytes (serialized);
					www = new WWW (Url, data, Headers);
				} else if (Method == HttpMethod.GET) {
					string queryString = FormatUrl (Url, Data);
					www = new WWW (queryString, null, Headers);
				}
			}

			startTime = Time.realtimeSinceStartup;
			timeout = Timeout;
		}

		public float startTime { get; set; }

		/// <summary>
		/// Compares unscaled real time with startTime plus timeout, so game time scaling has no
		/// effect; e.g. start 10.0 and timeout 5 gives true once real time passes 15.0.
		/// </summary>
		public bool isTimeout {
			get {
				var currentTime = Time.realtimeSinceStartup;
				var timeout = startTime + this.timeout;
				if(currentTime > timeout)
					return true;
				return false;
			}
		}

		public float timeout { get; set; }

		public bool isDone {
			get {
				// A null www counts as done, so code that polls a request that was never sent does
				// not wait forever.
				if (ReferenceEquals (www, null)) {
					return true;
				}

				return www.isDone;
			} }

		public bool isSuccess {
			get {
				if (ReferenceEquals (www, null)) {
					return false;
				}
				
				if (string.IsNullOrEmpty (www.error)) {
					return true;
				}
				
				return false;
			} }

		protected string text {
			get
			{
				if ( ReferenceEquals( www, null ) )
				{
					return null;
				}

				return www.text;
			}
		}

		protected string error {
			get
			{
				if ( ReferenceEquals( www, null ) )
				{
					return null;
				}

				return www.error;
			}
		}

		public string Content {
			get {
				try {
					string content = text;
					// When the body is null or empty, the error string is returned instead; any
					// exception while reading gives an empty string.
					if (string.IsNullOrEmpty (content)){
						content = error;
					}

					return content;
				} catch {
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Before the request finishes this returns 0 without caching, so a later call can still
		/// parse the real code. The header named "status" is matched case-insensitively after
		/// trimming, and its first token that parses as an integer wins, e.g. "HTTP/1.1 404 Not
		/// Found" gives 404. If no token parses, 0 is cached.
		/// </summary>
		public int StatusCode {
			get {
				if (mStatusCode.HasValue) {
					return mStatusCode.Value;
				} else if(!mStatusCode.HasValue && ! ReferenceEquals( www, null ) && www.isDone && ! ReferenceEquals( www.responseHeaders, null ) ) {
					int statusCode = 0;

					foreach (var kvp in www.responseHeaders) {
						if (!string.IsNullOrEmpty (kvp.Key) && kvp.Key.ToLower ().Trim () == "status") {
							var split = kvp.Value.Split (' ');
							for (int i = 0; i < split.Length; i++) {
								if (int.TryParse (split [i], out statusCode)) {
									break;
								}
							}
						}
					}
					mStatusCode = statusCode;
					return mStatusCode.Value;
				}

				return 0;
			}
		}

		protected string FormatUrl(string Url, Dictionary<string, string> Data) {
			if(Data != null && Data.Count > 0) {
				var dataValues = new List<string>();
				foreach(var kvp in Data) {
					dataValues.Add(WWW.EscapeURL(kvp.Key) + "=" + WWW.EscapeURL(kvp.Value));
				}

				var urlSeparator = "?";
				if(Url.Contains("?")) {
					urlSeparator = "&";
				}

				return Url + urlSeparator + string.Join("&", dataValues.ToArray());
			}

			return Url;
		}
	}
}
