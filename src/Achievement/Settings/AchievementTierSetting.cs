/*
 * Holds one achievement tier as read from JSON: its target, reward and platform IDs.
 */
using Newtonsoft.Json;

namespace MelleVel.Achievement.Settings
{
    public class AchievementTierSetting
    {
        /// <summary>
        /// Joined with the achievement ID to form the keys kept in the achieved and claimed lists.
        /// </summary>
        [JsonProperty("id")]
        public string TierID { get; set; }

        [JsonProperty("target")]
        public double Target { get; set; }

        [JsonProperty("reward")]
        public AchievementRewardType RewardType { get; set; }

        [JsonProperty("rewardCount")]
        public double RewardCount { get; set; }

        /// <summary>
        /// Floor applied to the reward amount after scaling.
        /// </summary>
        [JsonProperty("rewardCountMin")]
        public double RewardCountMinimum { get; set; }

        [JsonProperty("googleID")]
        public string GoogleID { get; set; }

        [JsonProperty("appleID")]
        public string AppleID { get; set; }        
    }
}
