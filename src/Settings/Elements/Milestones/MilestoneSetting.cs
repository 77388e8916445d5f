/*
 * Pairs a level number with a Booster read from the "b" field.
 */
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements.Milestones
{
    public class MilestoneSetting
    {
        [JsonProperty("l")]
        public int Level { get; set; }

        [JsonProperty("b")]
        public Booster Boost { get; set; }
    }
}
