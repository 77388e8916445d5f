/*
 * Holds one crate definition, read from JSON through CrateSettingConverter: its ID, skin, drop
 * count and the bounds for four reward kinds. Each Has property enables its reward kind only when
 * all of that kind's bounds are positive. CrateDropController reads these bounds to build the
 * crate's drops, and GetDropController creates one for a given player and location.
 */
using MelleVel.Settings.Elements.Serialization;
using Newtonsoft.Json;

using MelleVel.DataTypes;
using MelleVel.State;

using UnityEngine;


namespace MelleVel.Settings.Elements.Crates {
    [JsonConverter( typeof( CrateSettingConverter ))]
    public class CrateSetting
    {
        public CrateSetting()
        {
        }

        #region Crate Settings

        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("skinId" )]
        public CrateSkinType CrateSkinType { get; set; }

        [Newtonsoft.Json.JsonProperty("dropCount")]
        public int dropCount { get; set; }



        // Coins


        [Newtonsoft.Json.JsonProperty("minCoinsValue" )]
        public double minCoinsValue { get; set; }

        /// <summary>
        /// Coin drops are sized in seconds of the location's profit; minCoinsValue, scaled by the
        /// cash bonus, sets their floor.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("minCoinsSeconds" )]
        public int minCoinsSeconds { get; set; }

        [Newtonsoft.Json.JsonProperty("maxCoinsSeconds" )]
        public int maxCoinsSeconds { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasCoins {
            // Any zero or negative coin bound turns coin drops off entirely.
            get { return this.minCoinsValue > 0 && this.minCoinsSeconds > 0 && this.maxCoinsSeconds > 0; }
        }



        // Cash


        [Newtonsoft.Json.JsonProperty("minCashValue" )]
        public double minCashValue { get; set; }

        /// <summary>
        /// Multipliers of the location's bonus cash stockpile; minCashValue is the floor used when
        /// the computed minimum is at or below it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("minCashMult" )]
        public float minCashMultiplier { get; set; }

        [Newtonsoft.Json.JsonProperty("maxCashMult" )]
        public float maxCashMultiplier { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasCash {
            get { return this.minCashValue > 0 && this.minCashMultiplier > 0 && this.maxCashMultiplier > 0; }
        }

        

        // Gems


        [Newtonsoft.Json.JsonProperty("minGemsCount" )]
        public int minGemsCount { get; set; }

        [Newtonsoft.Json.JsonProperty("maxGemsCount" )]
        public int maxGemsCount { get; set; }

        /// <summary>
        /// Gem and jar counts are used directly as the drop range.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasGems {
            get { return this.minGemsCount > 0 && this.maxGemsCount > 0; }
        }

        

        // Jars


        [Newtonsoft.Json.JsonProperty("minJarsCount" )]
        public int minJarsCount { get; set; }

        [Newtonsoft.Json.JsonProperty("maxJarsCount" )]
        public int maxJarsCount { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasJars {
            get { return this.minJarsCount > 0 && this.maxJarsCount > 0; }
        }
        #endregion

        /// <summary>
        /// Each call builds a fresh controller with a newly assigned drop list.
        /// </summary>
        public CrateDropController GetDropController( PlayerStateManager PlayerStateManager, GrowLocationState LocationState ) {
            return CrateDropController.ForCrate( this, PlayerStateManager, LocationState );
        }

    }
}
