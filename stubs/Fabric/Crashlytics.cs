// Stand-in for Twitter Fabric's crash reporter (Crashlytics, Fabric runtime, Answers): records
// what it is sent and prints it.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Crashlytics
{
    public class Crashlytics
    {
        public static readonly List<string> Logs = new List<string>();
        public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();
        public static string UserIdentifier { get; private set; }

        /// <summary>
        /// This only keeps the message in Logs and prints it, while the real Crashlytics.Log
        /// attaches it to crash reports.
        /// </summary>
        public static void Log(string message) { Logs.Add(message); Debug.Log("[Crashlytics] " + message); }
        public static void SetKeyValue(string key, string value) { Keys[key] = value; Debug.Log("[Crashlytics] " + key + "=" + value); }
        public static void SetUserIdentifier(string identifier) { UserIdentifier = identifier; Debug.Log("[Crashlytics] user " + identifier); }
    }
}

namespace Fabric.Runtime
{
    public class Fabric
    {
        public static bool Initialized { get; private set; }
        public static void Initialize() { Initialized = true; Debug.Log("[Fabric] initialized"); }
    }
}

namespace Fabric.Answers.Internal
{
    public class AnswersEventInstanceJavaObject
    {
        public AndroidJavaObject javaObject;
    }
}
