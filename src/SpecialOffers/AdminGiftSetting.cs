/*
 * Describes an admin gift message loaded from JSON: a title, a message, a location ID and an array
 * of gift items. It lazily resolves the location's game settings and player state through injected
 * managers and filters the gift items against those settings. Every lazy getter caches its first
 * result, so the injected managers must be set before LocationSetting, LocationState or ValidGifts
 * is first read. Later changes to LocationID or to the gifts do not reach values already cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.DataTypes;
using MelleVel.Scenes.Game.Popups.Gift;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using Newtonsoft.Json;
using Zenject;

namespace MelleVel.SpecialOffers
{
    /// <summary>
    /// Admin message setting data
    /// </summary>
    public class AdminGiftSetting
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        
        [JsonProperty("message")]
        public string Message { get; set; }
        
        [JsonProperty("location")]
        protected string mLocationID { get; set; }
        
        [JsonIgnore]
        public string LocationID
        {
            get
            {
                // A missing or empty location falls back to "Default", and the fallback is written
                // back so later reads and lookups use it too.
                if (string.IsNullOrEmpty(mLocationID))
                {
                    mLocationID = "Default";
                }

                return mLocationID;
            }
            set { mLocationID = value; }
        }
        
        [JsonIgnore]
        protected LocationGameSettings mLocationSetting;

        [JsonIgnore]
        protected GrowLocationState mLocationState;

        [JsonProperty("gifts")]
        protected AdminGiftItemSetting[] mGifts { get; set; }

        /// <summary>
        /// All available gift inside the admin message setting
        /// </summary>
        [JsonIgnore]
        public AdminGiftItemSetting[] Gifts
        {
            get
            {
                // Replacing null with an empty array lets ValidGifts filter without a null check
                // when the JSON has no gifts.
                if (mGifts == null)
                {
                    mGifts = new AdminGiftItemSetting[0];
                }

                return mGifts;
            }
        }

        [JsonIgnore]
        protected List<AdminGiftItemSetting> mValidGifts { get; set; }

        /// <summary>
        /// All available gift inside the admin message setting that is valid
        /// </summary>
        [JsonIgnore]
        public List<AdminGiftItemSetting> ValidGifts
        {
            get
            {
                if (mValidGifts == null)
                {
                    // Filtered once and cached; gifts swapped in by SetGifts after this first read
                    // are not reflected.
                    mValidGifts = Gifts.Where(x => IsValid(x)).ToList();
                }

                return mValidGifts;
            }
        }

        /// <summary>
        /// Check is the item is valid, if the business element doesn't exist inside the current location, it will be considered invalid
        /// </summary>
        /// <param name="ItemSetting"></param>
        /// <returns></returns>
        protected bool IsValid(AdminGiftItemSetting ItemSetting)
        {
            // A business gift is valid only when its Value matches the Key of a business in this
            // location's settings; an empty Value is invalid.
            if (ItemSetting.Type == GiftType.Business)
            {
                if (!string.IsNullOrEmpty(ItemSetting.Value))
                {
                    var Businesses = LocationSetting.Businesses.Where(x => x.Key == ItemSetting.Value).FirstOrDefault();
                    if (Businesses != null)
                    {
                        return true;
                    }
                }

                return false;
            }

            // Other gift types need a positive amount, either as a parsed currency above zero or
            // as an integer above zero; "0", negatives and unparsable text fail both tests.
            return (ItemSetting.ParsedCurrency != null && ItemSetting.ParsedCurrency > (Currency)0L) ||
                   ItemSetting.ParsedInt > 0;
        }

        /// <summary>
        /// Automatic gift item initiliazer
        /// </summary>
        /// <param name="Length"></param>
        public void SetGifts(int Length)
        {
            // Entries start as null and must be filled before ValidGifts is read, since IsValid
            // reads each entry's Type.
            mGifts = new AdminGiftItemSetting[Length];
        }

        [JsonIgnore]
        public LocationGameSettings LocationSetting
        {
            get
            {
                if (mLocationSetting == null)
                {
                    mLocationSetting = GameSettingsManager.GetLocationSetting(LocationID);
                }

                return mLocationSetting;
            }
        }

        [JsonIgnore]
        public GrowLocationState LocationState
        {
            get
            {
                if (mLocationState == null)
                {
                    mLocationState = PlayerStateManager.GetLocationState(LocationID);
                }

                return mLocationState;
            }
        }

        [Inject, NonSerialized, JsonIgnore]
        protected GameSettingsManager GameSettingsManager;

        [Inject, NonSerialized, JsonIgnore]
        protected PlayerStateManager PlayerStateManager;
    }
}
