/*
 * A local notification read from JSON, holding its title, message and a delay in seconds.
 */
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements.Notifications
{
    public class ScheduleLocalNotification
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("seconds")]
        public long Seconds { get; set; }
    }
}
