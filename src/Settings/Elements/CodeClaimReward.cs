/*
 * Describes one reward granted by a claim code, read from JSON as a reward type, a value string
 * and an optional minimum currency.
 */
namespace MelleVel.Settings.Elements
{
    using MelleVel.DataTypes;
    using Newtonsoft.Json;

    public class CodeClaimReward
    {
        [JsonProperty("type")]
        public RewardType RewardType { get; set; }

        [JsonProperty("value")]
        public string RewardValue { get; set; }

        [JsonProperty("minValue")]
        protected Currency mMinimumValue { get; set; }

        [JsonIgnore]
        public Currency MinimumValue {
            get {
                // A missing minValue yields zero rather than a null Currency.
                if ( Currency.IsNull( mMinimumValue )) return 0;
                return mMinimumValue;
            }
        }

        [JsonIgnore]
        public double RewardQuantity {
            get {
                double retval = 0;
                // Parses with the invariant culture, allowing a sign, decimals, an exponent and
                // comma grouping, so "1,500.5" gives 1500.5. Text that can't be parsed gives 0.
                double.TryParse(RewardValue, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out retval);
                return retval;
            }
        }
    }
}
