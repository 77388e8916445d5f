/*
 * Settings for one grow goal read through GrowGoalSettingConverter. Most members are plain tuning
 * values; two properties draw a random target between minValue and maxValue. CrateSetting resolves
 * CrateId through the GameSettingsManager.Instance singleton on every read.
 */
using MelleVel.GrowGoal;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Settings.Elements.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.Settings.Elements {
    /// <summary>
    /// Defines a GrowGoal, or Task that a player could be assigned, and the rewards granted for completing it
    /// </summary>
    [JsonConverter(typeof(GrowGoalSettingConverter))]
    public class GrowGoalSetting {
		[JsonProperty("id")]
		public string Id { get; set; }
		
        [JsonProperty("growGoalType")]
        public GrowGoalType GrowGoalType { get; set; }

        [JsonProperty("minValue")]
        public float minValue { get; set; }

        [JsonProperty("maxValue")]
        public float maxValue { get; set; }

        /// <summary>
        /// Step that RandomBetweenMinMaxRound snaps its result to.
        /// </summary>
        [JsonProperty("roundToNearest")]
        public int roundToNearest { get; set; }

        [JsonProperty("iconName")]
        public string IconName { get; set; }

		[JsonProperty("iconScale")]
		public float IconScale { get; set; }

        [JsonProperty("crateId")]
        public string CrateId { get; set; }

        [JsonProperty("minProfitMult")]
        public double MinProfitMultiplier { get; set; }
        
		[JsonProperty("poolWeight")]
		public int PoolWeight { get; set; }

        [JsonProperty("minXp")]
        public float MinXpMult { get; set; }

        [JsonProperty("maxXp")]
        public float MaxXpMult { get; set; }

        [JsonProperty("xpCap")]
        public int XpCap { get; set; }

        [JsonProperty("xpVariance")]
        public float XpVariance { get; set; }

        [JsonProperty("xpRoundToNearest")]
        public int XpRoundToNearest { get; set; }
        
        [JsonProperty("minGameTime")]
        public int MinGameTimeAfterHarvest { get; set; }

        [JsonProperty("minGemBalance")]
        public int MinGemBalance { get; set; }

		/// <summary>
		/// Kept as a single raw string; nothing here parses it.
		/// </summary>
		[JsonProperty("avoidOthers")]
		public string AvoidOtherGoals { get; set; }

		[JsonProperty("assignCooldown")]
		public int AssignmentCooldown { get; set; }

		[JsonIgnore]
        public int RandomBetweenMinMaxRound
        {
            get 
            {
				// Unity's float Random.Range can return either bound. With min 10, max 50 and step
				// 5, a draw of 23.4 gives 23.4/5 = 4.68, which rounds to 5, and 5 × 5 = 25.
				// Mathf.RoundToInt sends exact halves to the even integer.
				float val = Random.Range(minValue, maxValue);
                return Mathf.RoundToInt(val / roundToNearest) * roundToNearest;
            }
        }

		[JsonIgnore]
		public float RandomBetweenMinMaxFloat
		{
			get 
			{
				// Dividing and then multiplying by the same step cancels out apart from float
				// precision, so unlike the integer version the result is the raw draw, not a
				// multiple of roundToNearest.
				float val = Random.Range(minValue, maxValue);
				return ((val / roundToNearest) * roundToNearest);
			}
		}


        [JsonIgnore]
		public CrateSetting CrateSetting
        {
            get 
            { 
                // Each failure path logs a warning and returns null: settings not loaded, CrateId
                // empty, or no crate with that id. Callers must handle null.
                if (GameSettingsManager.Instance == null || GameSettingsManager.Instance.Setting == null || GameSettingsManager.Instance.Setting.Crates == null)
                {
                    Debug.LogWarning("Failed to load crate settings from GameSettingsManager.  GrowGoalSetting " + Id);
                    return null;
                }

                if (string.IsNullOrEmpty(CrateId))
                {
                    Debug.LogWarning("Attempt to return CrateSetting for invalid CrateId in GrowGoalSetting " + Id);
                    return null;
                }

                CrateSetting setting = GameSettingsManager.Instance.Setting.Crates.FindById(CrateId);
                if (setting == null)
                {
                    Debug.LogWarning("Failed to find crate by id: " + CrateId);
                }

                return setting;
            }
        }

        public override string ToString()
		{
			return string.Format("[GrowGoalSetting: Id={0}, GrowGoalType={1}, poolWeight={2}]", Id, GrowGoalType, PoolWeight);
		}

    }
}
