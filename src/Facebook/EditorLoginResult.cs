/*
 * Plain property bags that implement the Facebook SDK's login, Graph and app-request result
 * interfaces, so results can be built by hand and passed to code expecting those interfaces. No
 * logic runs: each property returns what was assigned, and unset ones stay null or false.
 */
using System.Collections.Generic;
using Facebook.Unity;

namespace MelleVel.Facebook {
    public class EditorLoginResult : ILoginResult {

		public AccessToken AccessToken { get; set; }
		public bool Cancelled { get; set; }
		public string Error { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
	}

	public class EditorGraphResult : IGraphResult
	{
		public bool Cancelled { get; set; }
		public string Error { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		/// <summary>
		/// ResultList and Texture are filled independently of ResultDictionary; nothing derives one
		/// from another.
		/// </summary>
		public IList<object> ResultList { get; set; }
		public UnityEngine.Texture2D Texture { get; set; }

	}

	public class EditorAppRequest : IAppRequestResult
	{
		public bool Cancelled { get; set; }
		public string Error { get; set; }
		public string RawResult { get; set; }
		public string RequestID { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public IEnumerable<string> To { get; set; }
	}
}
