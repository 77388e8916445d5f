/*
 * A record of one analytics event, written to JSON under short lowercase property names. The
 * parameterless constructor sets nothing, not even Time. The other two constructors stamp Time
 * with the current UTC time. The dictionary form chains to the string form, so its Value is the
 * empty string while Data carries the payload.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelleVel.Persisting.DestinationEventRecorder
{
    /// <summary>
    /// One analytics or debug event sent while a destination event was being visited.
    /// </summary>
    public class EventRecord
    {
        public enum EventTypes
        {
            Amplitude,
            Bong
        }

        [JsonProperty("type")]
        public EventTypes Type { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("data")]
        public Dictionary<string, object> Data { get; set; }
        [JsonProperty("time")]
        public DateTime Time { get; set; }

        public EventRecord()
        {
        }

        public EventRecord(EventTypes Type, string Name, string Value = "")
        {
            this.Type = Type;
            this.Name = Name;
            this.Value = Value;
            this.Time = DateTime.UtcNow;
        }

        public EventRecord(EventTypes Type, string Name, Dictionary<string, object> Data) : this(Type, Name)
        {
            this.Data = Data;
        }
    }
}
