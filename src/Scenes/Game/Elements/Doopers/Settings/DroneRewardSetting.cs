/*
 * One entry of a drone's reward list, read from JSON. The category places it in the Default or
 * Premium pool, and PoolChances is its chance value there. MinReward and MaxReward bound the
 * rolled amount or multiplier, and Default is the floor for Coins and Cash.
 */
using MelleVel.DataTypes;
using MelleVel.Settings.Elements;

namespace MelleVel.Scenes.Game.Elements.Doopers.Settings
{
    public class DroneRewardSetting
    {
        [Newtonsoft.Json.JsonProperty("rewardType")]
        public RewardType RewardType { get; set; }

        [Newtonsoft.Json.JsonProperty("minLevel")]
        public int MinLevel { get; set; }

        [Newtonsoft.Json.JsonProperty("min")]
        public float MinReward { get; set; }

        [Newtonsoft.Json.JsonProperty("max")]
        public float MaxReward { get; set; }

        [Newtonsoft.Json.JsonProperty("default")]
        public Currency Default { get; set; }

        [Newtonsoft.Json.JsonProperty("poolChances")]
        public int PoolChances { get; set; }

        [Newtonsoft.Json.JsonProperty("rewardCategory")]
        public RewardCategory RewardCategory { get; set; }
    }
}
