/*
 * Holds one gift entry read from JSON, a gift type plus its amount kept as a raw string, and turns
 * that string into a currency, an integer or display text on each read. Parsing failures never
 * throw: a currency conversion that fails yields null and an integer conversion that fails yields
 * 0, so callers test those fallbacks instead of catching errors.
 */
using MelleVel.DataTypes;
using MelleVel.Scenes.Game.Popups.Gift;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using Newtonsoft.Json;

namespace MelleVel.SpecialOffers
{
    /// <summary>
    /// Setting for indivisual gift item
    /// </summary>
    public class AdminGiftItemSetting
    {
        [JsonProperty("type")]
        public GiftType Type { get; set; }
        
        [JsonProperty("count")]
        public string Value { get; set; }
        
        [JsonIgnore]
        public Currency ParsedCurrency
        {
            get
            {
                try
                {
                    return (Currency)Value;
                }
                catch
                {
                    return null;
                }
            }
        }

        [JsonIgnore]
        public int ParsedInt
        {
            get
            {
                try
                {
                    return System.Convert.ToInt32(Value);
                }
                catch
                {
                    return 0;
                }
            }
        }

        [JsonIgnore]
        public string ParsedString
        {
            get
            {
                // Business gifts carry a key rather than an amount, so the raw text is returned
                // unparsed.
                if (Type == GiftType.Business)
                {
                    return Value;
                }

                var textMaster = string.Empty;
                if (ParsedCurrency != null)
                {
                    textMaster = ParsedCurrency.ToString(true);
                }
                else
                {
                    textMaster = ParsedInt.ToString();
                }

                // Profit gifts are multipliers, so a DJProfit entry whose amount falls back to the
                // integer 3 reads as "3x".
                switch (Type)
                {
                    case GiftType.DJProfit:
                    case GiftType.LEDProfit:
                        textMaster += "x";
                        break;
                }
                
                return textMaster;
            }
        }
    }
}
