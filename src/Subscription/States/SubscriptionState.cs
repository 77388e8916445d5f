using System;
using System.Linq;
using System.Collections.Generic;
using MelleVel.Extensions;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Subscription;
using Newtonsoft.Json;
using UniRx;
using Zenject;

namespace MelleVel.Subscription.States
{
    /// <summary>
    /// Saved per-location state for one subscription, matched to its setting by Key and LocationID.
    /// </summary>
    public class SubscriptionState
    {
        [NonSerialized, Inject, JsonIgnore]
        protected GameSettingsManager GameSettingsManager;

        [NonSerialized, Inject, JsonIgnore]
        protected AnalyticsManager AnalyticsManager;

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("locationID")]
        public string LocationID { get; set; }

        /// <summary>
        /// Variable entire used to assure that subscription did not subscribed before.
        /// </summary>
        /// <value><c>true</c> if did subscribed; otherwise, <c>false</c>.</value>
        [JsonProperty("didSubscribed")]
        protected bool mDidSubscribed { get; set; }
        [JsonIgnore]
        public bool DidSubscribed
        {
            get
            {
                // Fix, if user is subscribed but didSubscribed flag is false (only verify the first load)
                if (!mDidSubscribed && IsSubscribed.Value)
                    mDidSubscribed = IsSubscribed.Value;

                return mDidSubscribed;
            }
            set
            {
                // The reason is catch the flag as true once and never be setted as false again.
                if (!mDidSubscribed && value)
                    mDidSubscribed = value;
            }
        }

        /// <summary>
        /// Defines if the user is subscribed in this subscription.
        /// </summary>
        /// <value><c>true</c> if is security valid; otherwise, <c>false</c>.</value>
        [JsonProperty("isSubscribed")]
        protected ReactiveProperty<bool> mIsSubscribed { get; set; }
        [JsonIgnore]
        public ReactiveProperty<bool> IsSubscribed
        {
            get
            {
                if (mIsSubscribed == null)
                    mIsSubscribed = new ReactiveProperty<bool>();
                return mIsSubscribed;
            }
        }

        /// <summary>
        /// Evaluate if the subscription is still in trial period.
        /// </summary>
        /// <value><c>true</c> if is trial; otherwise, <c>false</c>.</value>
        [JsonProperty("isFreeTrial")]
        protected ReactiveProperty<bool> mIsTrial { get; set; }
        [JsonIgnore]
        public ReactiveProperty<bool> IsTrial
        {
            get
            {
                if (mIsTrial == null)
                    mIsTrial = new ReactiveProperty<bool>();
                return mIsTrial;
            }
        }

        /// <summary>
        /// Time passed since user subscribe.
        /// </summary>
        [JsonProperty("time")]
        protected ReactiveProperty<double> mTimePassed { get; set; }
        [JsonIgnore]
        public ReactiveProperty<double> TimePassed
        {
            get
            {
                // Created on first read with value 0 and stored, so later reads share the same
                // instance.
                var Subscription = mTimePassed ?? new ReactiveProperty<double>(default);
                return mTimePassed = Subscription;
            }
        }

        /// <summary>
        /// Time passed since the trial version was enabled.
        /// </summary>
        [JsonProperty("trialPassed")]
        protected ReactiveProperty<double> mTrialTimePassed { get; set; }
        [JsonIgnore]
        public ReactiveProperty<double> TrialTimePassed
        {
            get
            {
                if (mTrialTimePassed == null)
                    mTrialTimePassed = new ReactiveProperty<double>(default);
                return mTrialTimePassed;
            }
        }

        [JsonIgnore]
        protected SubscriptionCardSetting mSubscriptionSetting { get; set; }
        [JsonIgnore]
        public SubscriptionCardSetting SubscriptionSetting
        {
            get
            {
                // Looked up by location and key, and cached once found. If no setting matches,
                // this stays null and the trial members throw.
                if (mSubscriptionSetting == null)
                    mSubscriptionSetting = GameSettingsManager.GetLocationSetting(LocationID).SubscriptionSettings.Where(x => x.Key == Key).FirstOrDefault();

                return mSubscriptionSetting;
            }
        }

        [JsonIgnore]
        public bool IsButtonVisible
        {
            get
            {
                // If is subscribed but not in trial
                var IsActive = IsSubscribed.Value;

                if (!IsActive)
                    return true;

                // User is still in active trial period
                if (IsActive && IsTrial.Value)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Shown only while subscribed and the trial time has not yet reached TrialDuration.
        /// </summary>
        [JsonIgnore]
        public bool IsTrialButtonVisible { get => IsSubscribed.Value && HasValidTrial; }

        /// <summary>
        /// Count of claimables linked to this subscription.
        /// </summary>
        [JsonProperty("isClaimable")]
        protected ReactiveProperty<int> mClaimableCount { get; set; }
        [JsonIgnore]
        public ReactiveProperty<int> ClaimableCount
        {
            get
            {
                if (mClaimableCount == null)
                    mClaimableCount = new ReactiveProperty<int>();
                return mClaimableCount;
            }
        }

        /// <summary>
        /// Validate if subscription has a trial account.
        /// </summary>
        [JsonIgnore]
        public bool HadUsedTrial { get => DidSubscribed || TrialTimePassed.Value >= SubscriptionSetting.TrialDuration; }

        /// <summary>
        /// Used as guarante to validate if subscription trial is still not completed.
        /// </summary>
        [JsonIgnore]
        public bool HasValidTrial { get => IsTrial.Value && TrialTimePassed.Value < SubscriptionSetting.TrialDuration; }

        /// <summary>
        /// Calculate time left to reach trial completion.
        /// </summary>
        [JsonIgnore]
        public double TrialTimeLeft { get => Math.Max(0, SubscriptionSetting.TrialDuration - TrialTimePassed.Value); }

        /// <summary>
        /// Set if subscription trial is active or not.
        /// </summary>
        public void ConfigureTrial(bool IsActiveTrial)
        {
            SetTrialStatus(IsActiveTrial);
        }

        /// <summary>
        /// Set subscribe status and returns a <see cref="bool"/> if the state was changed.
        /// </summary>
        public bool SetSubscribeStatus(bool Status)
        {
            // DidSubscribed is latched before the change check, so even a call that changes
            // nothing marks a current subscriber as having subscribed.
            if (Status || IsSubscribed.Value)
                DidSubscribed = true;

            // Analytics events fire only on an actual transition, never for a repeated status.
            if (this.IsSubscribed.Value != Status)
            {
                // Send event
                if (!this.IsSubscribed.Value && Status)
                    AnalyticsManager.SendEvent("Subscription Activated",
                        new Dictionary<string, object>() { { "SubscriptionID", SubscriptionSetting.Key } });
                else if (!Status && this.IsSubscribed.Value)
                    AnalyticsManager.SendEvent("Subscription Cancelled",
                        new Dictionary<string, object>() { { "SubscriptionID", SubscriptionSetting.Key } });

                // The value is set after the event is sent, so subscribers to IsSubscribed react
                // after the analytics call.
                this.IsSubscribed.Value = Status;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Define if subscription is or not a trial period.
        /// </summary>
        public void SetTrialStatus(bool Status)
        {
            // Only a true-to-false change sends an event. Starting a trial sends none.
            if (IsTrial.Value != Status)
            {
                // Send event
                if (IsTrial.Value && !Status)
                    AnalyticsManager.SendEvent("Subscription Trial Ended",
                        new Dictionary<string, object>() { { "SubscriptionID", SubscriptionSetting.Key } });

                IsTrial.Value = Status;
            }
        }

        /// <summary>
        /// Evaluate if the subscription was display into the UI.
        /// </summary>
        [JsonIgnore]
        public bool IsShown { get; set; }
        /// <summary>
        /// The JSON name "orderID" maps to OriginalTransactionID. Keep it unchanged, or saved
        /// states lose this value.
        /// </summary>
        [JsonProperty("orderID")]
        public string OriginalTransactionID { get; set; }
    }
}
