/*
 * Static helpers that schedule and clear Android notifications through the
 * SimpleAndroidNotifications plugin and OneSignal.
 */
using System;
using Assets.SimpleAndroidNotifications;
using UnityEngine;

namespace MelleVel.Notification
{
    //For Android
    public class AndroidNotification
    {
        public static void SendNotification(int id, TimeSpan delay, string title, string message, string soundName)
        {
            // Sends with the app icon, a white color and the bell icon after the given delay.
            global::Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(delay, title, message, new Color(1, 1, 1), soundName, NotificationIcon.Bell, false);
        }

        public static void CancelAllNotifications()
        {
            global::Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
            // Local notifications are cancelled first. Any exception from the OneSignal call is
            // swallowed, so it does not reach the caller.
            try
            {
                OneSignal.ClearOneSignalNotifications(); 
            }
            catch (Exception e)
            {
                
            }

            
        }
    }
}
