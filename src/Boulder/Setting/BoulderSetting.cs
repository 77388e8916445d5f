/*
 * Describes one boulder as loaded from JSON: IDs, title, cash and coin prices per user group, gem
 * price, store IDs, default price, cool-down and speed-up card tiers. Cash and Coins read the
 * injected PlayerStateManager and return the JSON field that matches the player's UserGroup, A to
 * D. The class also serves as the boulder's non-consumable IAP product, keyed by BoulderID, and
 * unlocks the boulder through BoulderManager when a purchase completes. BoulderSpeedupCardSetting
 * describes one speed-up price tier, which BoulderState picks by the time left on the cool-down.
 */
using MelleVel.Boulder;
using MelleVel.Boulder.Popups;
using MelleVel.Boulder.State;
using MelleVel.DataTypes;
using MelleVel.IAP;
using MelleVel.Location.Setting;
using MelleVel.State;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;

namespace MelleVel.Boulder.Setting
{
    public class BoulderSetting : BaseSkinnedLocationSetting<BoulderSkin>, IAPProduct
    {
        // Editor
        [JsonProperty("boulderID")]
        public string BoulderID { get; set; }

        /// <summary>
        /// The base location setting's ID is the BoulderID.
        /// </summary>
        [JsonIgnore]
        public override string ID => BoulderID;

        // Editor
        [JsonProperty("title")]
        public string Title { get; set; }

        // Editor
        [JsonProperty("cash_A")]
        protected Currency mCash_A { get; set; }

        // Editor
        [JsonProperty("cash_B")]
        protected Currency mCash_B { get; set; }

        // Editor
        [JsonProperty("cash_C")]
        protected Currency mCash_C { get; set; }

        // Editor
        [JsonProperty("cash_D")]
        protected Currency mCash_D { get; set; }

        /// <summary>
        /// Container
        /// </summary>
        [JsonIgnore]
        public Currency Cash
        {
            get
            {
                // Starts at zero, so a UserGroup outside A to D, or null, yields a price of 0. The
                // unlock popup then hides the cash button.
                var Cash = (Currency)0;

                // Needs the injected PlayerStateManager. JSON deserialization alone leaves that
                // field unset because it is ignored.
                switch (PlayerStateManager.State.UserGroup)
                {
                    case "A":
                        Cash = this.mCash_A;
                        break;
                    case "B":
                        Cash = this.mCash_B;
                        break;
                    case "C":
                        Cash = this.mCash_C;
                        break;
                    case "D":
                        Cash = this.mCash_D;
                        break;
                }

                return Cash;
            }
        }

        // Editor
        [JsonProperty("gems")]
        public int Gems { get; set; }

        // Editor
        [JsonProperty("price")]
        public double DefaultPrice { get; set; }

        // Editor
        [JsonProperty("googleID")]
        public string GoogleID { get; set; }

        // Editor
        [JsonProperty("appleID")]
        public string AppleID { get; set; }

        // Editor
        [JsonProperty("comingSoon")]
        public bool ComingSoon { get; set; }

        /// <summary>
        /// Container
        /// </summary>
        [JsonIgnore]
        public override int AssetBundlePriorty => 25;

        // Editor
        [JsonProperty("coins_A")]
        protected Currency mCoins_A { get; set; }

        // Editor
        [JsonProperty("coins_B")]
        protected Currency mCoins_B { get; set; }

        // Editor
        [JsonProperty("coins_C")]
        protected Currency mCoins_C { get; set; }

        // Editor
        [JsonProperty("coins_D")]
        protected Currency mCoins_D { get; set; }

        [JsonIgnore]
        public Currency Coins
        {
            get
            {
                // Same rule as Cash: any group other than A to D gives 0, which hides the coin
                // button.
                var Coins = (Currency)0;

                switch(PlayerStateManager.State.UserGroup)
                {
                    case "A":
                        Coins = this.mCoins_A;
                        break;
                    case "B":
                        Coins = this.mCoins_B;
                        break;
                    case "C":
                        Coins = this.mCoins_C;
                        break;
                    case "D":
                        Coins = this.mCoins_D;
                        break;
                }

                return Coins;
            }
        }

        // Editor
        [JsonProperty("unlockCoolDownTime")]
        public double UnlockCoolDownTime { get; set; }

        // Editor
        [JsonProperty("speedUpCardSettings")]
        protected List<BoulderSpeedupCardSetting> mSpeedUpCardSettings { get; set; }

        [JsonIgnore]
        public List<BoulderSpeedupCardSetting> SpeedUpCardSettings
        {
            get
            {
                // Creates an empty list when the JSON had no speedUpCardSettings, so callers never
                // get null. The same list is returned on later reads.
                if (this.mSpeedUpCardSettings == null)
                {
                    this.mSpeedUpCardSettings = new List<BoulderSpeedupCardSetting>();
                }

                return this.mSpeedUpCardSettings;
            }
        }

        // Container
        [System.NonSerialized]
        [JsonIgnore]
        [Inject]
        protected PlayerStateManager PlayerStateManager;

        [JsonIgnore]
        public BoulderState BoulderState => PlayerStateManager.State.BoulderState.GetBoulderStateByID(BoulderID);

        [JsonIgnore]
        public bool HasPlayerJoined => BoulderState != null;

        // Container
        [System.NonSerialized]
        [JsonIgnore]
        [Inject]
        protected BoulderManager BoulderManager;

        /// <summary>
        /// Non-consumable, so the product is bought once.
        /// </summary>
        [JsonIgnore]
        public ProductType ProductType { get => ProductType.NonConsumable; }

        [JsonIgnore]
        public string DefaultDescription { get => Title; }

        [JsonIgnore]
        public string DefaultTitle { get => Title; }

        /// <summary>
        /// Formats DefaultPrice with two decimals and group separators. Under a culture that uses a
        /// period, 4.5 becomes "$4.50".
        /// </summary>
        [JsonIgnore]
        public string DefaultPriceString { get => "$" + DefaultPrice.ToString("n2"); }

        /// <summary>
        /// The IAP identity is the BoulderID, the same value used for ID.
        /// </summary>
        [JsonIgnore]
        public string UniqueID { get => BoulderID; }

        [System.NonSerialized]
        [Inject]
        [JsonIgnore]
        protected IAPManager IAPManager;

        [JsonIgnore]
        public bool UnlockableWithIAP
        {
            get 
            {
                // Depends on the injected IAPManager. The unlock popup uses this value to show or
                // hide the IAP button and its price.
                return this.IAPManager.IsValidIAP(this);
            }
        }

        public void OnPurchasedComplete(object State, IReceiptValidationResponse Info)
        {
            // Unlocks with the IAP purchase method. The State and Info arguments are not read.
            BoulderManager.UnlockBoulder(this, BoulderPurchaseMethod.IAP);
        }

        public void OnPurchasedFailed(PurchaseFailureReason FailureReason)
        {

        }
    }

    // Editor
    // Container
    public class BoulderSpeedupCardSetting
    {
        // Editor
        [JsonProperty("boulderID")]
        public string BoulderID { get; set; }

        // Editor
        [JsonProperty("timeLeftRangeMin")]
        public double TimeLeftRangeMin { get; set; }

        // Editor
        [JsonProperty("timeLeftRangeMax")]
        public double TimeLeftRangeMax { get; set; }

        // Editor
        [JsonProperty("skipInterval")]
        public double SkipInterval { get; set; }

        // Editor
        [JsonProperty("gems")]
        public double Gems { get; set; }

        // Editor
        [JsonProperty("isFixedValue")]
        public bool IsFixedValue { get; set; }
    }
}
