/*
 * Describes one special offer read from JSON and serves as the in-app product for it. GiveRewards
 * marks the offer's persisted state as purchased and works out coin and cash amounts from the
 * offer's location state. It then grants each positive reward through PlayerStateManager and
 * reports the grants to analytics. OfferState finds the persisted SpecialOfferState matching Key
 * in that location, or creates and registers one, and caches it. OnPurchasedComplete notifies
 * SpecialOffersManager; when the purchase came from a popup in the game scene, it also shows a
 * toast and hides the popup. Services arrive through Construct after the object is created, and
 * every state-touching member depends on them.
 */
using MelleVel.Localization;
using Zenject;
using System.Linq;
using MelleVel.State;
using MelleVel.Settings;
using MelleVel.Assets;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Persisting;
using MelleVel.DataTypes;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Scenes.Game.Popups.SpecialOffer;
using MelleVel.IAP;
using MelleVel.Dependency;
using System.Collections.Generic;
using MelleVel.State.Elements;
using MelleVel.State.Helpers;
using UnityEngine;
using UnityEngine.Purchasing;
using Newtonsoft.Json;

namespace MelleVel.SpecialOffers
{
    public class SpecialOfferSetting : IAPProduct
    {
        [JsonProperty("locationID")]
        public string LocationID { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Optional. SkinID falls back to "OfferGenericSkin" when this is null or empty.
        /// </summary>
        [JsonProperty("skinID")]
        protected string mSkinID { get; set; }
        [JsonIgnore]
        public string SkinID { get { return string.IsNullOrEmpty(mSkinID) ? "OfferGenericSkin" : mSkinID; } }

        [JsonProperty("boostType")]
        public BoostIconTypes BoostIconType { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("djProfit")]
        public float DJProfit { get; set; }

        [JsonProperty("ledProfit")]
        public float LEDProfit { get; set; }

        /// <summary>
        /// Floor for the coin drop. MinimumCoins turns a missing value into 0 on first read and
        /// stores it back.
        /// </summary>
        [JsonProperty("minimumCoins")]
        protected Currency mMinimumCoins { get; set; }
        [JsonIgnore]
        public Currency MinimumCoins { get { if (mMinimumCoins == null) mMinimumCoins = 0; return mMinimumCoins; } }

        /// <summary>
        /// Passed to PredictIncomeBySeconds to size the coin drop. Zero or less disables the coin
        /// reward.
        /// </summary>
        [JsonProperty("coins")]
        public float Coins { get; set; }

        [JsonProperty("minimumCash")]
        protected Currency mMinimumCash { get; set; }
        [JsonIgnore]
        public Currency MinimumCash { get { if (mMinimumCash == null) mMinimumCash = 0; return mMinimumCash; } }

        /// <summary>
        /// Multiplies the location's CashStockpileFromBonus. Zero or less disables the cash reward.
        /// </summary>
        [JsonProperty("cash")]
        public float Cash { get; set; }

        [JsonProperty("timeSkip")]
        public long TimeSkip { get; set; }

        [JsonProperty("gems")]
        public int Gems { get; set; }

        [JsonProperty("jars")]
        public int Jars { get; set; }

        [JsonProperty("goldJars")]
        public int GoldJars { get; set; }

        [JsonProperty("goldBars")]
        public int GoldBars { get; set; }

        [JsonProperty("woodCrates")]
        public int WoodCrates { get; set; }

        [JsonProperty("bronzeCrates")]
        public int BronzeCrates { get; set; }

        [JsonProperty("silverCrates")]
        public int SilverCrates { get; set; }

        [JsonProperty("goldCrates")]
        public int GoldCrates { get; set; }

        [JsonProperty("strains")]
        protected string[] mStrains { get; set; }
        /// <summary>
        /// Strains is never null once read: a missing list becomes an empty array, which means no
        /// unlocks.
        /// </summary>
        [JsonIgnore]
        public string[] Strains { get { if (mStrains == null) mStrains = new string[] { }; return mStrains; } }

        [JsonProperty("showAfterPlot")]
        public int ShowAfterPlot { get; set; }

        [JsonProperty("offerLifeTime")]
        public float OfferLifeTime { get; set; }

        /// <summary>
        /// The JSON key cycleResetTime fills CoolDownTime.
        /// </summary>
        [JsonProperty("cycleResetTime")]
        public float CoolDownTime { get; set; }

        [JsonProperty("googleID")]
        public string GoogleID { get; set; }

        [JsonProperty("appleID")]
        public string AppleID { get; set; }

        [JsonProperty("defaultPrice")]
        public double DefaultPrice { get; set; }

        [JsonProperty("startTime")]
        public long StartTime { get; set; }

        [JsonProperty("endTime")]
        public long EndTime { get; set; }

        [JsonProperty("discount")]
        public float Discount { get; set; }
        /// <summary>
        /// Both times must be positive; setting only one of them does not make the offer time
        /// based.
        /// </summary>
        [JsonIgnore]
        public bool IsTimeBased { get { return StartTime > 0 && EndTime > 0; } }

        /// <summary>
        /// Returns the larger of the minimum (scaled by TotalCashBonusActual when positive) and the
        /// predicted income. Example: minimum 100 with bonus 2 gives a floor of 200; a prediction
        /// of 150 yields 200, while a prediction of 300 yields 300.
        /// </summary>
        public Currency CalculateCoinDrop()
        {
            if (Coins <= 0)
            {
                return 0;
            }

            Currency MaxIncome = MinimumCoins;
            if(LocationState.TotalCashBonusActual > 0)
            {
                MaxIncome *= LocationState.TotalCashBonusActual;
            }
            Currency PredictedIncome = PlayerStateManager.PredictIncomeBySeconds(LocationState, Coins, null, TimestepReason.Ticks, false, false);
            if (PredictedIncome > MaxIncome)
            {
                MaxIncome = PredictedIncome;
            }

            return MaxIncome;
        }

        /// <summary>
        /// Returns the larger of MinimumCash and CashStockpileFromBonus times Cash. Example:
        /// stockpile 50 and Cash 3 give 150, which beats a minimum of 100.
        /// </summary>
        public Currency CalculateCashDrop()
        {
            if (Cash <= 0)
            {
                return 0;
            }

            Currency MaxIncome = MinimumCash;
            Currency CashBonus = LocationState.CashStockpileFromBonus;
            Currency AddCashHours = CashBonus * (Currency)Cash;
            if (AddCashHours > MaxIncome)
            {
                MaxIncome = AddCashHours;
            }

            return MaxIncome;
        }

        public void GiveRewards()
        {
            // Reading OfferState creates and registers the state record if none exists, so the
            // purchased flag is always stored.
            OfferState.Purchased = true;

            //Give Rewards
            Currency CoinDrop = CalculateCoinDrop();
            Currency CashDrop = CalculateCashDrop();
            // Holds a key only for each reward actually granted, plus the identifying fields added
            // after the grants.
            Dictionary<string, object> AnalyticsRewards = new Dictionary<string, object>();
            if (DJProfit > 0)
            {
                // The same DJ value is applied to both the Music and Turntable boosts.
                LocationState.GetBoost(BoostTypes.Music).SetActiveBoostEffect(DJProfit);
                LocationState.GetBoost(BoostTypes.Turntable).SetActiveBoostEffect(DJProfit);
                AnalyticsRewards.Add("DJProfit", DJProfit);
            }
            if (LEDProfit > 0)
            {
                LocationState.GetBoost(BoostTypes.Lights).SetActiveBoostEffect(LEDProfit);
                AnalyticsRewards.Add("LEDProfit", LEDProfit);
            }
            if (CoinDrop > 0)
            {
                PlayerStateManager.AddMoney(CoinDrop, LocationState);
                AnalyticsRewards.Add("Coins", CoinDrop);
            }
            if (CashDrop > 0)
            {
                PlayerStateManager.AddSeeds(CashDrop, LocationState, true);
                AnalyticsRewards.Add("Cash", CashDrop);
            }
            if (Gems > 0)
            {
                PlayerStateManager.AddGems((long)Gems, true, true);
                AnalyticsRewards.Add("Gems", Gems);
            }
            if (Jars > 0)
            {
                PlayerStateManager.AddJar(Jars, LocationState);
                AnalyticsRewards.Add("Jars", Jars);
            }
            if (GoldJars > 0)
            {
                PlayerStateManager.AddGoldJar(GoldJars, LocationState);
                AnalyticsRewards.Add("GoldJars", GoldJars);
            }
            if (GoldBars > 0)
            {
                PlayerStateManager.AddMetacurrency(GoldBars);
                AnalyticsRewards.Add("GoldBars", GoldBars);
            }
            if (WoodCrates > 0)
            {
                PlayerStateManager.AddCrates(CrateSkinType.Wood, WoodCrates, LocationState);
                AnalyticsRewards.Add("WoodCrates", WoodCrates);
            }
            if (BronzeCrates > 0)
            {
                PlayerStateManager.AddCrates(CrateSkinType.Bronze, BronzeCrates, LocationState);
                AnalyticsRewards.Add("BronzeCrates", BronzeCrates);
            }
            if (SilverCrates > 0)
            {
                PlayerStateManager.AddCrates(CrateSkinType.Silver, SilverCrates, LocationState);
                AnalyticsRewards.Add("SilverCrates", SilverCrates);
            }
            if (GoldCrates > 0)
            {
                PlayerStateManager.AddCrates(CrateSkinType.Gold, GoldCrates, LocationState);
                AnalyticsRewards.Add("GoldCrates", GoldCrates);
            }
            if(Strains.Length > 0)
            {
                // Each listed strain is unlocked by its id and tagged as coming from a special
                // offer. Analytics gets the ids as one comma-joined string.
                foreach(string strain in Strains)
                {
                    LocationState.UnlockBusiness(strain, UnlockedBusinessFrom.SpecialOffer);
                }
                AnalyticsRewards.Add("Strains", string.Join(", ", Strains));
            }
            if(TimeSkip > 0)
            {
                PlayerStateManager.AddSeconds(TimeSkip, TimestepReason.Boost, LocationState);
                AnalyticsRewards.Add("TimeSkip", TimeSkip);
            }

            // Added on every purchase, whatever rewards were granted.
            AnalyticsRewards.Add("OfferID", Key);
            AnalyticsRewards.Add("LocationID", LocationID);
            AnalyticsRewards.Add("DisplayTimes", OfferState.DisplayTimes);
            AnalyticsRewards.Add("Price", IAPManager.GetPrice(this));
            AnalyticsRewards.Add("ProductID", IAPManager.GetActiveID(this));
            AnalyticsManager.OnSpecialOfferPurchased(AnalyticsRewards);
        }

        [JsonIgnore]
        protected SpecialOfferState mOfferState { get; set; }
        [JsonIgnore]
        public SpecialOfferState OfferState
        {
            get
            {
                if (mOfferState == null)
                {
                    // Matches by Key only within this offer's location. If several states share a
                    // key, the first one wins.
                    IEnumerable<SpecialOfferState> Result = LocationState.SpecialOfferStates.SpecialOfferState.Where(x => x.Key == Key);
                    if (Result.Any())
                    {
                        mOfferState = Result.FirstOrDefault();
                    }
                    else
                    {
                        // The new state is added to the location's list so later lookups find it;
                        // the cache then skips the search.
                        mOfferState = DependencyManager.Create<SpecialOfferState>();
                        mOfferState.Key = Key;
                        mOfferState.LocationID = LocationID;
                        LocationState.SpecialOfferStates.SpecialOfferState.Add(mOfferState);
                    }
                }
                return mOfferState;
            }
        }

        [JsonIgnore]
        protected GrowLocationState LocationState { get { return PlayerStateManager.GetLocationState(LocationID); } }

        [JsonIgnore]
        protected LocationGameSettings LocationSetting { get { return GameSettingsManager.GetLocationSetting(LocationID); } }

        [JsonIgnore]
        public ProductType ProductType { get { return ProductType.Consumable; } }

        [JsonIgnore]
        public string DefaultDescription { get { return Description; } }

        [JsonIgnore]
        public string DefaultTitle { get { return Title; } }

        /// <summary>
        /// Dollar sign plus the price with two decimals in the current culture's number format,
        /// e.g. 4.99 becomes "$4.99".
        /// </summary>
        [JsonIgnore]
        public string DefaultPriceString { get { return ("$" + DefaultPrice.ToString("n2")); } }

        [JsonIgnore]
        public string UniqueID { get { return LocationID; } }

        public void OnPurchasedComplete(object State, IReceiptValidationResponse PurchaseInfo)
        {
            SpecialOffersManager.OfferPurchased(this);

            // The toast appears only when the caller passed a SpecialOfferPopup and the game scene
            // is active. Otherwise only the manager is notified.
            if (State is SpecialOfferPopup && StageManager.ActiveScene is GameScene)
            {
                SpecialOfferPopup SpecialOfferPopup = State as SpecialOfferPopup;
                GameScene GameScene = StageManager.ActiveScene as GameScene;
                // The localized template's {offer-title} placeholder is replaced with the raw
                // Title.
                string BoughtText = LocalizationManager.Resolve("[#Popups.SpecialOffer.Notification.Bought]");
                BoughtText = BoughtText.Replace("{offer-title}", Title);
                // Uses the default icon unless the popup's active component supplies one.
                Sprite Icon = AssetResources.DefaultSpecialOfferIcon;
                if (SpecialOfferPopup != null && SpecialOfferPopup.ActiveComponent != null && SpecialOfferPopup.ActiveComponent.Icon != null)
                {
                    Icon = SpecialOfferPopup.ActiveComponent.Icon;
                }
                GameScene.ShowLevelUpToast(Icon, BoughtText);
                if(SpecialOfferPopup != null)
                {
                    SpecialOfferPopup.ManualHide();
                }
            }
        }

        public void OnPurchasedFailed(PurchaseFailureReason FailureReason)
        {

        }

        public SpecialOfferSetting()
        {
        }

        /// <summary>
        /// Called by Zenject injection. Reward, state and purchase members need these services set
        /// before use.
        /// </summary>
        [Inject]
        public void Construct(SpecialOffersManager specialOffersManager, LocalizationManager localizationManager, GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, DependencyManager dependencyManager, AssetResources assetResources, StageManager stageManager, IAPManager iAPManager, AnalyticsManager analyticsManager)
        {
            SpecialOffersManager = specialOffersManager;
            LocalizationManager = localizationManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            DependencyManager = dependencyManager;
            AssetResources = assetResources;
            StageManager = stageManager;
            IAPManager = iAPManager;
            AnalyticsManager = analyticsManager;
        }

        /// <summary>
        /// Marked as non-serialized and ignored by JSON, so injected services stay out of the
        /// offer's saved and loaded data.
        /// </summary>
        [System.NonSerialized][JsonIgnore] protected SpecialOffersManager SpecialOffersManager;
        [System.NonSerialized][JsonIgnore] protected LocalizationManager LocalizationManager;
        [System.NonSerialized][JsonIgnore] protected GameSettingsManager GameSettingsManager;
        [System.NonSerialized][JsonIgnore] protected PlayerStateManager PlayerStateManager;
        [System.NonSerialized][JsonIgnore] protected DependencyManager DependencyManager;
        [System.NonSerialized][JsonIgnore] protected StageManager StageManager;
        [System.NonSerialized][JsonIgnore] protected IAPManager IAPManager;
        [System.NonSerialized][JsonIgnore] protected AssetResources AssetResources;
        [System.NonSerialized][JsonIgnore] protected AnalyticsManager AnalyticsManager;
    }
}
