/*
 * Connects the AppOnboard SDK to the shared rewarded-ad adapter flow. PlacementID maps each
 * placement to a zone ID. The game settings decide which placements are offered, the priority,
 * whether the adapter is enabled and the per-player daily cap. BindEvents, called from the base
 * Construct, subscribes to the SDK's begin and complete events, and OnDisable unsubscribes.
 * Initialize registers the zone IDs and marks the adapter ready. A completed presentation first
 * closes the ad and then reports success, which also raises the daily counter.
 */
using System;
using System.Collections.Generic;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.State;
using UnityEngine;

namespace MelleVel.Monetization
{
    public class ApponBoardAdapter : BaseMonetizationAdapter
    {
        public const string AppOnboardAppId = "YOUR_APPONBOARD_APP_ID";
        public const string AppOnboardLedZoneId = "";
        public const string AppOnboardDjZoneId = "YOUR_APPONBOARD_DJ_ZONE_ID";
        public const string AppOnboardInAppZoneId = "YOUR_APPONBOARD_INAPP_ZONE_ID";

        protected Dictionary<AdPlacement, string> mPlacementID;

        /// <summary>
        /// Built once on first read. Both AdAvailableInternal and ShowRewardedVideoInternal index
        /// it directly, so a placement without an entry throws KeyNotFoundException.
        /// </summary>
        public Dictionary<AdPlacement, string> PlacementID
        {
            get
            {
                if (mPlacementID == null)
                    mPlacementID = new Dictionary<AdPlacement, string>
                    {
                        {AdPlacement.MusicBoost, AppOnboardDjZoneId},
                        {AdPlacement.LightsBoost, String.Empty},
                        {AdPlacement.IAP, AppOnboardInAppZoneId}
                    };

                return mPlacementID;
            }
        }

        public override string ProviderName => typeof(ApponBoardAdapter).Name;

        /// <summary>
        /// A new list is built on every read from the current settings; for example, with only the
        /// DJ and LED flags on, it holds MusicBoost and then LightsBoost.
        /// </summary>
        public override List<AdPlacement> SupportedPlacements
        {
            get
            {
                List<AdPlacement> Placements = new List<AdPlacement>();

                if (GameSettingsManager.Setting.Defaults.AppOnboardMainFarmButtonEnabled)
                    Placements.Add(AdPlacement.IAP);
                if (GameSettingsManager.Setting.Defaults.AppOnboardDjBoostEnabled)
                    Placements.Add(AdPlacement.MusicBoost);
                if (GameSettingsManager.Setting.Defaults.AppOnboardLedBoostEnabled)
                    Placements.Add(AdPlacement.LightsBoost);

                return Placements;
            }
        }

        public override int Priority => GameSettingsManager.Setting.Defaults.AppOnboardPriority;
        protected override bool IsEnabled => GameSettingsManager.Setting.Defaults.AppOnboardEnabled;

        public override void BindEvents()
        {
            AppOnboard.Instance.OnExperienceBegan += AppOnboardBegan;
            AppOnboard.Instance.OnExperienceCompleted += AppOnboardCompleted;
        }

        public override void Initialize()
        {
            // Only the DJ and in-app zone IDs are registered with the SDK.
            AppOnboard.Instance.InitWithAppIdZoneIds(AppOnboardAppId,
                new[]
                {
                    AppOnboardDjZoneId,
                    AppOnboardInAppZoneId
                });

            // Setting this runs the OnInitializeComplete hook before the stored flag changes.
            IsInitialized = true;
        }

        public override void OnPaused()
        {
        }

        public override void OnResumed()
        {
        }

        public override void OnDisable()
        {
            AppOnboard.Instance.OnExperienceBegan -= AppOnboardBegan;
            AppOnboard.Instance.OnExperienceCompleted -= AppOnboardCompleted;
        }

        protected override bool AdAvailableInternal(AdPlacement Placement)
        {
            return AppOnboard.Instance.IsZoneIdReady(PlacementID[Placement]);
        }

        protected override void ShowRewardedVideoInternal()
        {
            // AdFor is set by the base ShowRewardedVideo just before this call.
            AppOnboard.Instance.ShowPresentationForZoneId(PlacementID[AdFor]);
        }

        protected void AppOnboardBegan()
        {
            OnAdStarted();
        }

        protected void AppOnboardCompleted(bool reachedEnd, bool visitedStore)
        {
            // Closing comes before success, so time and sound are restored before the reward
            // callback runs.
            OnAdClosed();
            OnAdSuccess();
        }

        /// <summary>
        /// Compares the player's counter with the cap from the settings; with a cap of 3, the limit
        /// is reached once the counter holds 3.
        /// </summary>
        protected override bool DailyLimitReachedInternal =>
            PlayerStateManager.State.AppOnBoardDailyLimit.Value >=
            GameSettingsManager.Setting.Defaults.AppOnboardPerPlayerDailyLimit;

        protected override void AddDailyWatched(AdPlacement AdPlacement, long WatchedAt)
        {
            // The counter is raised before the base call, so the recomputed DailyLimitReached
            // already counts this view.
            PlayerStateManager.State.AppOnBoardDailyLimit.Value++;
            base.AddDailyWatched(AdPlacement, WatchedAt);
        }
    }
}
