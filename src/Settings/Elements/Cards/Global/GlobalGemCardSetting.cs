/*
 * Describes a gem-priced card of the Global type, derived directly from BaseCardSetting with its
 * own icon and description logic. Its location key ties it to the player's state and the game
 * settings for that location, both looked up anew on each read. Several JSON values arrive as
 * strings and are parsed on read, with defaults when parsing fails. The card data string marks a
 * plot-targeting card and gives the plot index used in its description.
 */
using MelleVel.Assets;
using MelleVel.Localization;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.State;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace MelleVel.Settings.Elements.Cards.Global
{
    public class GlobalGemCardSetting : BaseCardSetting
    {
        /// <summary>
        /// Cache for TitleTransformed; null means it is rebuilt on the next read.
        /// </summary>
        [JsonIgnore]
        public LocalizedTextParameters mTitleTransformed;

        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected GameSettingsManager GameSettingsManager;

        public GlobalGemCardSetting()
        {
        }

        public override CardTypes CardType => CardTypes.Global;

        public override CurrencyTypes CurrencyType => CurrencyTypes.Gem;

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonIgnore]
        public GrowLocationState LocationState => PlayerStateManager.GetLocationState(Location);

        [JsonIgnore]
        public LocationGameSettings LocationSetting => GameSettingsManager.GetLocationSetting(Location);

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Built once and cached, so later changes to Title or the location's cash name are not
        /// reflected unless mTitleTransformed is cleared.
        /// </summary>
        [JsonIgnore]
        public LocalizedTextParameters TitleTransformed => mTitleTransformed ?? (mTitleTransformed =
                                                               new LocalizedTextParameters().SetText(Title).SetParameters(
                                                                   new Dictionary<string, string>()
                                                                   {
                                                                       {
                                                                           "cash.many",
                                                                           LocationSetting.CashManyName
                                                                       }
                                                                   })
                                                           );

        [JsonProperty("text")]
        protected string mText { get; set; }

        [JsonProperty("text_v2")]
        protected string Text_v2 { get; set; }

        /// <summary>
        /// text_v2 takes precedence whenever it is non-empty; otherwise the text value is used.
        /// </summary>
        [JsonIgnore]
        public string Text => string.IsNullOrEmpty(Text_v2) ? mText : Text_v2;

        [JsonProperty("iconKey")]
        public string IconKey { get; set; }

        [JsonProperty("iconText")]
        public string IconText { get; set; }

        [JsonProperty("iconFooterText")]
        public string IconFooterText { get; set; }

        [JsonProperty("bundledBoosters")]
        public List<string> BundledBoosters { get; set; }

        [JsonProperty("limitPlayers")]
        protected string mLimitPlayers { get; set; }

        /// <summary>
        /// Example: "50" gives 50, while a missing or non-numeric value gives 0.
        /// </summary>
        [JsonIgnore]
        public int LimitPlayers
        {
            get
            {
                if (int.TryParse(mLimitPlayers, out int result))
                    return result;

                return 0;
            }
        }

        [JsonProperty("doNotShowCard")]
        public bool Excluded { get; set; }

        [JsonProperty("hideWhenLimitReached")]
        protected string mHideWhenLimitReached { get; set; }

        /// <summary>
        /// bool.TryParse accepts true or false in any letter case; anything else, including a
        /// missing value, gives false.
        /// </summary>
        [JsonIgnore]
        public bool HideWhenLimitReached
        {
            get
            {
                if (bool.TryParse(mHideWhenLimitReached, out bool result))
                    return result;

                return false;
            }
        }
        
        [JsonProperty("cardData")]
        protected string mCardData { get; set; }

        /// <summary>
        /// Converted from the raw string on every read through GemCardData's explicit conversion; a
        /// null or empty string gives null.
        /// </summary>
        [JsonIgnore]
        public GemCardData CardData
        {
            get
            {
                if(string.IsNullOrEmpty(mCardData))	
                    return null;		 		

                return (GemCardData)mCardData;
            }
        }

        [JsonIgnore]
        public override Sprite IconSprite
        {
            get
            {
                // A sprite in the visiting skin takes precedence over the bundled gem icon with
                // the same key.
                if (LocationManager.VisitingSkin != null)
                {
                    Sprite remoteCardIcon = LocationManager.VisitingSkin.FindSprite(IconKey);
                    if (remoteCardIcon != null)
                        return remoteCardIcon;
                }
                
                return AssetResources.Instance.GetGemIcon(IconKey);
            }
        }

        protected string GemPlotProfitMultiplierText
        {
            get
            {
                // Only plot gem cards whose plot index exists in the location state produce text;
                // otherwise the result is empty.
                if (IsPlotGemCard && LocationState.Plots.GetByIndex(GetAppliedPlotIndex) != null)
                {
                    return LocationState.Plots.GetByIndex(GetAppliedPlotIndex).GemProfitMultiplierText;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Recomputed from the location state on each read.
        /// </summary>
        [JsonIgnore]
        public Scenes.Prestige.HarvestInformation HarvestInformation =>
            PlayerStateManager.CalculateCashFromCurrentSeason(LocationState);

        [JsonIgnore]
        public override LocalizedTextParameters LocalizedDescription
        {
            get
            {
                Dictionary<string, string> textVariables = new Dictionary<string, string>();
                
                // Booster is read without a null check. For Profit, the cash multiplier becomes a
                // rounded percentage formatted with group separators, so 1.5 gives 150.
                if (Booster.BoosterType == BoosterTypes.Profit)
                {
                    textVariables.Add("gemCashEarnedMultiplier",
                        Mathf.RoundToInt(LocationState.GemCashEarnedMultiplier * 100).ToString("n0"));
                    textVariables.Add("gemProfitMultiplier", LocationState.GemProfitMultiplierText);
                }

                // Added for any booster type whenever the card targets a plot.
                if (IsPlotGemCard)
                {
                    textVariables.Add("gemPlotMultiplier", GemPlotProfitMultiplierText);
                }
                // Reads HarvestInformation, which recalculates the harvest each time.
                if (Booster.BoosterType == BoosterTypes.InstantCash)
                {
                    textVariables.Add("cash.many", LocationSetting.CashManyName);
                    textVariables.Add("harvestCash", HarvestInformation.Cash.ToString(true));
                }

                return (new LocalizedTextParameters()).SetText(Text).SetParameters(textVariables);
            }
        }

        [JsonIgnore]
        public bool IsPlotGemCard => CardData != null && CardData.DataType == GemCardDataTypes.Plot;

        /// <summary>
        /// CardData.Data serves as the plot index; cards that do not target a plot report 0.
        /// </summary>
        [JsonIgnore]
        public int GetAppliedPlotIndex => IsPlotGemCard ? CardData.Data : 0;
    }
}
