using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Extensions;
using MelleVel.IAP;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Persisting;
using MelleVel.RemoteAssets;
using MelleVel.Sound;
using MelleVel.State;
using MelleVel.Subscription;
using MelleVel.Subscription.States;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;

namespace MelleVel.Settings.Elements.Cards.Subscription
{
    /// <summary>
    /// A subscription product read from JSON. The injected services are filled in later, so members
    /// that use them fail if they are read before injection.
    /// </summary>
    public class SubscriptionCardSetting : IAPProduct
    {
        [JsonIgnore]
        protected SubscriptionSkinLoader mSkinLoader;

        [NonSerialized, Inject, JsonIgnore]
        protected MelleVel.Subscription.SubscriptionManager SubscriptionManager;

        [NonSerialized, Inject, JsonIgnore]
        protected GameSettingsManager GameSettingsManager;

        [NonSerialized, Inject, JsonIgnore]
        protected PlayerStateManager PlayerStateManager;

        [NonSerialized, Inject, JsonIgnore]
        protected MelleVel.Scenes.StageManager StageManager;

        [NonSerialized, Inject, JsonIgnore]
        protected SoundManager SoundManager;

        [NonSerialized, Inject, JsonIgnore]
        protected IAPManager IAPManager;

        #region Definitions
        [JsonProperty("locationID")]
        public string LocationID { get; set; }

        /// <summary>
        /// Custom Key to identificate the iAP product in Promo Subscription.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// ID of skin will be loaded on this product.
        /// </summary>
        [JsonProperty("skinID")]
        public string SkinID { get; set; }

        /// <summary>
        /// Default IAP price.
        /// </summary>
        [JsonProperty("IAPPrice")]
        public double DefaultPrice { get; set; }

        /// <summary>
        /// Amount of Gems given to the player.
        /// </summary>
        [JsonProperty("gems")]
        public double Gems { get; set; }

        /// <summary>
        /// Amount of jars given to the player.
        /// </summary>
        [JsonProperty("goldJars")]
        public double GoldJars { get; set; }

        /// <summary>
        /// Make sure you have the override settings in Global Rules and also active in the grow.
        /// </summary>
        [JsonProperty("profitMultiplier")]
        public double ProfitMultiplier { get; set; }

        /// <summary>
        /// Make sure you have the override settings in Global Rules and also active in the grow.
        /// </summary>
        [JsonProperty("idleIncomeMultiplier")]
        public float IdleIncomeMultiplier { get; set; }

        /// <summary>
        /// Make sure you have the override settings in Global Rules and also active in the grow.
        /// </summary>
        [JsonProperty("rewardCooldownTimer")]
        public double RewardCooldownTimer { get; set; }

        /// <summary>
        /// Google ID defined during Purchase. This is also used in GooglePlay Subscription Management.
        /// </summary>
        [JsonProperty("googleID")]
        public string GoogleID { get; set; }

        /// <summary>
        /// Apple ID defined during Purchase.
        /// </summary>
        [JsonProperty("appleID")]
        public string AppleID { get; set; }

        /// <summary>
        /// IDs of the unlocked decorations.
        /// Make sure you have the override settings in Global Rules and also active in the grow.
        /// </summary>
        [JsonProperty("bundledDecorations")]
        protected string[] _mBundledDecorations { get; set; }
        [JsonIgnore]
        public ItemDecorationSetting[] mBundledDecorations { get; set; }
        [JsonIgnore]
        public ItemDecorationSetting[] BundledDecorations
        {
            get
            {
                // The decoration lookup runs once on first read and is cached, so later changes to
                // the decoration settings are not picked up.
                if (mBundledDecorations == null)
                    mBundledDecorations = GameSettingsManager.Setting.ItemDecorationsSetting.Where(x => _mBundledDecorations.Contains(x.ItemID)).ToArray();
                return mBundledDecorations;
            }
        }

        /// <summary>
        /// Product IAP type. Always auto-renewening.
        /// </summary>
        /// <returns>The product type.</returns>
        [JsonIgnore]
        public ProductType ProductType { get { return ProductType.Subscription; } }

        /// <summary>
        /// Default description of iAP product.
        /// IAP system maybe will need some time to produce, in that case it's better to set default. 
        /// </summary>
        [JsonProperty("description")]
        public string DefaultDescription { get; set; }

        /// <summary>
        /// Default title of iAP product.
        /// IAP system maybe will need some time to produce, in that case it's better to set default. 
        /// </summary>
        [JsonProperty("title")]
        public string DefaultTitle { get; set; }

        /// <summary>
        /// Default price of iAP product as string value.
        /// IAP system maybe will need some time to produce, in that case it's better to set default. 
        /// </summary>
        [JsonIgnore]
        public string DefaultPriceString { get { return "$" + DefaultPrice.ToString("n2"); } }

        /// <summary>
        /// The settings key doubles as the IAP unique ID, so keys must be unique across products.
        /// </summary>
        [JsonIgnore]
        public string UniqueID { get { return Key; } }

        [JsonIgnore]
        public SubscriptionSkinLoader SkinLoader
        {
            get
            {
                // The loader is cached once it is found. A null result is looked up again on the
                // next read.
                var Loader = mSkinLoader ?? SubscriptionManager.GetSkinLoader(this);
                return mSkinLoader = Loader;
            }
        }

        [JsonIgnore]
        public SubscriptionState SubscriptionState
        {
            get
            {
                // Any failure here, including a missing location state, returns null instead of
                // throwing.
                try
                {
                    return LocationState.GetSubscriptionState(this);
                }
                catch { }
                return null;
            }
        }

        [JsonIgnore]
        public GrowLocationState LocationState
        {
            get
            {
                try
                {
                    return PlayerStateManager.GetLocationState(LocationID);
                }
                catch { }
                return null;
            }
        }

        [JsonProperty("freeTrialDuration")]
        public double TrialDuration { get; set; }

        [JsonProperty("userGroup")]
        protected List<string> mUserGroup { get; set; }

        [JsonIgnore]
        public List<string> UserGroup
        {
            get
            {
                if (mUserGroup == null)
                    mUserGroup = new List<string>();
                return mUserGroup;
            }
        }

        /// <summary>
        /// False until player state is loaded, and always false when the group list is empty.
        /// Example: UserGroup ["A","B"] with player group "B" is valid.
        /// </summary>
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                var IsValid = false;

                if (PlayerStateManager.IsStateLoaded)
                {
                    string PlayerUserGroup = PlayerStateManager.State.UserGroup;
                    IsValid = UserGroup.Contains(PlayerUserGroup);
                }

                return IsValid;
            }
        }
        #endregion

        [JsonIgnore]
        public bool IsButtonVisible
        {
            get
            {
                // Show button only if the user group is valid
                if (!IsValid)
                    return false;

                // The group check comes first, so subscription state is only read for eligible
                // players.
                return SubscriptionState.IsButtonVisible;
            }
        }

        [JsonIgnore]
        public bool IsTrialButtonVisible { get => SubscriptionState.IsTrialButtonVisible; }

        public void OnPurchasedComplete(object State, IReceiptValidationResponse Info)
        {
            // SetSubscribeStatus returns false when the player is already subscribed. A repeated
            // purchase callback therefore plays no sound, does not notify the manager again and
            // adds no extra claimable.
            bool StateChanged = SubscriptionState.SetSubscribeStatus(true);

            if (StateChanged)
            {
                SoundManager.TriggerEvent("OnIAPCardPurchased");
                SubscriptionManager.Purchased(this, Info);

                SubscriptionState.ClaimableCount.Value += 1;
            }
        }

        public void OnPurchasedFailed(PurchaseFailureReason FailureReason) { }
    }
}
