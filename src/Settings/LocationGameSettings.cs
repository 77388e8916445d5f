/*
 * Holds one location's settings as deserialized from JSON by Newtonsoft, and fills gaps at read
 * time so callers never get a null collection. Each list-valued JSON member is a protected
 * property paired with a public getter that creates and stores an empty list when none was loaded.
 * Harvest and drone settings are instead built from the location's DefaultSettings when the JSON
 * has none. Defaults, boost parameters, generated drones and currency names all go through the
 * injected managers, so an instance must be injected after deserialization before those members
 * are read. Currency names are resolved through localization once per key and then cached on the
 * instance.
 */
using System;
using System.Collections.Generic;
using MelleVel.Collections;
using MelleVel.DailyRewards.Settings;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Boost;
using MelleVel.Settings.Elements.Cards;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.Settings.Elements.Cards.IAP;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.SpecialOffers;
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

namespace MelleVel.Settings
{
    public class LocationGameSettings
    {
        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        /// <summary>
        /// A public field rather than a property. When it is null, the HarvestSetting getter stores
        /// a generated default here, so that entry is serialized under "harvests" from then on.
        /// </summary>
        [JsonProperty("harvests")]
        public LocationHarvestSetting[] mLocationHarvestSetting;

        [JsonProperty("plots")]
        public PlotSettingCollection Plots { get; set; }

        /// <summary>
        /// Protected, but Newtonsoft still reads and writes it because of the JsonProperty
        /// attribute. PlotUpgrades is the public way in.
        /// </summary>
        [JsonProperty("plotUpgrades")]
        protected List<PlotUpgradeSetting> mPlotUpgrades { get; set; }

        [JsonIgnore]
        public List<PlotUpgradeSetting> PlotUpgrades
        {
            get
            {
                // A missing or null JSON value leaves this null. Storing the new empty list means
                // items added through PlotUpgrades stay on this instance and are written back
                // under the same key.
                if (mPlotUpgrades == null)
                {
                    mPlotUpgrades = new List<PlotUpgradeSetting>();
                }
                return mPlotUpgrades;
            }
        }

        [JsonProperty("businesses")]
        public BusinessSettingCollection Businesses { get; set; }

        [JsonProperty("moneyCardSettingCollection")]
        protected BaseListCollection<GlobalMoneyCardSetting> mCoinCards { get; set; }

        [JsonIgnore]
        public BaseListCollection<GlobalMoneyCardSetting> CoinCards
        {
            get
            {
                if (mCoinCards == null)
                {
                    mCoinCards = new BaseListCollection<GlobalMoneyCardSetting>();
                }
                return mCoinCards;
            }
        }

        [JsonProperty("seedCardSettingCollection")]
        protected BaseListCollection<GlobalSeedCardSetting> mCashCards { get; set; }

        [JsonIgnore]
        public BaseListCollection<GlobalSeedCardSetting> CashCards
        {
            get
            {
                if (mCashCards == null)
                {
                    mCashCards = new BaseListCollection<GlobalSeedCardSetting>();
                }
                return mCashCards;
            }
        }

        [JsonProperty("plotGoldBarCards")]
        protected BaseListCollection<GlobalGoldBarCardSetting> mGoldBarCards { get; set; }

        [JsonIgnore]
        public BaseListCollection<GlobalGoldBarCardSetting> GoldBarCards
        {
            get
            {
                if (mGoldBarCards == null)
                {
                    mGoldBarCards = new BaseListCollection<GlobalGoldBarCardSetting>();
                }
                return mGoldBarCards;
            }
        }

        [JsonProperty("gemCardSettings")]
        protected List<GlobalGemCardSetting> mGemCardSettingCollection { get; set; }

        [JsonIgnore]
        public List<GlobalGemCardSetting> GemCardSettingCollection
        {
            get
            {
                if (mGemCardSettingCollection == null)
                {
                    mGemCardSettingCollection = new List<GlobalGemCardSetting>();
                }
                return mGemCardSettingCollection;
            }
        }

        [JsonProperty("iapCardSettings")]
        protected List<IAPOverrideGemCardSetting> mIAPCardSettingCollection{get;set;}
        [JsonIgnore]
        public List<IAPOverrideGemCardSetting> IAPCardSettingCollection{
            get{
                // Same lazy-empty behaviour as the other getters, written with ??: an existing
                // list is reused, otherwise a new empty one is stored before it is returned.
                var value = mIAPCardSettingCollection ?? new List<IAPOverrideGemCardSetting>();
                mIAPCardSettingCollection = value;
                return value;
            }
        }

        [JsonProperty("harvestBonusCardSettings")]
        protected List<HarvestBonusCardSetting> mHarvestBonusCardSetting { get; set; }

        [JsonIgnore]
        public List<HarvestBonusCardSetting> HarvestBonusCardSetting
        {
            get
            {
                if (mHarvestBonusCardSetting == null)
                {
                    mHarvestBonusCardSetting = new List<HarvestBonusCardSetting>();
                }
                return mHarvestBonusCardSetting;
            }
        }
        [JsonProperty("dailyRewards")]
        protected List<DailyRewardSetting> mDailyRewards { get; set; }

        [JsonIgnore]
        public List<DailyRewardSetting> DailyRewards
        {
            get
            {
                if (mDailyRewards == null)
                {
                    mDailyRewards = new List<DailyRewardSetting>();
                }
                return mDailyRewards;
            }
        }

        [JsonProperty("jarStore")]
        protected List<JarStoreItem> mJarStore { get; set; }
        [JsonIgnore]
        public List<JarStoreItem> JarStore
        {
            get
            {
                if (mJarStore == null)
                {
                    mJarStore = new List<JarStoreItem>();
                }
                return mJarStore;
            }
        }

        [JsonProperty("defaults")]
        protected List<LocationDefaultOverride> mDefaultsOverrides { get; set; }

        [JsonIgnore]
        public List<LocationDefaultOverride> DefaultsOverrides
        {
            get
            {
                if (mDefaultsOverrides == null)
                {
                    mDefaultsOverrides = new List<LocationDefaultOverride>();
                }
                return mDefaultsOverrides;
            }
        }

        [JsonProperty("specialOffers")]
        protected List<SpecialOfferSetting> mSpecialOffers { get; set; }
        [JsonIgnore]
        public List<SpecialOfferSetting> SpecialOffers
        {
            get
            {
                if (mSpecialOffers == null)
                {
                    mSpecialOffers = new List<SpecialOfferSetting>();
                }
                return mSpecialOffers;
            }
        }
        [JsonIgnore]
        public DefaultSettings Defaults
        {
            get
            {
                // Not cached: each access asks GameSettingsManager for the defaults of LocationId.
                // Callers that read several values in a row, such as GetBoostParameters, repeat
                // the lookup each time.
                return GameSettingsManager.GetLocationDefaults(LocationId);
            }
        }

        /// <summary>
        /// Cache of resolved currency names keyed by the unexpanded template, with {Location} still
        /// in it. Excluded from JSON.
        /// </summary>
        [JsonIgnore]
        protected Dictionary<string, string> mCurrencyNames { get; set; }
        [JsonIgnore]
        protected Dictionary<string, string> CurrencyNames
        {
            get
            {
                if (mCurrencyNames == null)
                {
                    mCurrencyNames = new Dictionary<string, string>();
                }
                return mCurrencyNames;
            }
        }

        /// <summary>
        /// Looks up Key in the cache first. On a miss it replaces {Location} with LocationId, or
        /// with nothing when LocationId is "Default", resolves the result through
        /// LocalizationManager and stores it under the original Key. Example: with LocationId
        /// "Farm", "[#Names.Currency.{Location}Cash.1]" becomes "[#Names.Currency.FarmCash.1]"
        /// before resolving; with "Default" it becomes "[#Names.Currency.Cash.1]".
        /// </summary>
        protected string GetCurrencyName(string Key)
        {
            if (CurrencyNames.ContainsKey(Key))
            {
                return CurrencyNames[Key];
            }
            var name = LocalizationManager.Resolve(Key.Replace("{Location}", LocationId == "Default" ? string.Empty : LocationId));
            // Because the cache key is the template, each name is resolved once per instance. A
            // later change to LocationId does not refresh names already cached.
            CurrencyNames[Key] = name;
            return name;
        }

        /// <summary>
        /// Cash and coin names vary by location through the {Location} placeholder. The credit and
        /// gem (Diamond) names below use fixed keys shared by every location.
        /// </summary>
        [JsonIgnore]
        public virtual string CashOneName
        {
            get
            {
                return GetCurrencyName("[#Names.Currency.{Location}Cash.1]");
            }
        }
        [JsonIgnore]
        public virtual string CashManyName
        {
            get
            {
                return GetCurrencyName("[#Names.Currency.{Location}Cash.Many]");
            }
        }
        [JsonIgnore]
        public virtual string CoinOneName
        {
            get
            {
                return GetCurrencyName("[#Names.Currency.{Location}Coin.1]");
            }
        }
        [JsonIgnore]
        public virtual string CoinManyName
        {
            get
            {
                return GetCurrencyName("[#Names.Currency.{Location}Coin.Many]");
            }
        }

        [JsonIgnore]
        public virtual string CreditOneName
        {
            get
            {
                return GetCurrencyName("[#Names.Currency.Credit.1]");
            }
        }
        [JsonIgnore]
        public virtual string CreditManyName
        {
            get
            {
                return GetCurrencyName("[#Names.Currency.Credit.Many]");
            }
        }

        [JsonIgnore]
        public virtual string GemOneName
        {
            get
            {
                return GetCurrencyName("[#Names.Currency.Diamond.1]");
            }
        }
        [JsonIgnore]
        public virtual string GemManyName
        {
            get
            {
                return GetCurrencyName("[#Names.Currency.Diamond.Many]");
            }
        }

        [JsonIgnore]
        public LocationHarvestSetting[] HarvestSetting
        {
            get
            {
                // Runs only when the JSON had no harvests. It builds a single entry with Index 1
                // from the location defaults: a free harvest, an ad-based timed harvest, both
                // prices zero, HarvestPlot from MarketAvailableAfterPlot and Timer from
                // MarketOpenIn.
                if (mLocationHarvestSetting == null)
                {
                    // Fetched once into a local because every Defaults access repeats the lookup.
                    var defaults = Defaults;
                    mLocationHarvestSetting = new LocationHarvestSetting[]
                    {
                        new LocationHarvestSetting
                        {
                            LocationID = LocationId,
                            Index = 1,
                            HarvestConstant = defaults.HarvestConstant,
                            HarvestDivisor = defaults.HarvestDivisor,
                            HarvestPower = defaults.HarvestPower,
                            HarvestPlot = defaults.MarketAvailableAfterPlot,
                            HarvestType = HarvestTypes.Free,
                            TimedHarvestType= HarvestTypes.Ads,
                            Timer = defaults.MarketOpenIn,
                            HarvestPrice = 0,
                            TimedHarvestPrice = 0
                        }
                    };
                }
                return mLocationHarvestSetting;
            }
        }

        /// <summary>
        /// These four are filled by Zenject and kept out of serialization, so they are null on a
        /// freshly deserialized instance until injection runs. Defaults, currency names,
        /// OverrideRequiresUnlock and DroneSettings all depend on them.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected DependencyManager DependencyManager;
        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected GameSettingsManager GameSettingsManager;
        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected PlayerStateManager PlayerStateManager;
        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected LocalizationManager LocalizationManager;

        /// <summary>
        /// Mutates and returns the same BusinessSetting. RequiresUnlock is replaced by
        /// OverrideRequiresUnlockValue only when all of these hold: the player's StartVersion is
        /// known, the override value and version string are both set, the parsed version is not
        /// default, and StartVersion is at or above it. Example: override version "2.3" with a
        /// player who started on 2.4 applies the override, while one who started on 2.2 keeps the
        /// original flag.
        /// </summary>
        public BusinessSetting OverrideRequiresUnlock(BusinessSetting businessSetting)
        {
            // default(Version) is null because Version is a class, so this checks that a start
            // version was recorded.
            if (PlayerStateManager.StartVersion != default(Version))
            {
                if (businessSetting.OverrideRequiresUnlockValue.HasValue && !string.IsNullOrEmpty(businessSetting.OverrideRequiresUnlockVersion))
                {
                    // A parse result equal to default(Version) skips the override.
                    var overrideFromVersion = businessSetting.OverrideRequiresUnlockVersion.TryParseVersion();
                    if (overrideFromVersion != default(Version) && PlayerStateManager.StartVersion >= overrideFromVersion)
                    {
                        businessSetting.RequiresUnlock = businessSetting.OverrideRequiresUnlockValue.Value;
                    }
                }
            }
            return businessSetting;
        }

        /// <summary>
        /// Starts from a neutral result: zero time, multiplier 1 and no booster type. That result
        /// is returned unchanged for any BoostTypes value not listed below. Each listed case copies
        /// the matching time, profit multiplier and booster type from the location defaults.
        /// </summary>
        public BoostParameters GetBoostParameters(BoostTypes boostType)
        {
            var result = new BoostParameters
            {
                BoostTime = 0,
                BoostEffect = 1,
                BoostType = BoosterTypes.None
            };
            switch (boostType)
            {
                case BoostTypes.Music:
                    result.BoostTime = Defaults.MusicBoostTime;
                    result.BoostEffect = Defaults.MusicBoostProfitMultiplier;
                    result.SetBoostType(Defaults.MusicBoostType);
                    break;
                case BoostTypes.Lights:
                    result.BoostTime = Defaults.LightBoostTime;
                    result.BoostEffect = Defaults.LightsBoostProfitMultiplier;
                    result.SetBoostType(Defaults.LightBoostType);
                    break;
                case BoostTypes.Friends:
                    result.BoostTime = Defaults.FriendsBoostTime;
                    result.BoostEffect = Defaults.FriendsPerBoostMultiplier;
                    result.SetBoostType(Defaults.FriendsBoostType);
                    break;
                case BoostTypes.AppOnboard:
                    result.BoostTime = Defaults.AppOnboardBoostTime;
                    result.BoostEffect = Defaults.AppOnboardBoostProfitMultiplier;
                    result.SetBoostType(Defaults.AppOnboardBoostType);
                    break;
                case BoostTypes.Turntable:
                    result.BoostTime = Defaults.TurntableBoostTime;
                    result.BoostEffect = Defaults.TurntableBoostProfitMultiplier;
                    result.SetBoostType(Defaults.TurntableBoostType);
                    break;
            }
            return result;
        }

        [JsonProperty("drones")]
        protected List<MelleVel.Scenes.Game.Elements.Doopers.Settings.DroneSetting> mDroneSettings{get;set;}
        [JsonIgnore]
        public List<MelleVel.Scenes.Game.Elements.Doopers.Settings.DroneSetting> DroneSettings{
            get{
                // With no drones in the JSON, one drone is created through
                // DependencyManager.Create and configured in the callback. It gets the default
                // drone ID, is available from plot 0 and has a single coin reward.
                if (mDroneSettings == null){
                    mDroneSettings = new List<Scenes.Game.Elements.Doopers.Settings.DroneSetting>{
                        DependencyManager.Create<MelleVel.Scenes.Game.Elements.Doopers.Settings.DroneSetting>(e=>{
                            e.LocationID = LocationId;
                            e.ID=MelleVel.Scenes.Game.Elements.Doopers.Drone.DefaultDroneID;
                            e.AfterPlot=0;
                            // Float defaults are rounded with Mathf.RoundToInt, which sends halves
                            // to the even neighbour: 2.5 becomes 2 and 3.5 becomes 4.
                            e.MinDelay=Mathf.RoundToInt(Defaults.DroneMinWaitDelay);
                            e.MaxDelay=Mathf.RoundToInt(Defaults.DroneMaxWaitDelay);
                            e.Rewards=new List<MelleVel.Scenes.Game.Elements.Doopers.Settings.DroneRewardSetting>{
                                new MelleVel.Scenes.Game.Elements.Doopers.Settings.DroneRewardSetting{
                                    RewardType=MelleVel.Settings.Elements.RewardType.Coins,
                                    MinLevel=0,
                                    MinReward=Mathf.RoundToInt(Defaults.DroneIncomeTimeMin),
                                    MaxReward=Mathf.RoundToInt(Defaults.DroneIncomeTimeMax),
                                    Default=(MelleVel.DataTypes.Currency)Defaults.DroneIncomeMin
                                }
                            };
                        })
                    };
                }
                return mDroneSettings;
            }
        }
        [JsonProperty("subscriptions")]
        protected List<SubscriptionCardSetting> mSubscriptionSettings{get;set;}
        [JsonIgnore]
        public List<SubscriptionCardSetting> SubscriptionSettings{
            get{
                if (mSubscriptionSettings == null){
                    mSubscriptionSettings = new List<SubscriptionCardSetting>();
                }
                return mSubscriptionSettings;
            }
        }
    }
}
