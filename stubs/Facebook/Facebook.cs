// Stand-in for the Facebook SDK (Facebook.Unity): init succeeds; the device's account and its
// friends are read from facebook.txt in the data folder (first line "id name" of this device's user,
// written with a new id when missing; each further line "id name" of a friend); login logs that
// user in on this device, the Graph API answers the user's and the friends' id and name, app requests
// go to the friends named (or, with none named, to every friend the file lists; cancelled with none);
// app events are recorded and printed.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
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
        static AccessToken sCurrent;
        static string sDevice;

        /// <summary>The login belongs to the device (data folder) it was made on.</summary>
        public static AccessToken CurrentAccessToken
        {
            get { return sDevice == Application.persistentDataPath ? sCurrent : null; }
            internal set { sCurrent = value; sDevice = Application.persistentDataPath; }
        }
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
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
        public static readonly List<string> AppEvents = new List<string>();

        /// <summary>facebook.txt's accounts as (id, name): this device's user first, then the friends.</summary>
        static List<(string Id, string Name)> Accounts
        {
            get
            {
                return Sdks.Device.Lines("facebook.txt", "fb").Select(l => l.Trim().Split(' ', 2))
                    .Select(a => (a[0], a.Length > 1 ? a[1].Trim() : a[0])).ToList();
            }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var me = Accounts[0].Id;
            AccessToken.CurrentAccessToken = new AccessToken("local-token-" + Guid.NewGuid().ToString("N"), me);
            Debug.Log("[Facebook] logged in " + me);
            callback?.Invoke(new FBResult { AccessToken = AccessToken.CurrentAccessToken });
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        /// <summary>"me..." answers the user, an id the account of that id; deletes succeed.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (method == HttpMethod.DELETE)
            {
                callback?.Invoke(new FBResult { RawResult = "{\"success\":true}", ResultDictionary = new Dictionary<string, object> { { "success", true } } });
                return;
            }
            string id = query.Split('?')[0].Trim('/');
            var account = id == "me" ? (IsLoggedIn ? Accounts[0] : default) : Accounts.FirstOrDefault(a => a.Id == id);
            if (account.Id == null)
            {
                callback?.Invoke(new FBResult { Error = "Unknown user " + id, RawResult = "{\"error\":\"Unknown user\"}" });
                return;
            }
            var answer = new Dictionary<string, object> { { "id", account.Id }, { "name", account.Name } };
            callback?.Invoke(new FBResult { RawResult = JsonConvert.SerializeObject(answer), ResultDictionary = answer });
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            var recipients = to?.ToList() ?? Accounts.Skip(1).Select(a => a.Id).ToList();
            if (recipients.Count > 0)
            {
                Debug.Log("[Facebook] AppRequest to " + string.Join(", ", recipients));
                callback?.Invoke(new FBResult { RequestID = Guid.NewGuid().ToString("N"), To = recipients });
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
