/*
 * Static iOS notification helpers: clearing reports true without other work, and registration
 * forwards to the local notification plugin.
 */
namespace MelleVel.Notification
{
    public static class iOSNotification
    {
        public static bool ClearAllNotifications()
        {
            return true;
        }

        public static void RegisterLocalNotification(int seconds, string title, string message, int badgeCountDelta, string soundName)
        {
            // Arguments are reordered to the plugin's order, with seconds placed after the
            // message.
            iOSLocalNotificationPlugin.SendLocalNotification(title, message, seconds, badgeCountDelta, soundName);
        }
    }
}
