/*
 * Settings wrapper holding a single jar cost read from "cost".
 */
using Newtonsoft.Json;
using MelleVel.DataTypes;


namespace MelleVel.Settings.Elements
{
    public class JarCostSetting
    {
        [JsonProperty("cost")]
        public Currency Cost { get; set; }
    }
}
