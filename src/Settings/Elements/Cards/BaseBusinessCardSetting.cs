/*
 * Base for cards of the Business type, tied to one BusinessSetting that is assigned in code rather
 * than read from JSON. The icon is the business's own icon. The description picks a localized text
 * key and parameters from the booster type, and stays empty while no business is assigned.
 */
using System.Collections.Generic;
using MelleVel.Localization;
using MelleVel.Settings.Elements.Cards.Base;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.Settings.Elements.Cards
{
    public abstract class BaseBusinessCardSetting : BaseCardSetting
    {
        protected BaseBusinessCardSetting()
        {
        }

        public override CardTypes CardType => CardTypes.Business;

        /// <summary>
        /// Null until assigned; icon and description both fall back to empty values while it is
        /// null.
        /// </summary>
        [JsonIgnore]
        public BusinessSetting BusinessSetting { get; set; }

        public override Sprite IconSprite
        {
            get
            {
                if (BusinessSetting != null)
                {
                    Sprite sprite = BusinessSetting.IconSprite;
                    if (sprite != null)
                        return sprite;
                }

                return null;
            }
        }

        public override LocalizedTextParameters LocalizedDescription
        {
            get
            {
                LocalizedTextParameters result = (LocalizedTextParameters)string.Empty;
                // Booster is read without a null check here, so it is expected to be set whenever
                // BusinessSetting is.
                if (BusinessSetting != null)
                {
                    // Production time shows the effect times 100, so 0.25 becomes 25. Profit and
                    // product-level boosters show the raw effect, and auto-collect shows only the
                    // business name. Other booster types leave the text unset.
                    switch (Booster.BoosterType)
                    {
                        case BoosterTypes.AutoCollect:
                            result.SetText("[#Cards.Business.AutoCollect]");
                            result.SetParameter("businessName", BusinessSetting.Name);
                            break;
                        case BoosterTypes.ProductionTime:
                        case BoosterTypes.PermanentProductionTime:
                            result.SetText("[#Cards.Business.ProductionTime]");
                            result.SetParameters(new Dictionary<string, string>
                            {
                                { "businessName", BusinessSetting.Name },
                                { "effect", (Booster.BoosterEffect * 100).ToString() }
                            });
                            break;
                        case BoosterTypes.Profit:
                        case BoosterTypes.PermanentProfit:
                            result.SetText("[#Cards.Business.Profit]");
                            result.SetParameters(new Dictionary<string, string>
                            {
                                { "businessName", BusinessSetting.Name },
                                { "effect", Booster.BoosterEffect.ToString() }
                            });
                            break;
                        case BoosterTypes.AddProductLevel:
                            // The Machine constant selects the machine-specific stack text; every
                            // other BusinessType uses the generic one.
                            if (BusinessSetting.BusinessType == BusinessSetting.BusinessTypes.Machine)
                                result.SetText("[#Cards.Business.StackMachine]");
                            else
                                result.SetText("[#Cards.Business.Stack]");
                            result.SetParameters(new Dictionary<string, string>
                            {
                                { "businessName", BusinessSetting.Name },
                                { "effect", Booster.BoosterEffect.ToString() }
                            });
                            break;
                    }
                }

                return result;
            }
        }
    }
}
