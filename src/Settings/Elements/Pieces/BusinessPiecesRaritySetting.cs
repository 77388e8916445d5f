/*
 * Rarity settings for business pieces. The accessors turn the raw piece count into one of a few
 * sizes and give fallback values for multipliers that are missing or too small.
 */
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements.Pieces
{
    public class BusinessPiecesRaritySetting
    {
        [JsonProperty("pieces")]
        public int mPieces;
        [JsonIgnore]
        public int Pieces{
            get{
                // Counts from 5 to 9 become 9 and counts above 9 become 16, so 6 gives 9 and 12
                // gives 16; 4 or fewer pass through unchanged.
                if(mPieces > 4 && mPieces <= 9)
                    return 9;
                if(mPieces > 9)
                    return 16;
                return mPieces;
            }
        }        

        [JsonProperty("profitMultiplier")]
        public float ProfitMultiplier { get; set; }

        [JsonProperty("durationMultiplier")]
        public float DurationMultiplier {get;set;}

        public float GetProfitMultiplier()
        {
            // Never below 1: 0.5 or a missing value gives 1.
            if (ProfitMultiplier < 1f)
                return 1f;

            return ProfitMultiplier;
        }

        public float GetDurationMultiplier()
        {
            // Only exactly 0, including a missing value, becomes 1; 0.5 stays 0.5.
            if (DurationMultiplier == 0)
                return 1f;
            return DurationMultiplier;
        }
    }
}
