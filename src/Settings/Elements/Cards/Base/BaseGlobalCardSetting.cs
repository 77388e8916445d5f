/*
 * Base for cards of the Global type; it derives the icon and the localized description from the
 * Booster and the card's currency alone, without any business or plot.
 */
using MelleVel.Assets;
using MelleVel.Localization;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.Settings.Elements.Cards.Base
{
    public abstract class BaseGlobalCardSetting : BaseCardSetting
    {
        protected BaseGlobalCardSetting()
        {
        }

        public override CardTypes CardType => CardTypes.Global;
        
        [JsonIgnore]
        public override Sprite IconSprite
        {
            get
            {
                if (Booster == null)
                    return null;

                // The name is built from the enum name, so a Money card with a Profit booster
                // gives Icons-Boosts-Profit. Seed and Metacurrency cards swap profit and
                // production-time boosters to the Cash variants, so PermanentProfit gives
                // Icons-Boosts-CashProfit.
                string boosterName = "Icons-Boosts-" + Booster.BoosterType;
                
                if((CurrencyType == CurrencyTypes.Seed || CurrencyType == CurrencyTypes.Metacurrency)
                   && (Booster.BoosterType == BoosterTypes.Profit || Booster.BoosterType == BoosterTypes.PermanentProfit))
                {
                    boosterName = "Icons-Boosts-CashProfit";
                }
                else if((CurrencyType == CurrencyTypes.Seed || CurrencyType == CurrencyTypes.Metacurrency)
                        && (Booster.BoosterType == BoosterTypes.ProductionTime || Booster.BoosterType == BoosterTypes.PermanentProductionTime))
                {
                    boosterName = "Icons-Boosts-CashProductionTime";
                }
                                        
                // A sprite of the same name in the visiting skin takes precedence; the bundled
                // boost icon is the fallback.
                if(LocationManager.VisitingSkin != null)
                {
                    Sprite remoteBoosterIcon = LocationManager.VisitingSkin.FindSprite(boosterName);
                    if (remoteBoosterIcon != null)
                        return remoteBoosterIcon;
                }
                return AssetResources.Instance.GetBoostIcon(boosterName);
            }
        }

        [JsonIgnore]
        public override LocalizedTextParameters LocalizedDescription
        {
            get
            {
                LocalizedTextParameters result = new LocalizedTextParameters();
                
                if (Booster == null)
                    return result;
                
                // Production time shows the effect times 100, so 0.25 becomes 25, and profit shows
                // the raw effect. A cash boost shows the excess over 1 as a rounded percentage, so
                // 1.25 becomes 25. Other booster types leave the text unset.
                switch (Booster.BoosterType)
                {
                    case BoosterTypes.ProductionTime:
                    case BoosterTypes.PermanentProductionTime:
                        result.SetText("[#Cards.Global.ProductionTime]");
                        result.SetParameter("effect", (Booster.BoosterEffect * 100).ToString());
                        break;
                    case BoosterTypes.Profit:
                    case BoosterTypes.PermanentProfit:
                        result.SetText("[#Cards.Global.Profit]");
                        result.SetParameter("effect", Booster.BoosterEffect.ToString());
                        break;
                    case BoosterTypes.CashBoost:
                        result.SetText("[#Cards.Global.Seed]");
                        result.SetParameter("effect", Mathf.RoundToInt((Booster.BoosterEffect - 1) * 100).ToString());
                        break;
                }
                // Added for every booster type, from the static GameSettingsManager instance's
                // current location settings.
                result.Parameters.Add("cash.many", GameSettingsManager.Instance.CurrentLocationSettings.CashManyName);
                return result;
            }
        }
    }
}
