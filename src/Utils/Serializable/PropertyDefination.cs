using System;
using Newtonsoft.Json;

namespace MelleVel.Utils.Serializable
{
    /// <summary>
    /// Base description of one property: its member name, its JSON name and a type label.
    /// </summary>
    public class PropertyDefination
    {
        [JsonProperty("fieldName")] 
        public string FieldName;
        [JsonProperty("propertyName")]
        public string PropertyName;
        [JsonProperty("type")]
        public string Type;
    }
}
