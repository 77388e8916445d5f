/*
 * Describes one achievement as read from JSON: its goal, icon, platform IDs and an ordered list of
 * tiers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelleVel.Achievement.Settings
{
    public class AchievementSetting
    {
        /// <summary>
        /// Built from the goal type name and goal data; e.g. PlayGame with data "5" gives
        /// PlayGame5, and settings with equal type and data share one ID.
        /// </summary>
        [JsonIgnore]
        public string ID { get => GoalType.ToString() + GoalTypeData; }

        [JsonProperty("goalType")]
        public AchievementGoalType GoalType { get; set; }

        [JsonProperty("goalData")]
        public string GoalTypeData { get; set; }

        [JsonProperty("icon")]
        public string IconName { get; set; }

        [JsonProperty("iconScale")]
        public float IconScale { get; set; }

        [JsonProperty("googleID")]
        public string GoogleID { get; set; }

        [JsonProperty("appleID")]
        public string AppleID { get; set; }

        /// <summary>
        /// List order is tier order: the first unachieved tier is active, and stars count by
        /// position.
        /// </summary>
        [JsonProperty("tiers")]
        public List<AchievementTierSetting> Tiers { get; set; }
    }
}
