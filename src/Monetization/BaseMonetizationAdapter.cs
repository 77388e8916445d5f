/*
 * Shared flow for rewarded-ad providers: subclasses supply the SDK calls, and this class checks
 * availability, shows the ad and handles start, close, failure and success. Construct stores the
 * injected managers and calls BindEvents straight away. ShowRewardedVideo records the placement
 * and callbacks, fails at once through the fail callback when AdAvailable says no, and otherwise
 * pauses, shows the guard and calls the provider. Success hides the guard, updates the daily limit
 * and the ad count, logs analytics and runs the complete callback, while closing resumes time and
 * sound.
 */
using System;
using System.Collections.Generic;
using MelleVel.GameTime;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Sound;
using UnityEngine;
using UniRx;
using Zenject;

namespace MelleVel.Monetization
{
    public abstract class BaseMonetizationAdapter : MonoBehaviour
    {
        public abstract List<AdPlacement> SupportedPlacements { get; }
        public abstract int Priority { get; }
        public abstract string ProviderName { get; }

        protected abstract bool IsEnabled { get; }

        private bool mIsInitialized;

        /// <summary>
        /// Replaced on each ShowRewardedVideo call, so only the latest request's callbacks run.
        /// </summary>
        protected Action CompleteCallBack;
        protected Action FailCallBack;

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected SoundManager SoundManager;
        protected AnalyticsManager AnalyticsManager;
        protected AdsManager AdsManager;

        /// <summary>
        /// Created lazily by the DailyLimitReached property and refreshed on every read.
        /// </summary>
        private ReactiveProperty<bool> mDailyLimitReached;

        [Inject]
        public void Construct(
            PlayerStateManager playerStateManager,
            SoundManager soundManager,
            AnalyticsManager analyticsManager,
            GameSettingsManager gameSettingsManager,
            AdsManager adsManager)
        {
            PlayerStateManager = playerStateManager;
            SoundManager = soundManager;
            AnalyticsManager = analyticsManager;
            GameSettingsManager = gameSettingsManager;
            AdsManager = adsManager;

            BindEvents();
        }

        public abstract void BindEvents();
        public abstract void Initialize();
        public abstract void OnDisable();
        public abstract void OnPaused();
        public abstract void OnResumed();
        protected abstract void ShowRewardedVideoInternal();
        protected abstract bool AdAvailableInternal(AdPlacement Placement);

        protected virtual bool PauseGameOnShow => true;

        public virtual bool IsInitialized
        {
            get { return mIsInitialized; }
            protected set
            {
                // The hook runs before the flag is stored, so inside OnInitializeComplete
                // IsInitialized still returns its old value.
                if (value)
                    OnInitializeComplete();

                mIsInitialized = value;
            }
        }

        public virtual AdPlacement AdFor { get; protected set; }

        public virtual string AnalyticsEventName => "Adview";

        public virtual void OnInitializeComplete()
        {
        }

        public bool ShowRewardedVideo(AdPlacement Placement, Action pCompleteCallBack, Action pFailCallBack)
        {
            bool ShowVideo = true;

            // Runs before AdFor and the callbacks are replaced, so an override still sees the
            // previous request's values.
            ShowRewardedVideoInitialized();

            AdFor = Placement;
            CompleteCallBack = pCompleteCallBack;
            FailCallBack = pFailCallBack;

            // When this check fails, the fail callback runs synchronously before the method
            // returns false.
            if (!AdAvailable(AdFor))
            {
                OnAdFailed();
                ShowVideo = false;
            }

            if (ShowVideo)
            {
                ShowRewardedVideoBeforeShow();

                // The game is paused and sound is muted before the provider's show call.
                OnAdStarted();

                ShowAdGuard();
                ShowRewardedVideoInternal();
            }


            return ShowVideo;
        }

        public bool AdAvailable(AdPlacement Placement)
        {
            bool Available = false;

            // The provider is asked only after every local condition passes, and reading
            // DailyLimitReached here also recomputes it.
            if (IsEnabled && IsInitialized &&
                PlayerStateManager.IsConnectedToInternet &&
                !DailyLimitReached.Value && SupportedPlacements.Contains(Placement))
            {
                Available = AdAvailableInternal(Placement);

                // A no-fill is reported only when the provider itself says no, not when a local
                // condition blocks the ad.
                if (!Available)
                    SendNoFill(Placement);
            }

            return Available;
        }

        protected virtual void ShowRewardedVideoInitialized()
        {
        }


        protected virtual void ShowRewardedVideoBeforeShow()
        {
        }

        protected virtual void ShowAdGuard()
        {
            AdsManager.ShowAdsGuard(this);
        }

        protected virtual void HideAdGuard()
        {
            AdsManager.HideAdsGuard();
        }

        public virtual void OnAdStarted()
        {
            // Only an ad that pauses the game leaves the app (a house ad is shown in it).
            if (PauseGameOnShow)
                PlayerStateManager.LastPausedReason = PlayerStatePauseReason.Ad;

            SoundManager.DisableSound();

            if (PauseGameOnShow)
                TimeManager.TimeScalePause();
        }

        public virtual void OnAdClosed()
        {
            // Time is resumed even when PauseGameOnShow is false and nothing was paused.
            TimeManager.TimeScaleResume();

            SoundManager.RestoreSound();
        }

        public virtual void OnAdFailed()
        {
            if (FailCallBack != null)
                FailCallBack();
        }

        public virtual void OnAdSuccess()
        {
            HideAdGuard();

            // The base AddDailyWatched only recomputes the limit, and subclasses raise their own
            // counters before calling it.
            AddDailyWatched(AdFor, TimeManager.Time);

            PlayerStateManager.State.AdsViewed += 1;

            AnalyticsManager.OnAdview(AnalyticsEventName, AdFor, ProviderName);

            if (CompleteCallBack != null)
                CompleteCallBack();
        }

        protected virtual bool DailyLimitReachedInternal => false;

        public ReactiveProperty<bool> DailyLimitReached
        {
            get
            {
                if (mDailyLimitReached == null)
                    mDailyLimitReached = new ReactiveProperty<bool>(DailyLimitReachedInternal);

                // Recomputed on every read, so the value follows the underlying counters even when
                // AddDailyWatched was not called.
                mDailyLimitReached.Value = DailyLimitReachedInternal;
                return mDailyLimitReached;
            }
        }

        protected virtual void AddDailyWatched(AdPlacement AdPlacement, long WatchedAt)
        {
            DailyLimitReached.Value = DailyLimitReachedInternal;
        }

        protected void SendNoFill(AdPlacement Placement)
        {
            if (!AdsManager.AnalyticsEventExclusion)
            {
                // One key per provider and placement; for example, ApponBoardAdapter with
                // MusicBoost gives ApponBoardAdapterMusicBoost.
                string KeyValue = $"{ProviderName}{Placement}";

                DateTime LocalTime = DateTime.UtcNow;
                // The stored value is a DateTime in ToBinary form written as a string. When the
                // key is missing, the current time is used instead.
                DateTime SavedTime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString(KeyValue,
                    LocalTime.ToBinary().ToString())));

                TimeSpan diff = LocalTime.Subtract(SavedTime);

                // Reports at most one no-fill per key every 60 seconds, and the first report
                // always goes out because the key is missing.
                if (!PlayerPrefs.HasKey(KeyValue) || diff.TotalSeconds >= 60)
                {
                    PlayerPrefs.SetString(KeyValue, DateTime.UtcNow.ToBinary().ToString());

                    AnalyticsManager.OnAdNotAvailable(Placement, ProviderName);
                }
            }
        }
    }
}
