/*
 * Predicts how a single booster card changes income, production time, cash and product levels for
 * a location, a plot, or a plot's business. The card in CardSetting is checked against a booster
 * type, and for plot-level queries also against a plot index. A matching card yields its
 * BoosterEffect and any other case yields the neutral factor 1, so each public getter multiplies
 * the temporary and permanent variants without either one cancelling the result. GetAddLevels also
 * gathers the milestone boosts that the added levels would reach.
 */
using MelleVel.DataTypes;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Cards;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Settings.Elements.Milestones;

namespace MelleVel.State.Elements
{
    public class PredictIncomeParameters
    {
        /// <summary>
        /// Set by the caller alongside CardSetting.
        /// </summary>
        public Currency Cash;
        /// <summary>
        /// The one card being evaluated; when null, every getter returns its neutral value.
        /// </summary>
        public BaseCardSetting CardSetting;

        /// <summary>
        /// Both factors fall back to 1 when they do not apply, so a Profit card with effect 2 on
        /// this plot gives 2 × 1 = 2.
        /// </summary>
        public float GetPlotProfitBonus(int PlotIndex)
        {
            return GetPlotProfitBonusEffect(BoosterTypes.Profit, PlotIndex) *
                GetPlotProfitBonusEffect(BoosterTypes.PermanentProfit, PlotIndex);
        }

        public float GetLocationProfitBonus()
        {
            return GetLocationProfitBonusEffect(BoosterTypes.Profit) *
                GetLocationProfitBonusEffect(BoosterTypes.PermanentProfit);
        }

        /// <summary>
        /// Uses the same plot matching as profit, only with the production-time booster types.
        /// </summary>
        public float GetPlotDurationBonus(int PlotIndex)
        {
            return GetPlotProfitBonusEffect(BoosterTypes.ProductionTime, PlotIndex) *
                GetPlotProfitBonusEffect(BoosterTypes.PermanentProductionTime, PlotIndex);
        }

        public float GetLocationDurationBonus()
        {
            return GetLocationProfitBonusEffect(BoosterTypes.ProductionTime) *
                GetLocationProfitBonusEffect(BoosterTypes.PermanentProductionTime);
        }

        public float GetCashBoost()
        {
            return GetLocationProfitBonusEffect(BoosterTypes.CashBoost);
        }

        /// <summary>
        /// Levels comes from the card's effect, and Profit and ProductionTime are products of the
        /// milestone boosts those extra levels would reach. If the card does not add levels on this
        /// plot, the result keeps 0 levels and factors of 1.
        /// </summary>
        public PredictAddLevelsResponse GetAddLevels(PlotBusinessState PlotBusinessState)
        {
            PredictAddLevelsResponse BoostEffects = new PredictAddLevelsResponse();
            int CurrentLevel = PlotBusinessState.Level.Value;

            if (IsValid(BoosterTypes.AddProductLevel, PlotBusinessState.PlotIndex))
            {
                // The cast truncates, so an effect of 3.7 adds 3 levels.
                BoostEffects.Levels = (int)CardSetting.Booster.BoosterEffect;
                // Milestones are looked up with the added level count, so their boosts are
                // included in the prediction.
                var Milestones = PlotBusinessState.GetNextMilestonesWithBoosters(BoostEffects.Levels);
                Milestones.ForEach(MilestoneSetting =>
                {
                    if (MilestoneSetting.Boost.BoosterType == BoosterTypes.Profit)
                    {
                        // Temporary and permanent boosts are folded into the same factor. For
                        // example, milestones of Profit 2 and PermanentProfit 1.5 give 2 × 1.5 =
                        // 3.
                        BoostEffects.Profit *= MilestoneSetting.Boost.BoosterEffect;
                    }
                    else if (MilestoneSetting.Boost.BoosterType == BoosterTypes.PermanentProfit)
                    {
                        BoostEffects.Profit *= MilestoneSetting.Boost.BoosterEffect;
                    }
                    else if (MilestoneSetting.Boost.BoosterType == BoosterTypes.ProductionTime)
                    {
                        BoostEffects.ProductionTime *= MilestoneSetting.Boost.BoosterEffect;
                    }
                    else if (MilestoneSetting.Boost.BoosterType == BoosterTypes.PermanentProductionTime)
                    {
                        BoostEffects.ProductionTime *= MilestoneSetting.Boost.BoosterEffect;
                    }
                });
            }

            return BoostEffects;
        }

        /// <summary>
        /// Only global cards count here. A matching plot or business card still gives 1, which
        /// keeps it out of location-wide figures.
        /// </summary>
        protected float GetLocationProfitBonusEffect(BoosterTypes BoosterType)
        {
            if (IsValid(BoosterType))
            {
                if (CardSetting is BaseGlobalCardSetting)
                {
                    return CardSetting.Booster.BoosterEffect;
                }
            }
            return 1;
        }

        /// <summary>
        /// This is the counterpart of the location check: only plot or business cards whose target
        /// matches PlotIndex give their effect.
        /// </summary>
        protected float GetPlotProfitBonusEffect(BoosterTypes BoosterType, int PlotIndex)
        {
            if (IsValid(BoosterType, PlotIndex))
            {
                if (CardSetting is BaseBusinessCardSetting || CardSetting is BasePlotCardSetting)
                {
                    return CardSetting.Booster.BoosterEffect;
                }
            }
            return 1;
        }

        /// <summary>
        /// A plot card matches on its plot's Index and a business card on its business's
        /// PlotSupported. Any other card type, including global cards, is never valid for a plot.
        /// </summary>
        protected bool IsValid(BoosterTypes BoosterType, int PlotIndex)
        {
            if (IsValid(BoosterType))
            {
                if (CardSetting is BasePlotCardSetting)
                {
                    return (CardSetting as BasePlotCardSetting).PlotSetting.Index == PlotIndex;
                }
                else if (CardSetting is BaseBusinessCardSetting)
                {
                    return (CardSetting as BaseBusinessCardSetting).BusinessSetting.PlotSupported == PlotIndex;
                }
            }
            return false;
        }

        protected bool IsValid(BoosterTypes BoosterType)
        {
            // The null check comes first, so a missing card reads as "not this booster" and does
            // not fault.
            return CardSetting != null && CardSetting.Booster.BoosterType == BoosterType;
        }
    }

    /// <summary>
    /// The factors start at 1 so that milestone boosts can be multiplied straight in.
    /// </summary>
    public class PredictAddLevelsResponse
    {
        public int Levels;
        public double Profit = 1;
        public double ProductionTime = 1;
    }
}
