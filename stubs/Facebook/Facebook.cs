// Stand-in for the Facebook SDK (Facebook.Unity): init succeeds, login logs in a local user,
// Graph API calls answer with an empty result, app requests answer cancelled unless a test has
// picked recipients (InviteRecipients), app events are
// recorded and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        bool Cancelled { get; }
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
        Texture2D Texture { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        public AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; }
    }

    internal class FBResult : ILoginResult, IGraphResult, IAppRequestResult
    {
        public bool Cancelled { get; set; }
        public string Error { get; set; }
        public string RawResult { get; set; } = "{}";
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public AccessToken AccessToken { get; set; }
        public IList<object> ResultList { get; set; } = new List<object>();
        public Texture2D Texture { get; set; }
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; }
    }

    public static class FB
    {
        public const string LocalUserId = "local-user";
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
        public static readonly List<string> AppEvents = new List<string>();

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            AccessToken.CurrentAccessToken = new AccessToken("local-token-" + Guid.NewGuid().ToString("N"), LocalUserId);
            Debug.Log("[Facebook] logged in " + LocalUserId);
            callback?.Invoke(new FBResult { AccessToken = AccessToken.CurrentAccessToken });
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        // No Facebook graph here: every query answers with an empty result.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            callback?.Invoke(new FBResult());
        }

        /// <summary>The friends the local user picks in the request dialog; while empty the dialog is cancelled.</summary>
        public static readonly List<string> InviteRecipients = new List<string>();

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (InviteRecipients.Count > 0)
            {
                callback?.Invoke(new FBResult { RequestID = Guid.NewGuid().ToString("N"), To = new List<string>(InviteRecipients) });
                return;
            }
            callback?.Invoke(new FBResult { Cancelled = true, RawResult = "{\"cancelled\":true}", ResultDictionary = new Dictionary<string, object> { { "cancelled", true } } });
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            var line = logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + " " + Sdks.Text.Of(parameters);
            AppEvents.Add(line);
            Debug.Log("[Facebook] LogAppEvent " + line);
        }
    }
}
