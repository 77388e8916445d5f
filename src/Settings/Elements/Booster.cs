/*
 * Models a booster as a type plus an effect value, serialized to JSON by BoosterConverter. Its
 * compact text form is the type code, an uppercase "X" and the effect, e.g. "profitX2", and the
 * two implicit conversions turn a booster into that text and parse it back. ToReadable builds
 * localized descriptions, either for a specific business or in generic form.
 */
using MelleVel.Settings.Elements.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using MelleVel.Localization;
using MelleVel.Utils;

namespace MelleVel.Settings.Elements
{
    [JsonConverter(typeof(BoosterConverter))]
    public class Booster
    {
        [JsonProperty("t")]
        public BoosterTypes BoosterType { get; set; }

        [JsonProperty("e")]
        public float BoosterEffect { get; set; }

        /// <summary>
        /// Only the two Permanent types count; every other type is temporary.
        /// </summary>
        public bool IsPermanent
        {
            get
            {
                return BoosterType == BoosterTypes.PermanentProfit || BoosterType == BoosterTypes.PermanentProductionTime;
            }
        }
        /// <summary>
        /// Builds the code that the string conversion parses, e.g. Profit with effect 2 gives
        /// "profitX2" and ProductionTime with 0.5 gives "reduceTimeX0.5"; the effect uses the
        /// current culture's number format.
        /// </summary>
        public override string ToString()
        {
            string value = string.Empty;

            switch (BoosterType)
            {
                case BoosterTypes.AutoCollect:
                    value = "automateProduction";
                    break;
                case BoosterTypes.ProductionTime:
                    value = "reduceTime";
                    break;
                case BoosterTypes.PermanentProductionTime:
                    value = "permanentReduceTime";
                    break;
                case BoosterTypes.Profit:
                    value = "profit";
                    break;
                case BoosterTypes.PermanentProfit:
                    value = "permanentProfit";
                    break;
                case BoosterTypes.CashBoost:
                    value = "cashBoost";
                    break;
                case BoosterTypes.AddProductLevel:
                    value = "addProductLevel";
                    break;
                case BoosterTypes.InstantCash:
                    value = "instantCash";
                    break;
                case BoosterTypes.MoveTime:
                    value = "moveTime";
                    break;
                case BoosterTypes.CashEarned:
                    value = "cashEarned";
                    break;
                case BoosterTypes.GemOfferBundle:
                    value = "gemOfferBundle";
                    break;
            }

            // A type with no case above keeps the empty string and gets no effect suffix.
            if (value.Length > 0)
            {
                value = value + "X" + this.BoosterEffect.ToString();
            }

            return value;
        }

        /// <summary>
        /// Fills the business-card template, e.g. a production-time effect of 0.25 is shown as "25"
        /// (times 100, rounded), while profit and stack effects are inserted unchanged; types
        /// without a case return an empty string.
        /// </summary>
        public string ToReadable(BusinessSetting businessSetting)
        {
            string result = string.Empty;
            switch (BoosterType)
            {
                case BoosterTypes.AutoCollect:
                    result = LocalizationManager.Instance.Resolve("[#Cards.Business.AutoCollect]");
                    result = result.Replace("{businessName}", businessSetting.Name);
                    break;
                case BoosterTypes.ProductionTime:
                case BoosterTypes.PermanentProductionTime:
                    result = LocalizationManager.Instance.Resolve("[#Cards.Business.ProductionTime]");
                    result = result.Replace("{businessName}", businessSetting.Name);
                    result = result.Replace("{effect}", Mathf.RoundToInt(BoosterEffect * 100.0f).ToString());
                    break;
                case BoosterTypes.Profit:
                case BoosterTypes.PermanentProfit:
                    result = LocalizationManager.Instance.Resolve("[#Cards.Business.Profit]");
                    result = result.Replace("{businessName}", businessSetting.Name);
                    result = result.Replace("{effect}", BoosterEffect.ToString());
                    break;
                case BoosterTypes.AddProductLevel:
                    // Machine businesses use their own stack text; every other BusinessType value
                    // uses the general one.
                    if (businessSetting.BusinessType == "Machine")
                    {
                        result = LocalizationManager.Instance.Resolve("[#Cards.Business.StackMachine]");
                    }
                    else
                    {
                        result = LocalizationManager.Instance.Resolve("[#Cards.Business.Stack]");
                    }
                    result = result.Replace("{businessName}", businessSetting.Name);
                    result = result.Replace("{effect}", BoosterEffect.ToString());
                    break;
            }

            return result;
        }

        /// <summary>
        /// Production time is shown as the rounded reciprocal, e.g. an effect of 0.5 shows "2" and
        /// 0.25 shows "4". Other types without a template fall back to "&lt;effect&gt;x&lt;enum
        /// name&gt;", e.g. "3xCashBoost", with a lowercase x.
        /// </summary>
        public string ToReadable()
        {
            string result = string.Empty;
            switch (BoosterType)
            {
                case BoosterTypes.ProductionTime:
                case BoosterTypes.PermanentProductionTime:
                    result += LocalizationManager.Instance.Resolve("[#Boosts.ProductionTime]");
                    result = result.Replace("{effect}", Mathf.RoundToInt(1.0f/this.BoosterEffect).ToString());
                    break;
                case BoosterTypes.Profit:
                case BoosterTypes.PermanentProfit:
                    result += LocalizationManager.Instance.Resolve("[#Boosts.Profit]");
                    result = result.Replace("{effect}",this.BoosterEffect.ToString());
                    break;
                default:
                    result = result + this.BoosterEffect.ToString() + "x" + BoosterType.ToString();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converting a null booster throws a NullReferenceException.
        /// </summary>
        public static implicit operator string(Booster boost)
        {
            return boost.ToString();
        }

        /// <summary>
        /// Splits on uppercase 'X' only and compares the type code without regard to case, e.g.
        /// "ProfitX1.5" gives Profit with 1.5. Text after a second X is ignored, and any exception,
        /// such as a missing X or a null string, is logged and returns null.
        /// </summary>
        public static implicit operator Booster(string boost)
        {
            try
            {
                Booster result = new Booster();
                string[] parts = boost.Split('X');

                parts[0] = parts[0].ToLower();

                if (parts[0] == "profit".ToLower())
                {
                    result.BoosterType = BoosterTypes.Profit;
                }
                else if (parts[0] == "permanentProfit".ToLower())
                {
                    result.BoosterType = BoosterTypes.PermanentProfit;
                }
                else if (parts[0] == "reduceTime".ToLower())
                {
                    result.BoosterType = BoosterTypes.ProductionTime;
                }
                else if (parts[0] == "permanentReduceTime".ToLower())
                {
                    result.BoosterType = BoosterTypes.PermanentProductionTime;
                }
                else if (parts[0] == "automateProduction".ToLower())
                {
                    result.BoosterType = BoosterTypes.AutoCollect;
                }
                else if (parts[0] == "cashBoost".ToLower())
                {
                    result.BoosterType = BoosterTypes.CashBoost;
                }
                else if (parts[0] == "addProductLevel".ToLower())
                {
                    result.BoosterType = BoosterTypes.AddProductLevel;
                }
                else if (parts[0] == "instantCash".ToLower())
                {
                    result.BoosterType = BoosterTypes.InstantCash;
                }
                else if (parts[0] == "moveTime".ToLower())
                {
                    result.BoosterType = BoosterTypes.MoveTime;
                }
                else if (parts[0] == "cashEarned".ToLower())
                {
                    result.BoosterType = BoosterTypes.CashEarned;
                }
                else if (parts[0] == "gemOfferBundle".ToLower())
                {
                    result.BoosterType = BoosterTypes.GemOfferBundle;
                }
                else
                {
                    // An unknown code only logs; parsing continues, so the result keeps the enum's
                    // default type with the parsed effect.
                    Diagnostics.LogError2("FAILED to parse boost type: " + parts[0]);
                }

                // Convert.ToSingle uses the current culture, matching how ToString wrote the
                // effect; a non-numeric effect throws into the catch and the result is null.
                result.BoosterEffect = Convert.ToSingle(parts[1]);


                return result;
            }
            catch(Exception e)
            {
                Diagnostics.LogError2("Exception when parsing booster, ex: " + e.Message);
                return null;
            }            
        }
    }
}
