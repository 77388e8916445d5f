/*
 * Holds the saved state of one game location: currencies, jars, plots, boosts, businesses and
 * strains, season and harvest data, stat counters, and the per-key drone, crate, subscription and
 * custom-data stores. Each saved value sits in a backing property marked with JsonProperty, and a
 * JsonIgnore wrapper creates a default when loading left it null. Several derived values are
 * cached and rebuilt only through explicit calls: RecalculatePermanentHarvestBonus,
 * RefreshStrainStatus, RefreshPlots, and the cache reset inside UnlockBusiness. Zenject fills the
 * Inject fields, and getters that read LocationSettings, HarvestSetting or DependencyManager need
 * that injection to have happened first. Booster handling adds cash boosts on top of the base
 * container; these scale PerSeedBonus and recompute the cash bonus totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Achievement;
using MelleVel.DailyRewards.States;
using MelleVel.Dependency;
using MelleVel.Persisting;
using MelleVel.Scenes;
using MelleVel.Scenes.Game.Elements.Doopers.Settings;
using MelleVel.Scenes.Game.Elements.Doopers.States;
using MelleVel.SpecialOffers;
using MelleVel.Subscription;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Boost;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.DestinationEvent;
using MelleVel.ItemDecoration.Settings;
using MelleVel.State.Bonus;
using MelleVel.State.Elements;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.ItemDecoration;
using MelleVel.Scenes.Game;
using MelleVel.State.Base;
using MelleVel.Subscription.States;
using MelleVel.Utils;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.State
{
    /// <summary>
    /// Extends BaseBonusCardsContainer. IsBoostSupported and ApplyBooster are overridden below to
    /// add cash boosts on top of the base handling.
    /// </summary>
    public class GrowLocationState : BaseBonusCardsContainer
    {

        /// <summary>
        /// Saved under the key "locationID". Read it through LocationID so that an empty value
        /// falls back to the default location.
        /// </summary>
        [JsonProperty("locationID")]
        protected string mLocationID { get; set; }

        [JsonIgnore]
        public string LocationID
        {
            get
            {
                // A null or empty id is replaced by "Default" and written back. IsDefault, the
                // LocationSettings lookup and SpecialOfferStates all read the id through this
                // getter, so they see the same fallback.
                if (string.IsNullOrEmpty(mLocationID))
                {
                    mLocationID = "Default";
                }

                return mLocationID;
            }
        }

        /// <summary>
        /// Each backing property keeps its own JSON key. Renaming a key stops older saves from
        /// filling that property, and the lazy getter then creates a fresh zero value.
        /// </summary>
        [JsonProperty("money")]
        public ReactiveCurrency mMoney { get; set; }

        [JsonIgnore]
        public ReactiveCurrency Money
        {
            get
            {
                if (mMoney == null)
                {
                    mMoney = new ReactiveCurrency(Currency.ZERO);
                }

                return mMoney;
            }
        }
        /// <summary>
        /// The cash balance is stored under the JSON key "seeds", not under a name that matches the
        /// property.
        /// </summary>
        [JsonProperty("seeds")]
        public ReactiveCurrency mCash { get; set; }


        [JsonIgnore]
        public ReactiveCurrency Cash
        {
            get
            {
                if (mCash == null)
                {
                    mCash = new ReactiveCurrency(Currency.ZERO);
                }

                return mCash;
            }
        }


        [JsonProperty("jars")]
        public ReactiveInt mJars { get; set; }

        [JsonIgnore]
        public ReactiveInt Jars
        {
            get
            {
                if (mJars == null)
                {
                    mJars = new ReactiveInt(0);
                }

                return mJars;
            }
        }

        [JsonProperty("goldJars")]
        public ReactiveInt mGoldJars { get; set; }

        [JsonIgnore]
        public ReactiveInt GoldJars
        {
            get
            {
                if (mGoldJars == null)
                {
                    mGoldJars = new ReactiveInt(0);
                }

                return mGoldJars;
            }
        }

        /// <summary>
        /// Not saved, so it starts at 0 after every load. TotalJars adds it to the saved jar count;
        /// for example, 3 harvest jars and Jars at 5 give 8.
        /// </summary>
        [JsonIgnore]
        public int HarvestJarCount { get; set; }

        [JsonIgnore]
        public int TotalJars { get { return HarvestJarCount + Jars.Value; } }

        [JsonProperty("cashFromLastHarvest")]
        public  Currency mCashFromLastHarvest { get; set; }

        [JsonIgnore]
        public  Currency CashFromLastHarvest
        {
            get
            {
                if (mCashFromLastHarvest == null)
                {
                    mCashFromLastHarvest = Currency.ZERO;
                }

                //Fallback
                if (mCashFromLastHarvest <= 0 && Cash.HasValue)
                {
                    // When the stored amount is zero or negative and Cash reports a value, the
                    // current cash balance is used instead and kept. A stored zero therefore never
                    // survives a read while Cash has a value.
                    mCashFromLastHarvest = Cash.Value;
                }

                return mCashFromLastHarvest;
            }
            set
            {
                mCashFromLastHarvest = value;
            }
        }

        [JsonProperty("cashBalanceAfterLastHarvest")]
        public  Currency mCashBalanceAfterLastHarvest { get; set; }

        [JsonIgnore]
        public  Currency CashBalanceAfterLastHarvest
        {
            get
            {
                if (mCashBalanceAfterLastHarvest == null)
                {
                    mCashBalanceAfterLastHarvest = Currency.ZERO;
                }
                //Fallback
                if (mCashBalanceAfterLastHarvest <= 0 && Cash.HasValue)
                {
                    // This uses the same fallback as CashFromLastHarvest: a missing or
                    // non-positive balance is replaced by the current cash value on read.
                    mCashBalanceAfterLastHarvest = Cash.Value;
                }

                return mCashBalanceAfterLastHarvest;
            }
            set
            {
                mCashBalanceAfterLastHarvest = value;
            }
        }
        
        /// <summary>
        /// Saved plot list. LoadDefaults fills it from the location's plot settings, and
        /// PlotsInUseInternal and PlotsAutomated count over it.
        /// </summary>
        [JsonProperty("plots")]
        protected PlotStateCollection mPlots { get; set; }

        [JsonIgnore]
        public PlotStateCollection Plots
        {
            get
            {
                if (mPlots == null)
                {
                    mPlots = new PlotStateCollection();
                }
                return mPlots;
            }
        }

        /// <summary>
        /// Saved boost states. GetBoost adds an entry the first time a boost type is asked for.
        /// </summary>
        [JsonProperty("boosts")]
        protected BoostStateCollection mBoosts { get; set; }

        [JsonIgnore]
        public BoostStateCollection Boosts
        {
            get
            {
                if (mBoosts == null)
                {
                    mBoosts = new BoostStateCollection();
                }
                return mBoosts;
            }
        }


        /// <summary>
        /// Read this through MarketOpenIn, which converts the stored value once when
        /// IsHarvestAdditive is false.
        /// </summary>
        [JsonProperty("marketOpenIn")]
        protected ReactiveFloat mMarketOpenIn { get; set; }
        [JsonIgnore]
        public ReactiveFloat MarketOpenIn
        {
            get
            {
                if (mMarketOpenIn == null)
                {
                    // A value created fresh is already in the additive form, so the flag is set
                    // and the conversion below never runs for it.
                    IsHarvestAdditive = true;
                    mMarketOpenIn = new ReactiveFloat(0);
                }
                else
                {
                    if (!IsHarvestAdditive)
                    {
                        // This runs only once per save, because the flag is set right after and
                        // saved as "isHarvestAdditive". The stored value becomes
                        // HarvestSetting.Timer minus itself, clamped to 0..86400. With Timer 3600,
                        // a stored 1000 becomes 2600, and a stored 5000 becomes 0.
                        mMarketOpenIn.Value = Mathf.Clamp(HarvestSetting.Timer - mMarketOpenIn.Value, 0, 86400);
                        IsHarvestAdditive = true;
                    }
                }
                return mMarketOpenIn;
            }
        }

        /// <summary>
        /// This is a snapshot taken on first access. After that it changes only when RefreshPlots
        /// writes MarketAvailableInternal into it.
        /// </summary>
        [JsonIgnore]
        protected ReactiveProperty<bool> mMarketAvailable { get; set; }
        [JsonIgnore]
        public ReactiveProperty<bool> MarketAvailable
        {
            get
            {
                if (mMarketAvailable == null)
                {
                    mMarketAvailable = new ReactiveProperty<bool>(MarketAvailableInternal);
                }
                return mMarketAvailable;
            }
        }
        [JsonIgnore]
        public bool MarketAvailableInternal
        {
            get
            {
                // The market opens once the plots in use reach the current harvest setting's
                // HarvestPlot count. With HarvestPlot 4, four plots in use give true and three
                // give false. The count comes from the cached PlotsInUse, not a fresh recount.
                return HarvestSetting.HarvestPlot <= PlotsInUse.Value;
            }
        }

        //A multiplyer for Gems applied when harvested
        [JsonProperty("gemProfitMultiplier")]
        protected float mGemProfitMultiplier { get; set; }
        [JsonIgnore]
        public float GemProfitMultiplier
        {
            get
            {
                // Any stored value below 1, including the unset 0, reads as 1. The setter stores
                // the raw value unchanged.
                if (mGemProfitMultiplier < 1)
                {
                    return 1;
                }
                return mGemProfitMultiplier;
            }
            set
            {
                mGemProfitMultiplier = value;
            }
        }
        [JsonIgnore]
        public string GemProfitMultiplierText
        {
            get
            {
                // This reads the backing field rather than the clamped getter. It floors the value
                // and formats it with digit grouping, so 2.7 shows as "2".
                return Mathf.FloorToInt(mGemProfitMultiplier).ToString("n0");
            }
        }

        //A multiplier for gems when computing cash earned (used when claiming backgrounds)
        [JsonProperty("gemCashEarnedMultiplier")]
        public float GemCashEarnedMultiplier { get; set; }

        //Per bloom bonus
        [JsonProperty("perSeedBonus")]
        protected ReactiveFloat mPerSeedBonus { get; set; }

        /// <summary>
        /// The starting value comes from the location defaults, so injection must be done before
        /// the first read. Cash boosts in ApplyBooster multiply this value.
        /// </summary>
        [JsonIgnore]
        public ReactiveFloat PerSeedBonus
        {
            get
            {
                if (mPerSeedBonus == null)
                {
                    mPerSeedBonus = new ReactiveFloat(LocationSettings.Defaults.StartingPerSeedBonus);
                }
                return mPerSeedBonus;
            }
        }

        [JsonProperty("totalSeedBonus")]
        protected Currency mTotalCashBonus { get; set; }

        [JsonIgnore]
        public Currency TotalCashBonus
        {
            get
            {
                if (mTotalCashBonus == null)
                {
                    // The int 0 is turned into a Currency through Currency's conversion from int.
                    mTotalCashBonus = 0;
                }
                return mTotalCashBonus;
            }
            set
            {
                mTotalCashBonus = value;
            }
        }

        [JsonProperty("totalSeedBonusActual")]
        protected Currency mTotalCashBonusActual { get; set; }

        [JsonIgnore]
        public Currency TotalCashBonusActual
        {
            get
            {
                if (mTotalCashBonusActual == null)
                {
                    mTotalCashBonusActual = 0;
                }
                return mTotalCashBonusActual;
            }
            set
            {
                mTotalCashBonusActual = value;
            }
        }
        /// <summary>
        /// Created through DependencyManager rather than new, so the collection gets its injected
        /// dependencies.
        /// </summary>
        [JsonProperty("business")]
        protected BusinessStateCollection mBusinessStates { get; set; }

        [JsonIgnore]
        public BusinessStateCollection BusinessStates
        {
            get
            {
                if (mBusinessStates == null)
                {
                    mBusinessStates = DependencyManager.Create<BusinessStateCollection>();
                }
                return mBusinessStates;
            }
        }

        /// <summary>
        /// This getter has a side effect. Before returning the collection, it calls GetByKey for
        /// every unlocked business key that has no state yet.
        /// </summary>
        [JsonIgnore]
        public BusinessStateCollection UnlockedBusinessState
        {
            get
            {
                //Hmmm this shouldnt be done through the getter
                List<string> Businesses = (from x in UnlockedBusinessSettings select x.Key).ToList();
                List<string> HaveBusinesses = new List<string>();
                
                // A null backing collection counts as holding no businesses. Every unlocked key is
                // then passed to GetByKey, and that first call through BusinessStates creates the
                // collection.
                if (mBusinessStates != null)
                {
                    HaveBusinesses = (from x in mBusinessStates select x.Key).ToList();
                }

                //Find the ones that arent created yet and create them
                (from x in Businesses
                 where !HaveBusinesses.Contains(x)
                 select x).ToList().ForEach(Key =>
                {
                    // The returned state is discarded. The call is made only for whatever GetByKey
                    // does to the collection for a missing key.
                    var state = BusinessStates.GetByKey(Key);
                });

                return BusinessStates;
            }
        }

        [JsonProperty("seasonEarning")]
        public Currency mSeasonEarning { get; set; }
        [JsonIgnore]
        public Currency SeasonEarning
        {
            get
            {
                if (mSeasonEarning == null)
                {
                    mSeasonEarning = new Currency(0);
                }
                return mSeasonEarning;
            }
            set
            {
                // A null assignment is stored as zero, so SeasonEarning never returns null.
                if(value == null) { value = new Currency(0); }
                mSeasonEarning = value;
            }
        }

        //Reactive because we need that to show target cash
        [JsonProperty("lifeTimeEarning")]
        public ReactiveCurrency mLifeTimeEarning { get; set; }
        [JsonIgnore]
        public ReactiveCurrency LifeTimeEarning
        {
            get
            {
                if (mLifeTimeEarning == null)
                {
                    mLifeTimeEarning = new ReactiveCurrency(Currency.ZERO);
                }
                return mLifeTimeEarning;
            }
        }

        [JsonProperty("lifetimeCash")]
        public Currency mLifeTimeCashEarning { get; set; }
        /// <summary>
        /// Virtual so subclasses can replace how lifetime cash is tracked. The setter keeps
        /// LifeTimeCashEarningReactive in step.
        /// </summary>
        [JsonIgnore]
        public virtual Currency LifeTimeCashEarning
        {
            get
            {
                if (mLifeTimeCashEarning == null)
                {
                    // When nothing was saved, the first read seeds lifetime cash from the current
                    // cash balance and keeps it.
                    mLifeTimeCashEarning = Cash.Value;
                }

                return mLifeTimeCashEarning;
            }
            set
            {
                mLifeTimeCashEarning = value;
                // The field is assigned first. If the reactive does not exist yet, it is created
                // from the new value, and the assignment then sets that same value.
                LifeTimeCashEarningReactive.Value = mLifeTimeCashEarning;
            }
        }

        /// <summary>
        /// Not saved. It is rebuilt from LifeTimeCashEarning on first access after a load.
        /// </summary>
        [JsonIgnore]
        protected ReactiveProperty<Currency> mLifeTimeCashEarningReactive;
        [JsonIgnore]
        public ReactiveProperty<Currency> LifeTimeCashEarningReactive
        {
            get
            {
                if (mLifeTimeCashEarningReactive == null)
                {
                    mLifeTimeCashEarningReactive = new ReactiveProperty<Currency>(LifeTimeCashEarning);
                }
                return mLifeTimeCashEarningReactive;
            }
        }

        /// <summary>
        /// This reverses CalculateTotalCashBonus to get back the cash amount behind the bonus. With
        /// PerSeedBonus 1.25 and Cash 200, TotalCashBonus is 25 × 200 = 5000, and 5000 / 25 = 200.
        /// </summary>
        [JsonIgnore]
        public Currency CashStockpileFromBonus
        {
            get
            {
                if (TotalCashBonus <= 0)
                {
                    return Currency.ZERO;
                }

                // This uses the unrounded percentage, while CalculateTotalCashBonus rounds it to
                // an int. With PerSeedBonus 1.254, the total was built with 25 but is divided here
                // by 25.4. A zero or negative percentage returns zero instead of dividing.
                float bonusFloat = (PerSeedBonus.Value - 1) * 100.0f;
                return bonusFloat > 0 ? TotalCashBonus / bonusFloat : Currency.ZERO;
            }
        }

        /// <summary>
        /// Saved dictionary from int to int under "plotWaterStat". It starts empty when absent.
        /// </summary>
        [JsonProperty("plotWaterStat")]
        protected Dictionary<int, int> mPlotWaterLevelStats { get; set; }

        [JsonIgnore]
        public Dictionary<int, int> PlotWaterLevelStats
        {
            get
            {
                if (mPlotWaterLevelStats == null)
                {
                    mPlotWaterLevelStats = new Dictionary<int, int>();
                }
                return mPlotWaterLevelStats;
            }
        }
        /// <summary>
        /// Saved high-water mark of profit per second. Only the private setter, called from
        /// ProfitPerSecond, raises it.
        /// </summary>
        [JsonProperty("maxPps")]
        protected Currency mHighestProfitPerSecond { get; set; }
        [JsonIgnore]
        public Currency HighestProfitPerSecond
        {
            get
            {
                if (mHighestProfitPerSecond == null)
                {
                    mHighestProfitPerSecond = Currency.ZERO;
                }

                //Checks to see if this Profit per Seconds is higher
                var pps = ProfitPerSecond; //< -- generate the highest current pps

                return mHighestProfitPerSecond;
            }

            private set { mHighestProfitPerSecond = value; }
        }

        [JsonProperty("ppsLastHarvest")]
        public Currency mProfitPerSecondLastHarvest { get; set; }
        [JsonIgnore]
        public Currency ProfitPerSecondLastHarvest
        {
            get
            {
                if (mProfitPerSecondLastHarvest == null)
                {
                    mProfitPerSecondLastHarvest = Currency.ZERO;
                }

                return mProfitPerSecondLastHarvest;
            }
            set
            {
                mProfitPerSecondLastHarvest = value;
            }
        }

        /// <summary>
        /// Write through Season so SeasonReactive is notified. Deserialization sets this backing
        /// property directly, which is fine because the reactive is created from Season on first
        /// access.
        /// </summary>
        [JsonProperty("season")]
        protected int mSeason { get; set; }

        [JsonIgnore]
        public int Season
        {
            get
            {
                return mSeason;
            }
            set
            {
                mSeason = value;
                // Reading SeasonReactive here creates it if needed, from the value just stored.
                SeasonReactive.Value = mSeason;
            }
        }


        /// <summary>
        /// Nullable so an absent value can be told apart from false. On first read it is derived
        /// from Season and then kept.
        /// </summary>
        [JsonProperty("locationUnlock")]
        protected bool? mLocationUnlock { get; set; }
        [JsonIgnore]
        public bool LocationsUnlocked
        {
            get
            {
                if (!mLocationUnlock.HasValue)
                {
                    // A save without the flag gets it from the season: season 0 gives false, and
                    // season 1 or higher gives true. From then on the derived value is saved.
                    mLocationUnlock = Season >= 1;
                }
                return mLocationUnlock.Value;
            }
            set
            {
                mLocationUnlock = value;
            }
        }

        /// <summary>
        /// Not saved. It is created from Season on first access and updated by the Season setter.
        /// </summary>
        [JsonIgnore]
        protected ReactiveProperty<int> mSeasonReactive { get; set; }

        /// <summary>
        /// Returns the reactive season object
        /// </summary>
        [JsonIgnore]
        public ReactiveProperty<int> SeasonReactive
        {
            get
            {
                if (mSeasonReactive == null)
                {
                    mSeasonReactive = new ReactiveProperty<int>(Season);
                }
                return mSeasonReactive;
            }
        }

        //Daily Rewards Related
        [JsonProperty("dailyRewardState")]
        public DailyRewardState DailyRewardState { get; set; }
        /// <summary>
        /// Nullable long, saved as "dailyDoubleLastUsed". It stays null until something assigns it.
        /// </summary>
        [JsonProperty("dailyDoubleLastUsed")]
        public long? DailyDoubleLastUsed { get; set; }

        //Guest Related

        [JsonProperty("djActivatedCount")]
        public int TotalTimesDjActivated { get; set; }

        [JsonProperty("lightActivatedCount")]
        public int TotalTimesLightActivated { get; set; }

        [JsonProperty("dogTaps")]
        public int TotalDogTaps { get; set; }

        [JsonProperty("droneTaps")]
        public int TotalDroneTaps { get; set; }
        /// <summary>
        /// Nullable so a save without this key can be told apart from a recorded 0.
        /// </summary>
        [JsonProperty("prevDroneTaps")]
        protected int? mPreviousTotalDroneTaps { get; set; }

        [JsonIgnore]
        public int PreviousTotalDroneTaps
        {
            get
            {
                if (!mPreviousTotalDroneTaps.HasValue)
                {
                    // With no stored value, the first read copies the current total, so the first
                    // comparison against TotalDroneTaps starts with no difference.
                    mPreviousTotalDroneTaps = TotalDroneTaps;
                }

                return mPreviousTotalDroneTaps.Value;
            }
        }

        [JsonProperty("totalDuplicatePiecesFound")]
        public int TotalDuplicatePiecesFound { get; set; }

        [JsonProperty("totalGiftsReceived")]
        public int TotalGiftsReceived { get; set; }
        [JsonProperty("prevTotalGiftsReceived")]
        protected int? mPreviousTotalGiftsReceived { get; set; }

        [JsonIgnore]
        public int PreviousTotalGiftsReceived
        {
            get
            {
                if (!mPreviousTotalGiftsReceived.HasValue)
                {
                    // Seeded from the current total on first read, the same way as
                    // PreviousTotalDroneTaps.
                    mPreviousTotalGiftsReceived = TotalGiftsReceived;
                }

                return mPreviousTotalGiftsReceived.Value;
            }
        }

        [JsonProperty("totalGiftsSent")]
        public int TotalGiftsSent { get; set; }
        [JsonProperty("prevTotalGiftsSent")]
        protected int? mPreviousTotalGiftsSent { get; set; }

        [JsonIgnore]
        public int PreviousTotalGiftsSent
        {
            get
            {
                if (!mPreviousTotalGiftsSent.HasValue)
                {
                    // Seeded from the current total on first read, the same way as the other
                    // previous-count properties.
                    mPreviousTotalGiftsSent = TotalGiftsSent;
                }

                return mPreviousTotalGiftsSent.Value;
            }
        }

        [JsonProperty("jarsFromHarvest")]
        public int TotalJarsFromHarvesting { get; set; }

        [JsonProperty("totalJarsOpened")]
        public int TotalJarsOpened { get; set; }

        [JsonProperty("totalXpDropCount")]
        public int TotalXpDropCount { get; set; }

        [JsonProperty("bakeSales")]
        public int TotalBakeSalePurchases { get; set; }

        [JsonProperty("dailyRewardsClaimed")]
        public int TotalDailyRewardsClaimed { get; set; }

        [JsonProperty("goalsCleared")]
        public int TotalGrowGoalsCleared { get; set; }
        
        //Crates
        [JsonProperty("woodCratesOpened")]
        public int TotalWoodCratesOpened { get; set; }

        [JsonProperty("bronzeCratesOpened")]
        public int TotalBronzeCratesOpened { get; set; }

        [JsonProperty("silverCratesOpened")]
        public int TotalSilverCratesOpened { get; set; }

        [JsonProperty("goldCratesOpened")]
        public int TotalGoldCratesOpened { get; set; }

        [JsonProperty("fireCratesOpened")]
        public int TotalFireCratesOpened { get; set; }

        [JsonProperty("totalGoldJarsOpened")]
        public int TotalGoldJarsOpened { get; set; }

        /// <summary>
        /// Unlike most Currency members, this has no lazy default, so it can be null when the save
        /// lacked "cropTaps".
        /// </summary>
        [JsonProperty("cropTaps")]
        public Currency TotalCropTaps { get; set; }

        //Gem Cards
        [JsonProperty("gemOfferBundlePurchaseCount")]
        protected Dictionary<string, int> mGemCardPurchaseCount { get; set; }
        /// <summary>
        /// Purchase counts keyed by card Title. Two card settings with the same Title share one
        /// count.
        /// </summary>
        [JsonIgnore]
        protected Dictionary<string, int> GemCardPurchaseCount
        {
            get
            {
                if (mGemCardPurchaseCount == null)
                {
                    mGemCardPurchaseCount = new Dictionary<string, int>();
                }
                return mGemCardPurchaseCount;
            }
        }

        /// <summary>
        /// A card that was never bought returns 0 rather than being added to the dictionary.
        /// </summary>
        public int GetGemCardPurchaseCount(GlobalGemCardSetting CardSetting)
        {
            if (GemCardPurchaseCount.ContainsKey(CardSetting.Title))
            {
                return GemCardPurchaseCount[CardSetting.Title];
            }

            return 0;
        }

        /// <summary>
        /// The first purchase stores 1, and each later purchase adds 1 to the existing entry.
        /// </summary>
        public void AddGemCardPurchaseCount(GlobalGemCardSetting CardSetting)
        {
            if (GemCardPurchaseCount.ContainsKey(CardSetting.Title))
            {
                GemCardPurchaseCount[CardSetting.Title] += 1;
                return;
            }

            GemCardPurchaseCount[CardSetting.Title] = 1;
        }

        #region Time Sync
        [JsonProperty("timeSynced")]
        protected double? mTimeSynced { get; set; }

        /// <summary>
        /// Virtual and nullable. It stays null until a value is assigned or loaded.
        /// </summary>
        [JsonIgnore]
        public virtual double? TimeSynced
        {
            get
            {
                return mTimeSynced;
            }
            set
            {
                mTimeSynced = value;
            }
        }
        #endregion

        #region Harvest bonus
        [JsonProperty("harvestBonusCard")]
        public int HarvestBonusCardPurchased { get; set; }
        [JsonProperty("harvestBonus")]
        public double HarvestBonus { get; set; }

        /// <summary>
        /// Not saved, so it resets to 0 on every load.
        /// </summary>
        [JsonIgnore]
        public double SeasonHarvestBonus { get; set; }
        
        /// <summary>
        /// Cached after the first read until RecalculatePermanentHarvestBonus clears it. The cache
        /// field is not saved, so it is recomputed after a load.
        /// </summary>
        [JsonIgnore]
        public double PermanentHarvestBonus
        {
            get
            {
                if (!mPermanentHarvestBonus.HasValue)
                {
                    // This checks the player state manager's current location, not this instance.
                    // The result therefore depends on which location is current when the cache is
                    // first filled.
                    if (this.PlayerStateManager.CurrentLocationState.IsDefault)
                    {
                        // Sums the PermanentHarvestBonus of every decoration setting whose item
                        // state is marked purchased.
                        mPermanentHarvestBonus = GameSettingsManager.Setting.ItemDecorationsSetting.Where(x => x.ItemState.Purchased.Value).Select(x => x.PermanentHarvestBonus).Sum();
                    }
                    else
                    {
                        mPermanentHarvestBonus = 0;
                    }
                }

                return mPermanentHarvestBonus.Value;
            }
        }

        /// <summary>
        /// JsonProperty has no name here, so the JSON key is the property name itself. The default
        /// comes from the location's HarvestBonusCardTime.
        /// </summary>
        [JsonProperty]
        protected ReactiveProperty<double> mHarvestBonusTimePassed { get; set; }

        [JsonIgnore]
        public ReactiveProperty<double> HarvestBonusTimePassed
        {
            get
            {
                if (mHarvestBonusTimePassed == null)
                {
                    mHarvestBonusTimePassed = new ReactiveProperty<double>(LocationSettings.Defaults.HarvestBonusCardTime);
                }

                return mHarvestBonusTimePassed;
            }
        }
        [JsonIgnore]
        protected double? mPermanentHarvestBonus = null;

        /// <summary>
        /// Clears the cache so the next PermanentHarvestBonus read sums the purchased decorations
        /// again.
        /// </summary>
        public void RecalculatePermanentHarvestBonus()
        {
            mPermanentHarvestBonus = null;
        }
        #endregion

        #region Jar Crops
        [JsonProperty("cropsCollectionUnlocked")]
        public bool JarCropsCollectionUnlocked { get; set; }

        [JsonProperty("jarRewardUnlocked")]
        public bool JarRewardUnlocked { get; set; }

        [JsonProperty("jarStoreUnlocked")]
        public bool JarStoreUnlocked { get; set; }
        #endregion

        #region Special Offers
        /// <summary>
        /// Wraps the public field mSpecialOffersBought, which is what gets saved, and gives an
        /// empty list when it is absent.
        /// </summary>
        [JsonIgnore]
        public List<string> SpecialOffersBought
        {
            get
            {
                if (mSpecialOffersBought == null)
                {
                    mSpecialOffersBought = new List<string>();
                }
                return mSpecialOffersBought;
            }
        }

        [JsonProperty("specialOffersBought")]
        public List<string> mSpecialOffersBought;
        [JsonProperty("specialOffer")]
        protected SpecialOfferStates mSpecialOfferStates { get; set; }

        [JsonIgnore]
        public SpecialOfferStates SpecialOfferStates
        {
            get
            {
                if (mSpecialOfferStates == null)
                {
                    // Created through DependencyManager so it gets its injections. The location id
                    // is set only here, on creation; an instance restored from JSON keeps the id
                    // it was loaded with.
                    mSpecialOfferStates = DependencyManager.Create<SpecialOfferStates>();
                    mSpecialOfferStates.LocationID = LocationID;
                }

                return mSpecialOfferStates;
            }
        }

        #endregion

        #region StrainStatus
        /// <summary>
        /// Cached total of unlocked business settings, saved as "strainsCount". RefreshStrainStatus
        /// clears it.
        /// </summary>
        [JsonProperty("strainsCount")]
        protected int? mStrainTotalCount { get; set; }
        [JsonIgnore]
        public int StrainTotalCount
        {
            get
            {
                if (!mStrainTotalCount.HasValue)
                {
                    // Count() on the cached UnlockedBusinessSettings list, which is built on first
                    // use.
                    mStrainTotalCount = UnlockedBusinessSettings.Count();

                    if (mStrainTotalCount.HasValue)
                        mStrainTotalCount = mStrainTotalCount.Value;
                }

                if (mStrainTotalCount.HasValue)
                {
                    return mStrainTotalCount.Value;
                }

                return 0;
            }
        }

        /// <summary>
        /// Saved as "strainStatus". It is rebuilt on the next read after RefreshStrainStatus sets
        /// it to null.
        /// </summary>
        [JsonProperty("strainStatus")]
        protected Dictionary<BusinessTreeTypes, int> mStrainStatus { get; private set; }
        [JsonIgnore]
        public Dictionary<BusinessTreeTypes, int> StrainStatus
        {
            get
            {
                if (mStrainStatus == null)
                {
                    // Every enum value except Locked, in the order the enum declares them.
                    var businessTreeTypesList = Enum.GetValues(typeof(BusinessTreeTypes)).Cast<BusinessTreeTypes>().Where(x => x != BusinessTreeTypes.Locked).ToList();
                    // Each unlocked business contributes every listed tree type whose value is at
                    // or below its current rarity, so this relies on the enum's numeric order.
                    // Reading UnlockedBusinessState also creates any missing business states.
                    var CurrentBusinessTypes = UnlockedBusinessState.SelectMany(x => businessTreeTypesList.Where(b => b <= x.BusinessTreeState.CurrentRarity)).ToList();

                    // Groups the contributions into a count per tree type. If the types in order
                    // are T1, T2, T3 and two businesses sit at T2 and T3, the counts are T1:2,
                    // T2:2, T3:1.
                    mStrainStatus = CurrentBusinessTypes.GroupBy(x => x).ToDictionary(x => x.Key, x => x.Count());
                }


                return mStrainStatus;
            }
        }

        /// <summary>
        /// A tree type that no business has reached is absent from the dictionary and reads as 0.
        /// </summary>
        public int GetStrainCount(BusinessTreeTypes Type)
        {
            if (!StrainStatus.ContainsKey(Type))
            {
                return 0;
            }

            return StrainStatus[Type];
        }

        public string GetStrainStatus(BusinessTreeTypes Type)
        {
            // Formats the count against the unlocked total, for example "3/10".
            string Output = string.Format("{0}/{1}", GetStrainCount(Type), StrainTotalCount);
            return Output;
        }

        /// <summary>
        /// Clears both caches. StrainStatus and StrainTotalCount rebuild on their next read.
        /// </summary>
        public void RefreshStrainStatus()
        {
            mStrainStatus = null;
            mStrainTotalCount = null;
        }

        #endregion

        //Game time
        [JsonProperty("seasonGameTime")]
        public float GameTimeSinceHarvest { get; set; }

        //Stats
        [JsonProperty("highestCropLevel")]
        public int HighestCropLevel { get; set; }

        /// <summary>
        /// Goes through the LocationID getter, so a null or empty saved id also counts as the
        /// default location.
        /// </summary>
        [JsonIgnore]
        public bool IsDefault
        {
            get
            {
                return LocationID == "Default";
            }
        }

        /// <summary>
        /// Not saved, so it starts at 0 after a load. That means the first ProfitPerSecond read
        /// after realtimeSinceStartup passes 1 recomputes.
        /// </summary>
        [JsonIgnore]
        protected float mLastProfitProfitPerSeconds { get; set; }

        /// <summary>
        /// The last computed income rate is saved as "pps". It is returned as-is until the
        /// one-second window lets it be recomputed.
        /// </summary>
        [JsonProperty("pps")]
        protected Currency mProfitPerSecond { get; set; }
        [JsonIgnore]
        public Currency ProfitPerSecond
        {

            get
            {
                // Recomputes at most about once per second of real time, or whenever no value
                // exists.
                if (mProfitPerSecond == null || Time.realtimeSinceStartup > mLastProfitProfitPerSeconds + 1)
                {
                    mProfitPerSecond = this.PlayerStateManager.IncomePerSecond(this);

                    // The timestamp must be set before the comparison below. Reading
                    // HighestProfitPerSecond reads ProfitPerSecond again, and the fresh timestamp
                    // makes that nested read return the cached value instead of recursing.
                    mLastProfitProfitPerSeconds = Time.realtimeSinceStartup;

                    // Only raises the high-water mark; a lower rate leaves it alone.
                    if (mProfitPerSecond > HighestProfitPerSecond)
                    {
                        HighestProfitPerSecond = mProfitPerSecond;
                    }
                }


                return mProfitPerSecond;
            }
        }
        /// <summary>
        /// Keys of businesses unlocked through UnlockBusiness. HasPlayerUnlockedBusiness checks
        /// against this list.
        /// </summary>
        [JsonProperty("unlockedBusinesses")]
        public List<string> mUnlockedBusinesses { get; set; }
        [JsonIgnore]
        public List<string> UnlockedBusinesses
        {
            get
            {
                if (mUnlockedBusinesses == null)
                {
                    mUnlockedBusinesses = new List<string>();
                }
                return mUnlockedBusinesses;
            }
        }


        /// <summary>
        /// Cached count of plots in use. It is set from PlotsInUseInternal on first access and
        /// afterwards only changes through RefreshPlots.
        /// </summary>
        [JsonIgnore]
        protected ReactiveProperty<int> mPlotsInUse { get; set; }
        [JsonIgnore]
        public ReactiveProperty<int> PlotsInUse
        {
            get
            {
                if (mPlotsInUse == null)
                {
                    mPlotsInUse = new ReactiveProperty<int>(PlotsInUseInternal);
                }
                return mPlotsInUse;
            }
        }

        [JsonIgnore]
        public int PlotsInUseInternal
        {
            get
            {
                // Counts the plots that are both unlocked and assigned, and re-scans the whole
                // list on each call.
                return Plots.Where(x => x.IsUnlockedAndAssigned()).Count();
            }
        }

        [JsonIgnore]
        public int PlotsInUseCount
        {
            get
            {
                return PlotsInUse.Value;
            }
        }

        /// <summary>
        /// Call this after plots change, so the reactive counts and the market flag stay current.
        /// </summary>
        public void RefreshPlots()
        {
            // This must come first, because MarketAvailableInternal reads PlotsInUse.Value. In the
            // other order the market flag would be computed from the old count.
            PlotsInUse.Value = PlotsInUseInternal;
            MarketAvailable.Value = MarketAvailableInternal;
        }

        [JsonIgnore]
        public int PlotsAutomated
        {
            get
            {
                return Plots.Where(x => x.IsUnlockedAndAssigned() && x.AutoProduce).Count();
            }
        }

        /// <summary>
        /// Free-form saved values keyed by string, reached only through the CustomData methods
        /// below.
        /// </summary>
        [JsonProperty("customData")]
        protected Dictionary<string, object> mCustomData { get; set; }

        [JsonIgnore]
        protected Dictionary<string, object> CustomData
        {
            get
            {
                if (mCustomData == null)
                {
                    mCustomData = new Dictionary<string, object>();
                }

                return mCustomData;
            }
        }

        [JsonIgnore]
        public LocationGameSettings LocationSettings
        {
            get
            {
                // Looks up the settings by LocationID, so the settings manager must be injected
                // and must have an entry for this id, or "Default" when the id is empty.
                return GameSettingsManager.Setting.LocationSettings[LocationID];
            }
        }
        /// <summary>
        /// Loads defaults into GameState
        /// </summary>
        public void LoadDefaults(string LocationID = GameSettingsManager.DefaultLocationID)
        {
            // Sets the id before plots are added. The lookup on the next line uses the parameter,
            // which hides the LocationID property.
            this.mLocationID = LocationID;
            var Settings = GameSettingsManager.Setting.LocationSettings[LocationID];

            // Adds one default plot per configured plot without clearing Plots first. It is meant
            // for a fresh state.
            for (int i = 0; i < Settings.Plots.Count; i++)
            {
                Plots.Add(PlotState.CreateDefault(DependencyManager, Settings.Plots[i]));
            }
        }

        /// <summary>
        /// Checks to see if the player has unlocked a strain from the business tab
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool HasPlayerUnlockedBusiness(string key)
        {
            return UnlockedBusinesses.Contains(key);
        }

        /// <summary>
        /// Does nothing beyond an analytics event for a key missing from this location's settings.
        /// A key that is already unlocked is a no-op.
        /// </summary>
        public void UnlockBusiness(string Key, UnlockedBusinessFrom UnlockBusinessFrom)
        {
            var strain = LocationSettings.Businesses.Where(x => x.Key == Key).FirstOrDefault();
            if (strain == null)
            {
                AnalyticsManager.SendEvent("Invalid Strain Rewarded", new Dictionary<string, object>
                {
                    {"Key", Key},
                    {"UnlockBusinessFrom", UnlockBusinessFrom.ToString()},
                });
                return;
            }

            if (!UnlockedBusinesses.Contains(Key))
            {
                // Clearing the cached settings list makes UnlockedBusinessSettings rebuild on next
                // read, now including this key.
                mUnlockedBusinessSettings = null;
                UnlockedBusinesses.Add(Key);

                AchievementManager.Processor.OnCollectEventStrains();

                Dictionary<string, object> EventData = new Dictionary<string, object>
                {
                    {"From", UnlockBusinessFrom.ToString()},
                    {"BusinessKey", Key},
                    { "BusinessLocation", strain.LocationId}
                };

                //Log
                if (UnlockBusinessFrom != UnlockedBusinessFrom.BongMenu)
                {
                    AnalyticsManager.SendEvent("UnlockBusiness", EventData);
                }
                //Update the count
                RefreshStrainStatus();
            }
        }
        public override bool IsBoostSupported(Booster Boost)
        {
            // Cash boosts are accepted in addition to whatever the base container supports. The
            // null check guards only this extra test.
            return base.IsBoostSupported(Boost) || (Boost != null && Boost.BoosterType == BoosterTypes.CashBoost);
        }

        public override bool ApplyBooster(Booster Boost)
        {
            bool ret = base.ApplyBooster(Boost);

            // Cash boosts are applied here only when the base container did not already handle the
            // booster.
            if (!ret)
            {
                switch (Boost.BoosterType)
                {
                    case BoosterTypes.CashBoost:
                        PlaySound("OnPowerfulCashCardPurchased");
                        // Multiplies the per-seed bonus, then recomputes the totals. For example,
                        // PerSeedBonus 1.1 with effect 2 becomes 2.2, which gives a 120 percent
                        // bonus on the current cash.
                        PerSeedBonus.Value *= Boost.BoosterEffect;
                        CalculateTotalCashBonus();
                        ret = true;
                        break;
                    default:
                        break;
                }
            }

            return ret;
        }


        /// <summary>
        /// Converts coins to cash as Const × (Coins / Div) ^ Pow, using the harvest setting for the
        /// current season. With Div 1e6, Pow 0.5 and Const 2, 4e8 coins give 400 ^ 0.5 = 20, so 40.
        /// The result then goes through Currency.Round(200).
        /// </summary>
        public Currency CalculateCashFromCoins(Currency Coins)
        {
            Currency Div = HarvestSetting.HarvestDivisor;
            float Pow = HarvestSetting.HarvestPower;
            Currency Const = new Currency(HarvestSetting.HarvestConstant);

            Currency RawCoins = Coins / Div;

            Currency Powed = Currency.Pow(RawCoins, Pow);

            Currency Output =  (Const * Powed);

            return Output.Round(200);
        }



        /// <summary>
        /// The bonus percentage is rounded to an int first. With PerSeedBonus 1.25 and Cash 200,
        /// bonus is 25, TotalCashBonus is 5000, and TotalCashBonusActual is 50, which is 25 percent
        /// of the cash.
        /// </summary>
        public void CalculateTotalCashBonus()
        {
            int bonus = Mathf.RoundToInt((PerSeedBonus.Value - 1) * 100);
            TotalCashBonus = (bonus * Cash.Value);
            TotalCashBonusActual = (TotalCashBonus * 0.01f);
        }

        /// <summary>
        /// Same formula without touching any state. With a bonus of 1.5 on 80 cash, the steps are
        /// 50, then 4000, and 40 is returned.
        /// </summary>
        public Currency CalculateCashBonus(Currency CashBonus, float pPerSeedBonus)
        {
            int bonus = Mathf.RoundToInt((pPerSeedBonus - 1) * 100);
            Currency Total = (bonus * CashBonus);
            Currency TotalActual = (Total * 0.01f);
            return TotalActual;
        }

        #region Bonus
        /// <summary>
        /// Created on first use through the virtual CreateBonusManager, so subclasses can supply a
        /// different bonus manager.
        /// </summary>
        [JsonIgnore]
        public BaseLocationBonusMultiplier Bonuses
        {
            get
            {
                if (mBonuses == null)
                {
                    mBonuses = CreateBonusManager();
                }

                return mBonuses;
            }
        }

        /// <summary>
        /// Neither saved by JSON nor by Unity serialization. It is rebuilt after every load.
        /// </summary>
        [JsonIgnore]
        [NonSerialized]
        protected BaseLocationBonusMultiplier mBonuses;

        protected virtual BaseLocationBonusMultiplier CreateBonusManager()
        {
            return DependencyManager.Create<LocationBonusMultiplier>((Item) =>
            {
                // Setup is called with this state inside the creation callback, before the manager
                // is returned.
                Item.Setup(this);
            });
        }
        #endregion

        public bool HasCustomData(string key)
        {
            return CustomData.ContainsKey(key);
        }

        /// <summary>
        /// A missing key returns default(T). The cast is a direct cast with no conversion, so T
        /// must match the stored object's runtime type; otherwise the rethrown exception names both
        /// types.
        /// </summary>
        public T GetCustomData<T>(string key)
        {
            if (CustomData.ContainsKey(key))
            {
                try
                {
                    return (T)CustomData[key];
                }
                catch (InvalidCastException e)
                {
                    var output = CustomData[key];
                    throw new InvalidCastException("Invalid Casting: " + typeof(T).FullName + " To " + output.GetType().FullName);
                }
            }

            return default(T);
        }

        public void SetCustomData<T>(string key, T value)
        {
            // Adds the key or overwrites its value. It has the same effect as assigning through
            // the dictionary indexer.
            if (CustomData.ContainsKey(key))
            {
                CustomData[key] = value;
            }
            else
            {
                CustomData.Add(key, value);
            }
        }


        /// <summary>
        /// Cached list, not saved. UnlockBusiness sets it to null so the next read rebuilds it.
        /// </summary>
        [JsonIgnore]
        public List<BusinessSetting> mUnlockedBusinessSettings { get; set; }
        [JsonIgnore]
        public List<BusinessSetting> UnlockedBusinessSettings
        {
            get
            {
                if (mUnlockedBusinessSettings == null)
                {
                    // Each business goes through OverrideRequiresUnlock first. It is kept if it
                    // needs no unlock or if the player has unlocked its key, which is the same as
                    // !RequiresUnlock || unlocked.
                    mUnlockedBusinessSettings = LocationSettings.Businesses.Select(x => LocationSettings.OverrideRequiresUnlock(x))
                                                 .Where(x => !x.RequiresUnlock || x.RequiresUnlock && HasPlayerUnlockedBusiness(x.Key)).ToList();
                }


                return mUnlockedBusinessSettings;
            }
        }

        /// <summary>
        /// Finds the boost by type or creates and stores one from the location's boost parameters.
        /// An existing boost whose default no longer matches those parameters is reset to them.
        /// </summary>
        public BoostState GetBoost(BoostTypes Key)
        {
            var boost = Boosts.Where(x => x.Key == Key).FirstOrDefault();
            var boostParams = LocationSettings.GetBoostParameters(Key);

            if (boost == null)
            {
                boost = new BoostState(Key, new Booster { BoosterEffect = boostParams.BoostEffect, BoosterType = boostParams.BoostType });
                Boosts.Add(boost);
            }

            if (boost.DefaultBoost.BoosterType != boostParams.BoostType ||
               boost.DefaultBoost.BoosterEffect != boostParams.BoostEffect)
            {
                //Re-aply them when changes are made to gameSettings
                boost.SetDefaultBoost(new Booster { BoosterEffect = boostParams.BoostEffect, BoosterType = boostParams.BoostType });
            }

            return boost;
        }

        public BoostState AddBoostTime(BoostTypes Key)
        {
            var boostParameters = LocationSettings.GetBoostParameters(Key);
            float addTime = boostParameters.BoostTime;
            // GetBoost guarantees a stored state exists before time is added.
            var boost = GetBoost(Key);
            boost.AddTime(addTime);
            
            // Lights boosts report the added time to achievements. Turntable boosts instead get a
            // forced end time from the location defaults.
            if (Key == BoostTypes.Lights)
            {
                AchievementManager.Processor.OnLedBoost(addTime);
            }
            else if (Key == BoostTypes.Turntable)
            {
                boost.SetTimeBeforeForceEnd(LocationSettings.Defaults.TurntableBoostMaxTimeForceEnd);
            }
            return boost;
        }

        public Booster ActiveBoostWithMultiplyer(BoostState boostState)
        {
            // While the game scene shows the Planting interface, a turntable boost is replaced by
            // a Profit booster with effect 1, which leaves a multiplied value unchanged.
            if (boostState.Key == BoostTypes.Turntable &&
                 StageManager.ActiveScene is GameScene)
            {
                var GameScene = StageManager.ActiveScene as GameScene;
                if (GameScene.GameInterface.Value == GameInterfaceType.Planting)
                {
                    return new Booster { BoosterType = BoosterTypes.Profit, BoosterEffect = 1 };
                }
            }

            var output = boostState.GetActiveBoost();
            return output;
        }

        /// <summary>
        /// Saved flag that tells MarketOpenIn whether its stored value has already been converted.
        /// </summary>
        [JsonProperty("isHarvestAdditive")]
        public bool IsHarvestAdditive { get; set; }

        [JsonIgnore]
        public LocationHarvestSetting HarvestSetting
        {
            get
            {
                int CurrentSeason = Season;
                // Takes the first entry, in list order, whose Index is above the current season.
                // With indexes 1, 3, 5, season 0 selects 1 and season 3 selects 5. Season 5
                // matches none and falls back to the last entry.
                var setting = LocationSettings.HarvestSetting.Where(x => x.Index > CurrentSeason).FirstOrDefault();

                if (setting == null)
                {
                    setting = LocationSettings.HarvestSetting.LastOrDefault();
                }

                return setting;
            }
        }

        [JsonProperty("droneStates")]
        protected Dictionary<string, DroneState> mDroneStates { get; set; }

        [JsonIgnore]
        public Dictionary<string, DroneState> DroneStates
        {
            get
            {
                if (mDroneStates == null)
                {
                    mDroneStates = new Dictionary<string, DroneState>();
                }

                return mDroneStates;
            }
        }

        /// <summary>
        /// Drone states are keyed by the setting's ID and created through DependencyManager on
        /// first request.
        /// </summary>
        public DroneState GetDroneState(DroneSetting DroneSetting)
        {
            if (!DroneStates.ContainsKey(DroneSetting.ID))
            {
                DroneStates[DroneSetting.ID] = DependencyManager.Create<DroneState>();
            }

            return DroneStates[DroneSetting.ID];
        }

        /// <summary>
        /// Count per crate skin type. It starts empty when the save has no "crates" key.
        /// </summary>
        [JsonProperty("crates")]
        protected Dictionary<Settings.Elements.Crates.CrateSkinType, int> mCratesInventory { get; set; }
        [JsonIgnore]
        public Dictionary<Settings.Elements.Crates.CrateSkinType, int> CratesInventory
        {
            get
            {
                if (mCratesInventory == null)
                {
                    mCratesInventory = new Dictionary<Settings.Elements.Crates.CrateSkinType, int>();
                }
                return mCratesInventory;
            }
        }

        [JsonProperty("timeSpend")]
        public float TimeSpend { get; set; }

        [JsonProperty("timeSpendInGame")]
        public float TimeSpendInGame { get; set; }

        #region Subscription
        /// <summary>
        /// Subscription states keyed by the card setting's Key. They are reached only through
        /// GetSubscriptionState.
        /// </summary>
        [JsonProperty("subscriptions")]
        protected Dictionary<string, SubscriptionState> mSubscriptionStates { get; set; }
        [JsonIgnore]
        protected Dictionary<string, SubscriptionState> SubscriptionStates
        {
            get
            {
                if (mSubscriptionStates == null)
                {
                    mSubscriptionStates = new Dictionary<string, SubscriptionState>();
                }
                return mSubscriptionStates;
            }
        }


        [JsonProperty("_pendingCode")]
        protected ReactiveProperty<string> mPendingCode { get; set; }
        [JsonIgnore]
        public ReactiveProperty<string> PendingCode
        {
            get
            {
                if (mPendingCode == null)
                {
                    mPendingCode = new ReactiveProperty<string>();
                }

                return mPendingCode;
            }
        }

        public SubscriptionState GetSubscriptionState(SubscriptionCardSetting Setting)
        {
            if (!SubscriptionStates.ContainsKey(Setting.Key))
            {
                // A new state gets its Key and LocationID from the setting during creation. A
                // state that already exists is returned unchanged.
                SubscriptionStates[Setting.Key] = DependencyManager.Create<SubscriptionState>((Element) =>
                {
                    Element.Key = Setting.Key;
                    Element.LocationID = Setting.LocationID;
                });
            }

            return SubscriptionStates[Setting.Key];
        }
        #endregion

        /// <summary>
        /// Virtual and false here. IsTutorialActiveRx takes its starting value from it.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsTutorialActive { get { return false; } }

        [JsonIgnore]
        public  virtual ReactiveProperty<bool> IsTutorialActiveRx
        {
            get
            {
                if (mIsTutorialActiveRx == null)
                {
                    // A snapshot of IsTutorialActive at first access. This class never updates it
                    // afterwards.
                    mIsTutorialActiveRx = new ReactiveBool(IsTutorialActive);
                }
                return mIsTutorialActiveRx;
            }
        }
        [JsonIgnore]
        protected ReactiveProperty<bool> mIsTutorialActiveRx;

        /// <summary>
        /// These are filled by Zenject and are null until injection. JSON and Unity serialization
        /// both skip them.
        /// </summary>
        [Inject, JsonIgnore, NonSerialized] protected DependencyManager DependencyManager;
        [Inject, JsonIgnore, NonSerialized] protected GameSettingsManager GameSettingsManager;
        [Inject, JsonIgnore, NonSerialized] protected AchievementManager AchievementManager;
        [Inject, JsonIgnore, NonSerialized] protected StageManager StageManager;

        [Inject, JsonIgnore, NonSerialized] protected AnalyticsManager AnalyticsManager;
        [Inject, JsonIgnore, NonSerialized] protected DestinationEventManager DestinationEventManager;
        [Inject, JsonIgnore, NonSerialized] protected LocalizationManager LocalizationManager;
        [Inject, JsonIgnore, NonSerialized] protected ItemDecorationManager ItemDecorationManager;

        /// <summary>
        /// The purchase count is raised first for every card. Bundles then add each bundled card
        /// and send a single combined analytics event.
        /// </summary>
        public void AddGemCard(GlobalGemCardSetting CardSetting)
        {
            AddGemCardPurchaseCount(CardSetting);

            if (CardSetting.Booster.BoosterType == BoosterTypes.GemOfferBundle)
            {
                //Apply the Stats
                Dictionary<string, object> EventData = new Dictionary<string, object>();
                foreach (var bundledBoosterString in CardSetting.BundledBoosters)
                {
                    // Bundled cards are matched by Booster.ToString() against the gem cards of
                    // GameSettingsManager.CurrentLocationSettings, not this state's
                    // LocationSettings.
                    var boostSetting = GameSettingsManager.CurrentLocationSettings.GemCardSettingCollection.Find(gemCard => gemCard.Booster.ToString() == bundledBoosterString);
                    if (boostSetting != null)
                    {
                        // Each bundled card is added with false as the second argument. Its
                        // analytics data goes into the shared EventData through AddDictionary,
                        // together with the booster type followed by an underscore.
                        this.PlayerStateManager.AddCard(boostSetting, false, (data) => EventData.AddDictionary(data, boostSetting.Booster.BoosterType + "_", string.Empty));
                    }
                    else
                    {
                        // An unmatched bundled booster is logged and skipped, and the remaining
                        // ones are still added.
                        Diagnostics.LogError2("Failed to find bundled boost: " + bundledBoosterString);
                    }
                }

                var cardTitle = LocalizationManager.Resolve(CardSetting.Title);
                var cardText = LocalizationManager.Resolve(CardSetting.Text);

                EventData.AddDictionary(
                    new Dictionary<string, object>()
                    {
                        { "Title", cardTitle },
                        { "Description", cardText },
                        { "Price", CardSetting.Price.ToString(true) },
                        { "Icon", CardSetting.IconKey },
                    });

                // The event carries the bundle's localized title and text, price and icon, plus
                // the data collected from each bundled card.
                AnalyticsManager.SendEvent("GemOfferBundlePurchased", EventData);
            }
            else
            {
                this.PlayerStateManager.AddCard(CardSetting);
            }
        }
        #region Permanent Ads Removed
        /// <summary>
        /// Saved idle time, starting at 0 when absent.
        /// </summary>
        [JsonProperty("idleTime")]
        protected ReactiveProperty<double> mIdleTime { get; set; }
        [JsonIgnore]
        public ReactiveProperty<double> IdleTime
        {
            get
            {
                if (mIdleTime == null)
                {
                    mIdleTime = new ReactiveProperty<double>(0);
                }
                return mIdleTime;
            }
        }
        #endregion
    }
}
