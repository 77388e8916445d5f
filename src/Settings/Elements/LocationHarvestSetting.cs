/*
 * Harvest settings for one location and index: the harvest formula inputs, a normal price and a
 * timed-harvest price. Both price getters turn a missing price into 0 and store it back, so once
 * read the field is no longer null.
 */
using MelleVel.DataTypes;
using Newtonsoft.Json;


namespace MelleVel.Settings.Elements {
    public class LocationHarvestSetting {
        [JsonProperty ("locationID")]
        public string LocationID { get; set; }

        [JsonProperty ("index")]
        public int Index { get; set; }

        [JsonProperty ("harvestPlot")]
        public int HarvestPlot { get; set; }

        /// <summary>
        /// Kept as a string; nothing here converts it to a number.
        /// </summary>
        [JsonProperty ("harvestDivisor")]
        public string HarvestDivisor {get; set; }

        [JsonProperty ("harvestPower")]
        public float HarvestPower { get; set; }

        [JsonProperty ("harvestConstant")]
        public float HarvestConstant { get; set; }

        [JsonProperty ("harvestType")]
        public HarvestTypes HarvestType {get;set;}

        [JsonProperty ("harvestPrice")]
        protected Currency mHarvestPrice { get; set; }

        [JsonIgnore]
        public Currency HarvestPrice {
            get {
                // Uses Currency's conversion from 0, so a missing "harvestPrice" reads as zero
                // cost.
                if (Currency.IsNull (mHarvestPrice))
                    mHarvestPrice = 0;

                return mHarvestPrice;
            }
            set {
                mHarvestPrice = value;
            }
        }


        [JsonProperty ("timer")]
        public float Timer { get; set; }

        [JsonProperty ("timedHarvestType")]
        public HarvestTypes TimedHarvestType { get; set; }

        [JsonProperty ("timedHarvestPrice")]
        protected Currency mTimedHarvestPrice { get; set; }

        [JsonIgnore]
        public Currency TimedHarvestPrice {
            get {
                // Same null-to-zero rule as HarvestPrice, applied to the timed price.
                if (Currency.IsNull (mTimedHarvestPrice))
                    mTimedHarvestPrice = 0;

                return mTimedHarvestPrice;
            }
            set {
                mTimedHarvestPrice = value;
            }
        }

    }
}
