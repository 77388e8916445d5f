// Stand-in for the iOS local-notification plugin and the advertising-id plugin.
using System.Collections.Generic;
using UnityEngine;

public class iOSLocalNotificationPlugin
{
    public static readonly List<string> Scheduled = new List<string>();

    public static void SendLocalNotification(string title, string message, int seconds, int badgeCountDelta, string soundName)
    {
        var line = "in " + seconds + "s: " + title + " - " + message;
        Scheduled.Add(line);
        Debug.Log("[iOSLocalNotification] " + line);
    }
}

public class AdvertisingIdPlugin
{
    // No advertising id on this machine.
    public static string GetIDFA() { return string.Empty; }
}
