// Stand-in for UnityEngine (engine runtime): device info, Android bridge, platform sign-in, iOS notifications and Unity Analytics.
// Off the phone, the services record and print what they are sent.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string deviceName => Environment.MachineName;
        /// <summary>
        /// Unity takes these values from the device hardware. Here deviceModel is the host
        /// operating system's description, and deviceUniqueIdentifier is the machine name joined to
        /// the user name, so two users on one machine get different identifiers.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
    }

    // No Java runtime here: calls do nothing and return the type's default.
    public class AndroidJavaObject : IDisposable
    {
        public string className { get; }
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();

        // The device's signed-in player: signing in always succeeds with the data folder's own id (games-user.txt).
        class LocalUser : ILocalUser
        {
            public string id { get; private set; } = "0";
            public string userName => Environment.UserName;
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                id = Sdks.Device.Lines("games-user.txt", "g")[0].Trim();
                Debug.Log("Social: local user signed in as " + id);
                callback?.Invoke(true);
            }
        }
    }

    public static class NotificationServices
    {
        public static readonly List<iOS.LocalNotification> scheduled = new List<iOS.LocalNotification>();
        public static void PresentLocalNotificationNow(iOS.LocalNotification n)
        {
            lock (scheduled) scheduled.Add(n);
            Debug.Log($"NotificationServices: '{n.alertTitle}' '{n.alertBody}' at {n.fireDate:u}");
        }
        public static void CancelAllLocalNotifications() { lock (scheduled) scheduled.Clear(); Debug.Log("NotificationServices: cancelled all local notifications"); }
        public static void ClearLocalNotifications() => Debug.Log("NotificationServices: cleared delivered local notifications");
        public static void ClearRemoteNotifications() => Debug.Log("NotificationServices: cleared remote notifications");
    }
}

namespace UnityEngine.iOS
{
    public class LocalNotification
    {
        public static string defaultSoundName => "default";
        public string alertAction, alertBody, alertTitle, soundName;
        public DateTime fireDate;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

    public static class Analytics
    {
        public static readonly List<string> sent = new List<string>();
        static bool mEnabled = true, mDeviceStats = true, mLimit;
        static void Record(string line) { lock (sent) sent.Add(line); Debug.Log("Analytics: " + line); }

        public static bool enabled { get => mEnabled; set { mEnabled = value; Record("enabled=" + value); } }
        public static bool deviceStatsEnabled { get => mDeviceStats; set { mDeviceStats = value; Record("deviceStatsEnabled=" + value); } }
        public static bool limitUserTracking { get => mLimit; set { mLimit = value; Record("limitUserTracking=" + value); } }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            if (!mEnabled) return AnalyticsResult.AnalyticsDisabled;
            Record($"transaction {productId} {amount} {currency} receipt={receiptPurchaseData?.Length ?? 0} chars signature={(signature == null ? "none" : "yes")}");
            return AnalyticsResult.Ok;
        }
    }

    public static class PerformanceReporting
    {
        static bool mEnabled = true;
        public static bool enabled { get => mEnabled; set { mEnabled = value; Debug.Log("PerformanceReporting: enabled=" + value); } }
    }
}
