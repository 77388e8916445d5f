using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelleVel.Persisting.DestinationEventRecorder
{
    /// <summary>
    /// The log of events kept with a destination event's state; once closed it takes no more.
    /// </summary>
    public class EventRecorder
    {
        [JsonProperty("events")]
        public List<EventRecord> Events { get; set; } = new List<EventRecord>();
        [JsonProperty("closed")]
        public bool IsClosed { get; set; }

        public void AddEvent(EventRecord Record)
        {
            if (!this.IsClosed)
            {
                this.Events.Add(Record);
            }
        }

        public void Close()
        {
            this.IsClosed = true;
        }
    }
}
