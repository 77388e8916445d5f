/*
 * Holds the saved state of one special offer in one location: its key, the display time left, a
 * purchase flag and a display count. Reactive values are saved through protected JSON properties
 * and exposed through wrappers that create them on first read. Injected managers are never saved,
 * and location state and settings are looked up by LocationID on each access. The Purchased getter
 * also moves a purchase recorded in the default location's older bought list into this object.
 */
using Newtonsoft.Json;
using MelleVel.State;
using UniRx;
using Zenject;
using System.Linq;
using MelleVel.Settings;

namespace MelleVel.SpecialOffers
{
    public class SpecialOfferState
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("locationID")]
        public string LocationID { get; set; }

        [JsonProperty("timeLeft")]
        protected ReactiveProperty<double> mTimeLeft { get; set; }
        [JsonIgnore]
        public ReactiveProperty<double> TimeLeft
        {
            get
            {
                // Loaded state may lack "timeLeft", so the value is created on first read with 0,
                // which makes HasTimeLeft false.
                if (mTimeLeft == null)
                {
                    mTimeLeft = new ReactiveProperty<double>(0);
                }
                return mTimeLeft;
            }
        }
        [JsonIgnore]
        public bool HasTimeLeft { get { return TimeLeft.Value > 0; } }

        [JsonProperty("purchased")]
        protected bool? mPurchased { get; set; }
        [JsonIgnore]
        public bool Purchased
        {
            get
            {
                // With no stored flag, the default location's old bought list decides the value.
                // The key is then removed from that list and the result is cached, so this
                // migration happens once.
                if (!mPurchased.HasValue && LocationState.IsDefault)
                {
                    bool parsedValue = LocationState.SpecialOffersBought.Contains(Key);
                    mPurchased = parsedValue;
                    LocationState.SpecialOffersBought.Remove(Key);
                }

                // Other locations with no stored flag read as not purchased, and that false is
                // cached.
                if (!mPurchased.HasValue)
                {
                    mPurchased = false;
                }
                return mPurchased.Value;
            }
            set { mPurchased = value; }
        }

        [JsonProperty("displayTimes")]
        public int DisplayTimes { get; set; }

        [JsonIgnore]
        [Inject]
        [System.NonSerialized]
        protected SpecialOffersManager SpecialOffersManager;

        [JsonIgnore]
        [Inject]
        [System.NonSerialized]
        protected PlayerStateManager PlayerStateManager;

        [JsonIgnore]
        [Inject]
        [System.NonSerialized]
        protected GameSettingsManager GameSettingsManager;

        [JsonIgnore]
        protected SpecialOfferSetting SpecialOfferSetting
        {
            get
            {
                // Returns the first setting with this key across every location's offers, or null
                // when none matches.
                return GameSettingsManager.Setting.LocationSettings
                    .SelectMany(x => x.Value.SpecialOffers)
                    .Where(x => x.Key == Key)
                    .FirstOrDefault();
            }
        }

        [JsonIgnore]
        protected GrowLocationState LocationState { get { return PlayerStateManager.GetLocationState(LocationID); } }
        [JsonIgnore]
        protected LocationGameSettings LocationSetting { get { return GameSettingsManager.GetLocationSetting(LocationID); } }
    }
}
