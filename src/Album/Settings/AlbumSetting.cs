/*
 * Describes one album offer read from JSON and serves as the IAP product for buying it. Times are
 * compared against TimeManager.Time, so they share its units. The album counts as active strictly
 * between StartTime and StartTime + Duration. Construct must inject the managers after
 * deserialization and before AlbumState, IsPurchased, SkinBundle or a purchase callback is used.
 * Refresh recomputes the countdowns and the active flag, pushes any changes into lazily created
 * reactive properties, and then updates the owned album's purchase cooldown.
 */
using System;
using System.Linq;
using Zenject;
using UnityEngine;
using UnityEngine.Purchasing;
using Newtonsoft.Json;
using UniRx;
using MelleVel.State;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Server;
using MelleVel.IAP;
using MelleVel.Utils;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Settings.Elements;
using MelleVel.GameTime;
using MelleVel.Album.States;

namespace MelleVel.Album.Settings
{
    public class AlbumSetting : IAPProduct
    {
        [JsonProperty("id")]
        public string AlbumID { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("price")]
        public double DefaultPrice { get; set; }

        [JsonProperty("skin")]
        public string SkinID { get; set; }

        [JsonProperty("startAt")]
        public long StartTime { get; set; }

        [JsonProperty("duration")]
        public long Duration { get; set; }

        /// <summary>
        /// This value is derived and never serialized: with StartTime 1000 and Duration 600 the
        /// album ends at 1600.
        /// </summary>
        [JsonIgnore]
        public long EndTime { get { return StartTime + Duration; } }

        [JsonProperty("googleID")]
        public string GoogleID { get; set; }

        [JsonProperty("appleID")]
        public string AppleID { get; set; }

        [JsonProperty("bundledDecorations")]
        public string[] BundledDecorations { get; set; }

        [JsonProperty("purchaseURL")]
        public string PurchaseURL { get; set; }

        [JsonProperty("downloadURL")]
        public string DownloadURL { get; set; }

        [JsonProperty("showPurchaseCoolDownTimer")]
        public bool ShowPurchaseCoolDownTimer { get; set; }

        [JsonProperty("purchaseCoolDownTime")]
        public long PurchaseCoolDownTime { get; set; }

        /// <summary>
        /// A zero or negative cooldown turns the timer off, and AlbumState.Refresh recomputes the
        /// cooldown only when this is true.
        /// </summary>
        [JsonIgnore]
        public bool HasPurchaseCoolDownTimer { get { return PurchaseCoolDownTime > 0; } }

        /// <summary>
        /// Each of the four managers is kept out of both Unity and Json.NET serialization;
        /// Construct fills them at runtime.
        /// </summary>
        [NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        public ItemDecorationManager ItemDecorationManager;

        [NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        public PlayerStateManager PlayerStateManager;

        [NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        public AlbumManager AlbumManager;

        [NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        public IAPManager IAPManager;

        #region IAP Implement

        /// <summary>
        /// The album is reported to the purchasing system as a non-consumable product.
        /// </summary>
        [JsonIgnore]
        public ProductType ProductType { get { return ProductType.NonConsumable; } }


        [JsonIgnore]
        public string DefaultDescription
        {
            get { return Description; }
        }

        [JsonIgnore]
        public string DefaultTitle
        {
            get { return Title; }
        }

        [JsonIgnore]
        public string DefaultPriceString
        {
            get
            {
                // This is the fallback price text built from DefaultPrice, for example 4.5 becomes
                // "$4.50". The "n2" format follows the current culture, so the separators can
                // differ between devices.
                return "$" + DefaultPrice.ToString("n2");
            }
        }

        /// <summary>
        /// The album ID also serves as the product identifier.
        /// </summary>
        [JsonIgnore]
        public string UniqueID { get { return AlbumID; } }

        /// <summary>
        /// Hands this setting and the receipt-validation result to AlbumManager.Purchase.
        /// </summary>
        public void OnPurchasedComplete(object State, IReceiptValidationResponse Info)
        {
            AlbumManager.Purchase(this, Info);
        }

        public void OnPurchasedFailed(PurchaseFailureReason FailureReason)
        {

        }

        #endregion

        /// <summary>
        /// Finds the player's ownership record by album ID in the player state. It returns the
        /// first match, or null when there is none, and needs PlayerStateManager to be injected
        /// first.
        /// </summary>
        [JsonIgnore]
        public AlbumState AlbumState { get
            {
                return PlayerStateManager.State.AlbumCollectionState.ItemState.Where(x => x.AlbumID == AlbumID).FirstOrDefault();
            }
        }

        /// <summary>
        /// Both bounds are strict: with StartTime 1000 and Duration 600, a time of 1200 is active,
        /// while 1000 and 1600 are not.
        /// </summary>
        [JsonIgnore]
        public bool IsActive { get
            {
                long time = TimeManager.Time;
                return StartTime < time && EndTime > time;
            }
        }

        [JsonIgnore]
        protected ReactiveProperty<bool> mIsActiveReactive;

        /// <summary>
        /// The property is created on first read with the value at that moment. After that only
        /// Refresh changes it, so it can lag behind IsActive between refreshes.
        /// </summary>
        [JsonIgnore]
        public ReactiveProperty<bool> IsActiveReactive  { get
            {     
                if (mIsActiveReactive == null)
                    mIsActiveReactive = new ReactiveProperty<bool>(IsActive);

                return mIsActiveReactive;

            }
        }

        /// <summary>
        /// Ownership depends only on whether a matching AlbumState record exists.
        /// </summary>
        [JsonIgnore]
        public bool IsPurchased { get
            {
                return AlbumState != null;
            }
        }

        [JsonIgnore]
        public AlbumBundleSkinLoader SkinBundle { get
            {
                return AlbumManager.GetAlbumBundleSkinLoader(this);
            }
        }

        /// <summary>
        /// The result is clamped at zero: with EndTime 1600 and a time of 1700 this returns 0, not
        /// -100.
        /// </summary>
        [JsonIgnore]
        public long TimeRemaining { get { return Math.Max(0, EndTime - TimeManager.Time); } }

        [JsonIgnore]
        protected ReactiveProperty<long> mTimeRemainingReactive;

        [JsonIgnore]
        public ReactiveProperty<long> TimeRemainingReactive { get
            {
                if (mTimeRemainingReactive == null)
                    mTimeRemainingReactive = new ReactiveProperty<long>(TimeRemaining);

                return mTimeRemainingReactive;
            }
        }

        /// <summary>
        /// Gives the time left until the album starts, and zero once StartTime has passed.
        /// </summary>
        [JsonIgnore]
        public long TimeComing { get { return Math.Max(0, StartTime - TimeManager.Time); } }

        [JsonIgnore]
        protected ReactiveProperty<long> mTimeComingReactive;

        [JsonIgnore]
        public ReactiveProperty<long> TimeComingReactive
        {
            get
            {
                if (mTimeComingReactive == null)
                    mTimeComingReactive = new ReactiveProperty<long>(TimeComing);

                return mTimeComingReactive;
            }
        }

        /// <summary>
        /// Each reactive value is compared with a fresh computation and written only when it
        /// differs, so subscribers see only real changes. The first call also creates all three
        /// properties. The countdowns move only as often as this method is called.
        /// </summary>
        public void Refresh()
        {
            if(TimeRemainingReactive.Value != TimeRemaining)
                TimeRemainingReactive.Value = TimeRemaining;

            if (TimeComingReactive.Value != TimeComing)
                TimeComingReactive.Value = TimeComing;

            if (IsActiveReactive.Value != IsActive)
                IsActiveReactive.Value = IsActive;

            //the cooldown of the purchase
            if (this.AlbumState != null)
                AlbumState.Refresh(this);
        }

        /// <summary>
        /// Zenject injection point. AlbumState, IsPurchased, the purchase callback and SkinBundle
        /// all depend on the managers stored here.
        /// </summary>
        [Inject]
        public void Construct(ItemDecorationManager itemDecorationManager, PlayerStateManager playerStateManager, AlbumManager albumManager, IAPManager iAPManager)
        {
            this.ItemDecorationManager = itemDecorationManager;
            this.PlayerStateManager = playerStateManager;
            this.AlbumManager = albumManager;
            this.IAPManager = iAPManager;
        }
    }
}
