using Mellevel.Assets;

namespace MelleVel.EventReminder
{
    /// <summary>
    /// Remote content for one event reminder skin; the reminder popup instantiates Content.
    /// </summary>
    public class RemoteEventReminder : AssetContainer
    {
        public EventReminderComponent Content;
    }
}
