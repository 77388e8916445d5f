// Stand-in for the Simple Android Notifications plugin: scheduled notifications are recorded and
// printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Bell }

    public static class NotificationManager
    {
        public static readonly List<string> Scheduled = new List<string>();

        /// <summary>
        /// The colour, sound, icon and silent arguments are ignored, and nothing is posted to
        /// Android.
        /// </summary>
        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, string soundName, NotificationIcon smallIcon = NotificationIcon.Bell, bool silent = false)
        {
            Scheduled.Add("in " + delay + ": " + title + " - " + message);
            Debug.Log("[AndroidNotification] in " + delay + ": " + title + " - " + message);
            return Scheduled.Count;
        }

        public static void CancelAll() { Scheduled.Clear(); }
    }
}
