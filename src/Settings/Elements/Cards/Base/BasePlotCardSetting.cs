/*
 * Base for cards of the Plot type, which act on whatever business currently sits on a given plot.
 * The plot comes from PlotSetting, which is assigned in code rather than read from JSON. The
 * business is looked up again on every read from the player's current location state, so the icon
 * and description follow the plot's current assignment.
 */
using System.Collections.Generic;
using MelleVel.Localization;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.Settings.Elements.Cards.Base
{
    public abstract class BasePlotCardSetting : BaseCardSetting
    {
        protected BasePlotCardSetting()
        {
        }

        public override CardTypes CardType => CardTypes.Plot;

        /// <summary>
        /// Must be set before BusinessSetting is read, since that getter uses its Index without a
        /// check.
        /// </summary>
        [JsonIgnore]
        public PlotSetting PlotSetting { get; set; }

        [JsonIgnore]
        public override Sprite IconSprite
        {
            get
            {
                // PlotSetting is checked first because the BusinessSetting getter dereferences it.
                // The result is null when the plot is locked or unassigned, or when its business
                // has no icon.
                if (PlotSetting != null && BusinessSetting != null)
                {
                    Sprite sprite = BusinessSetting.IconSprite;

                    if (sprite != null)
                        return sprite;
                }

                return null;
            }
        }

        [JsonIgnore]
        public BusinessSetting BusinessSetting
        {
            get
            {
                // Looks up the plot by index in the current location's plot state; the result is
                // null unless the plot is unlocked and has a business assigned.
                PlotState plotState = PlayerStateManager.CurrentLocationState.Plots.GetByIndex(PlotSetting.Index);

                if (plotState.IsUnlockedAndAssigned())
                {
                    return plotState.PlotBusinessState.BusinessSetting;
                }

                return null;
            }
        }

        [JsonIgnore]
        public override LocalizedTextParameters LocalizedDescription
        {
            get
            {
                LocalizedTextParameters result = (LocalizedTextParameters)string.Empty;

                if (Booster == null || PlotSetting == null)
                    return (LocalizedTextParameters)string.Empty;

                // Repeats the BusinessSetting lookup inline. A locked or unassigned plot, or a
                // booster type with no case below, returns the empty result.
                PlotState plot = PlayerStateManager.CurrentLocationState.Plots.GetByIndex(PlotSetting.Index);

                if (plot.IsUnlockedAndAssigned())
                {
                    BusinessSetting businessSetting = plot.PlotBusinessState.BusinessSetting;

                    if (businessSetting != null)
                    {
                        // Production time shows the effect times 100, so 0.25 becomes 25. Profit
                        // shows the raw effect, and auto-collect shows only the business name.
                        switch (Booster.BoosterType)
                        {
                            case BoosterTypes.AutoCollect:
                                result.SetText("[#Cards.Business.AutoCollect]");
                                result.SetParameter("businessName", businessSetting.Name);
                                break;
                            case BoosterTypes.ProductionTime:
                            case BoosterTypes.PermanentProductionTime:
                                result.SetText("[#Cards.Business.ProductionTime]");
                                result.SetParameters(new Dictionary<string, string>
                                {
                                    { "businessName", businessSetting.Name },
                                    { "effect", (Booster.BoosterEffect * 100).ToString() }
                                });
                                break;
                            case BoosterTypes.Profit:
                            case BoosterTypes.PermanentProfit:
                                result.SetText("[#Cards.Business.Profit]");
                                result.SetParameters(new Dictionary<string, string>
                                {
                                    { "businessName", businessSetting.Name },
                                    { "effect", Booster.BoosterEffect.ToString() }
                                });
                                break;
                            case BoosterTypes.AddProductLevel:
                                // Machine businesses get a separate stack text; any other
                                // BusinessType, including null, gets the generic one, with the raw
                                // effect as parameter.
                                if (businessSetting.BusinessType == BusinessSetting.BusinessTypes.Machine)
                                    result.SetText("[#Cards.Business.StackMachine]");
                                else
                                    result.SetText("[#Cards.Business.Stack]");
                                result.SetParameter("businessName", businessSetting.Name);
                                result.SetParameter("effect", Booster.BoosterEffect.ToString());
                                break;
                        }
                    }
                }

                return result;
            }
        }
    }
}
