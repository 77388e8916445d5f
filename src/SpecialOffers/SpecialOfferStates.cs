/*
 * Holds one location's special-offer rotation state: the offer states, the key of the active
 * offer, and the cooldown before another offer may be picked. The saved key is the source of
 * truth. ActiveSpecialOffer is a reactive view rebuilt by looking that key up in the location's
 * settings, and the key's setter pushes each new lookup into the view. SetActiveSpecialOffer
 * starts an offer's timer and the cooldown together, and SpecialOffersManager reads and drives all
 * of these values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using MelleVel.State;
using UniRx;
using Zenject;
using System.Linq;
using MelleVel.Settings;

namespace MelleVel.SpecialOffers
{
    public class SpecialOfferStates
    {
        [JsonProperty("locationID")]
        public string LocationID { get; set; }

        [JsonProperty("offers")]
        protected List<SpecialOfferState> mSpecialOfferState { get; set; }
        [JsonIgnore]
        public List<SpecialOfferState> SpecialOfferState
        {
            get
            {
                if (mSpecialOfferState == null)
                {
                    mSpecialOfferState = new List<SpecialOfferState>();
                }
                return mSpecialOfferState;
            }
        }

        [JsonProperty("activeSpecialOfferKey")]
        protected string _mActiveSpecialOfferKey { get; set; }
        [JsonIgnore]
        protected string ActiveSpecialOfferKey
        {
            get
            {
                // An empty key falls back to a value saved under "ActiveSpecialOfferKey" in the
                // legacy player prefs. The manager returns that value, and deletes it, only for
                // the default location; otherwise the key stays empty.
                if (string.IsNullOrEmpty(_mActiveSpecialOfferKey))
                {
                    _mActiveSpecialOfferKey = SpecialOffersManager.GetLegacySupportedCustomData("ActiveSpecialOfferKey", LocationState, string.Empty);
                }
                return _mActiveSpecialOfferKey;
            }
            set
            {
                _mActiveSpecialOfferKey = value;
                // Setting the key, including to null, republishes the matching setting, so
                // subscribers to ActiveSpecialOffer see the change at once.
                ActiveSpecialOffer.Value = GetActiveSpecialOfferSetting();
            }
        }

        [JsonProperty("coolDownTimeLeft")]
        protected ReactiveProperty<double> mCoolDownTimeLeft { get; set; }
        [JsonIgnore]
        public ReactiveProperty<double> CoolDownTimeLeft
        {
            get
            {
                if (mCoolDownTimeLeft == null)
                {
                    mCoolDownTimeLeft = new ReactiveProperty<double>(0);
                }
                return mCoolDownTimeLeft;
            }
        }

        /// <summary>
        /// Not saved; it is rebuilt from the key on first access after loading.
        /// </summary>
        [JsonIgnore]
        protected ReactiveProperty<SpecialOfferSetting> mActiveSpecialOffer { get; set; }
        [JsonIgnore]
        public ReactiveProperty<SpecialOfferSetting> ActiveSpecialOffer
        {
            get
            {
                if (mActiveSpecialOffer == null)
                {
                    mActiveSpecialOffer = new ReactiveProperty<SpecialOfferSetting>(GetActiveSpecialOfferSetting());
                }

                return mActiveSpecialOffer;
            }
        }

        [JsonIgnore]
        [System.NonSerialized]
        [Inject]
        protected SpecialOffersManager SpecialOffersManager;

        [JsonIgnore]
        [System.NonSerialized]
        [Inject]
        protected PlayerStateManager PlayerStateManager;

        [JsonIgnore]
        [System.NonSerialized]
        [Inject]
        protected GameSettingsManager GameSettingsManager;

        protected SpecialOfferSetting GetActiveSpecialOfferSetting()
        {
            // Returns null when the key is empty or names no offer in this location.
            return LocationSetting.SpecialOffers
                .Where(x => x.Key == ActiveSpecialOfferKey)
                .FirstOrDefault();
        }

        public void SetActiveSpecialOffer(SpecialOfferSetting SelectedOffer, float? OfferTime = null)
        {
            if (SelectedOffer != null)
            {
                // Worked example: an offer with lifetime 3600 and cooldown 7200, and no override,
                // gets a timer of 3600 and a cooldown of 10800. With an override of 500 the timer
                // is 500 and the cooldown is 7700.
                float OfferTimeLeft = SelectedOffer.OfferLifeTime;
                if (OfferTime != null)
                {
                    OfferTimeLeft = (float)OfferTime;
                }
                SelectedOffer.OfferState.TimeLeft.Value = OfferTimeLeft;
                CoolDownTimeLeft.Value = OfferTimeLeft + SelectedOffer.CoolDownTime;

                // The key is set after the timer, so subscribers notified through the reactive
                // view see an offer whose timer is already set.
                ActiveSpecialOfferKey = SelectedOffer.Key;
            }
            else
            {
                ResetActiveSpecialOffer();
            }
        }

        public void ResetActiveSpecialOffer()
        {
            // A null key also makes the view publish null, since no setting matches it.
            ActiveSpecialOfferKey = null;
        }

        [JsonIgnore]
        protected LocationGameSettings LocationSetting { get { return GameSettingsManager.GetLocationSetting(LocationID); } }

        [JsonIgnore]
        protected GrowLocationState LocationState { get { return PlayerStateManager.GetLocationState(LocationID); } }
    }
}
