using System;
using Newtonsoft.Json;

namespace MelleVel.Utils.Serializable
{
    /// <summary>
    /// Describes a Nullable&lt;T&gt; property, whose Type names T.
    /// </summary>
    public class NullablePropertyDefination : PropertyDefination
    {  
        [JsonProperty("isNullable")]
        public bool IsNullable = true;
    }
}
