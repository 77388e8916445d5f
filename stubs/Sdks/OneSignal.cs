// Stand-in for the OneSignal push SDK: records tags and settings and prints them; once initialised
// the device has a push token (kept in push-token.txt in the data folder); the permission prompt
// answers false.
using System.Collections.Generic;
using UnityEngine;

public class OneSignal
{
    public delegate void PromptForPushNotificationsUserResponse(bool accepted);

    public static string AppId { get; private set; }
    public static bool Consent { get; private set; }
    public static bool Subscribed { get; private set; }
    public static bool Initialized { get; private set; }
    public static readonly Dictionary<string, string> Tags = new Dictionary<string, string>();

    public static UnityBuilder StartInit(string appId, string googleProjectNumber = null)
    {
        AppId = appId;
        return new UnityBuilder();
    }

    public static void SendTags(Dictionary<string, string> tags)
    {
        foreach (var t in tags) Tags[t.Key] = t.Value;
        Debug.Log("[OneSignal] SendTags " + Sdks.Text.Of(tags));
    }

    public static void UserDidProvideConsent(bool granted) { Consent = granted; }
    public static void SetSubscription(bool enable) { Subscribed = enable; }
    /// <summary>
    /// Empty here, while the SDK removes the app's shown notifications.
    /// </summary>
    public static void ClearOneSignalNotifications() { }

    public static void PromptForPushNotificationsWithUserResponse(PromptForPushNotificationsUserResponse callback)
    {
        callback?.Invoke(false);
    }

    public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
    {
        var token = Initialized ? Sdks.Device.Lines("push-token.txt", "push-")[0].Trim() : null;
        return new OSPermissionSubscriptionState { subscriptionStatus = new OSSubscriptionState { pushToken = token } };
    }

    public class UnityBuilder
    {
        public bool RequiresConsent;
        public Dictionary<string, bool> InitSettings;
        public UnityBuilder SetRequiresUserPrivacyConsent(bool required) { RequiresConsent = required; return this; }
        public UnityBuilder Settings(Dictionary<string, bool> settings) { InitSettings = settings; return this; }
        /// <summary>
        /// Sets Initialized even when consent is required and not yet given; the SDK holds back
        /// initialisation until UserDidProvideConsent(true).
        /// </summary>
        public void EndInit() { Initialized = true; Debug.Log("[OneSignal] init " + AppId); }
    }
}

public class OSPermissionSubscriptionState
{
    public OSSubscriptionState subscriptionStatus;
}

public class OSSubscriptionState
{
    public string pushToken;
}
