/*
 * Keeps per-drone counters and timing: view and tap totals, the rolled trigger delay (null until
 * rolled) and the time added through OnAddSeconds, all saved as JSON. RewardTaps and
 * RequiredRewardTaps are not saved, so they start at zero after loading.
 */
namespace MelleVel.Scenes.Game.Elements.Doopers.States
{
    public class DroneState
    {
        [Newtonsoft.Json.JsonProperty("tapCount")]
        public int TapCount { get; set; }

        [Newtonsoft.Json.JsonProperty("views")]
        public int Views { get; set; }

        [Newtonsoft.Json.JsonProperty("uniqueTaps")]
        public int UniqueTaps { get; set; }

        [Newtonsoft.Json.JsonProperty("trigger")]
        public double? TriggerTime { get; set; }

        [Newtonsoft.Json.JsonProperty("time")]
        public double TimePassed { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public int RewardTaps { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public int RequiredRewardTaps { get; set; }

        public void OnAddSeconds(double Seconds) {
            TimePassed += Seconds;
        }
    }
}
