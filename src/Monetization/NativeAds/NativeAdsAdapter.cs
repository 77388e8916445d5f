/*
 * Serves the game's own ads from a JSON list fetched from a CDN, acting as a rewarded-ad provider
 * beside the SDK-backed adapters. Initialize loads the list from the network when online, and from
 * the PlayerPrefs copy when offline or when the download fails. GetNativeAdFromPool then picks one
 * eligible entry and prefetches its images. An ad is available only while an entry is selected.
 * Showing it opens a lazily created NativeAdsPopup wired to OnAdClosed and OnAdSuccess, and
 * closing it draws the next entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.News;
using MelleVel.Settings;
using MelleVel.Settings.Helper;
using MelleVel.Server;
using MelleVel.State;
using MelleVel.Utils;
using UnityEngine;
using UniRx;
using Zenject;

namespace MelleVel.Monetization.NativeAds
{
    public class NativeAdsAdapter : BaseMonetizationAdapter
    {
        public const string NativeAdsURL = "https://cdn.example/NativeAds/native_ads.json";

        /// <summary>
        /// When above zero, this overrides the settings priority (see Priority).
        /// </summary>
        public int FakePriority;


        private NativeAdsSettings NativeAdsSettingsData;
        private NativeAdsItemSetting SelectedNativeAd;

        /// <summary>
        /// Set to false; native ads appear as an in-game popup rather than pausing the game.
        /// </summary>
        protected override bool PauseGameOnShow => false;

        protected NativeAdsPopup NativeAdPopup
        {
            get
            {
                // Created on first use from the Resources prefab through the DI container, so the
                // popup's injected Construct receives its GameSettingsManager and DownloadManager.
                // Later reads reuse the same instance.
                if (mNativeAdPopup == null)
                {
                    GameObject AdPopupPrefab = Resources.Load<GameObject>("Prefabs/NativeAdsPopup");
                    mNativeAdPopup = DiContainer.InstantiatePrefabForComponent<NativeAdsPopup>(AdPopupPrefab);
                }

                return mNativeAdPopup;
            }
        }
        private NativeAdsPopup mNativeAdPopup;
        protected List<AdPlacement> mSupportedPlacements;
        private DiContainer DiContainer;
        private DownloadManager DownloadManager;

        /// <summary>
        /// Zenject calls this method to supply the container and the download manager.
        /// </summary>
        [Inject]
        public void Construct(DiContainer diContainer, DownloadManager downloadManager)
        {
            DiContainer = diContainer;
            DownloadManager = downloadManager;
        }

        public void GetNativeAdFromPool()
        {
            // Returns early until settings have loaded, leaving SelectedNativeAd null so
            // AdAvailableInternal reports false.
            if (NativeAdsSettingsData == null)
            {
                return;
            }

            var request = new ChanceStackRequest<NativeAdsItemSetting>();

            // Only entries for all platforms (None) or the current platform are eligible, and
            // Video entries are excluded. Each eligible entry carries its Chances value as the
            // request item's Chance.
            request.AddRange(NativeAdsSettingsData.NativeAds.Where(x => (x.Platform == NewsPlatform.None ||
                                                                         x.Platform == NewsPlatformInstance.CurrentPlatform) && x.Type != NativeAdTypes.Video)
                .Select(x => new ChanceStackRequestItem<NativeAdsItemSetting>()
                {
                    Chance = x.Chances, Item = x
                }));


            // With no eligible entries, the previous selection, if any, stays in place.
            if (request.Count > 0)
            {
                SelectedNativeAd = request.GetChanceItemByStack().Item;

                // Prefetches the same URLs the popup later requests: the banner always, and the
                // content image only for FullScreen ads, matching the popup's OnEnable.
                if (!string.IsNullOrEmpty(SelectedNativeAd.BannerUrl))
                {
                    DownloadManager.DownloadImage(SelectedNativeAd.BannerUrl);
                }

                if (SelectedNativeAd.Type == NativeAdTypes.FullScreen && !string.IsNullOrEmpty(SelectedNativeAd.ContentUrl))
                {
                    DownloadManager.DownloadImage(SelectedNativeAd.ContentUrl);
                }
            }
        }

        #region Load Native Ads Setting

        protected void LoadNativeAdsSettings()
        {
            // Chooses the source: a fresh download when online, the cached copy otherwise; both
            // paths end in OnNativeAdsSettingsLoadComplete.
            if (PlayerStateManager.IsConnectedToInternet)
            {
                DownloadSettingsAndCache(OnNativeAdsSettingsLoadComplete);
            }
            else
            {
                LoadSettingsFromCache(OnNativeAdsSettingsLoadComplete);
            }
        }

        protected void OnNativeAdsSettingsLoadComplete(NativeAdsSettings nativeAdsSettings)
        {
            if (nativeAdsSettings == null)
            {
                return;
            }

            NativeAdsSettingsData = nativeAdsSettings;

            GetNativeAdFromPool();
        }

        protected void DownloadSettingsAndCache(Action<NativeAdsSettings> OnLoadCallBack)
        {
            // The CDN URL is passed through ServerManager.CreateNonCacheURL before the request is
            // made.
            string requestUrl = ServerManager.CreateNonCacheURL(NativeAdsURL);

            ObservableWWW.Get(requestUrl).Subscribe(NativeAdsContent =>
                {
                    // The raw response is stored before parsing. If parsing yields null, the cache
                    // is read instead, and a request error also falls back to the cache.
                    SaveSettingsToCache(NativeAdsContent);
                    NativeAdsSettings NativeAdsSettings = TransformNativeAdsSettigs(NativeAdsContent);

                    if (NativeAdsSettings == null)
                    {
                        LoadSettingsFromCache(OnLoadCallBack);
                    }
                    else
                    {
                        OnLoadCallBack?.Invoke(NativeAdsSettings);
                    }
                }
                , ex =>
                {
                    LoadSettingsFromCache(OnLoadCallBack);
                });
        }

        protected void SaveSettingsToCache(string nativeAdsContent)
        {
            // The key "nativeAds" is shared with LoadSettingsFromCache.
            PlayerPrefs.SetString("nativeAds", nativeAdsContent);
        }

        protected void LoadSettingsFromCache(Action<NativeAdsSettings> OnLoadCallBack)
        {
            // With nothing cached this yields null; TransformNativeAdsSettigs then returns null,
            // and OnNativeAdsSettingsLoadComplete ignores it.
            string cachedSettings = PlayerPrefs.GetString("nativeAds", null);
            OnLoadCallBack?.Invoke(TransformNativeAdsSettigs(cachedSettings));
        }

        protected NativeAdsSettings TransformNativeAdsSettigs(string nativeAdsContent)
        {
            // Empty input and any deserialization exception both become null, so callers only need
            // a null check.
            try
            {
                NativeAdsSettings NativeAdsSettings = null;
                if (!string.IsNullOrEmpty(nativeAdsContent))
                {
                    NativeAdsSettings = ObjectUtil.Deserialize<NativeAdsSettings>(nativeAdsContent);
                }

                return NativeAdsSettings;
            }
            catch
            {
                return null;
            }
        }

        #endregion

        public override string ProviderName { get { return "NativeAdsAdapter"; } }

        public override List<AdPlacement> SupportedPlacements
        {
            get
            {
                return mSupportedPlacements ?? (mSupportedPlacements = new List<AdPlacement>()
                {
                    AdPlacement.DailyDouble, AdPlacement.FriendsBoost, AdPlacement.Harvest, AdPlacement.LightsBoost,
                    AdPlacement.MusicBoost, AdPlacement.TurntableBoost, AdPlacement.GrowGoalSkipCooldown
                });
            }
        }

        public override int Priority
        {
            // Example: FakePriority 3 gives 3; FakePriority 0 falls back to NativeAdsPriority from
            // the settings.
            get { return FakePriority > 0 ? FakePriority : GameSettingsManager.Setting.Defaults.NativeAdsPriority; }
        }

        protected override bool IsEnabled
        {
            get { return GameSettingsManager.Setting.Defaults.NativeAdsEnabled; }
        }

        public override string AnalyticsEventName => "HouseAdview";

        public override void BindEvents()
        {
        }

        public override void Initialize()
        {
            // IsInitialized is set right away, before the asynchronous load completes; until an
            // entry is selected, AdAvailableInternal stays false.
            LoadNativeAdsSettings();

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
        }

        protected override bool AdAvailableInternal(AdPlacement Placement)
        {
            // Placement is not used; any selected entry serves every supported placement.
            return SelectedNativeAd != null;
        }

        protected override void ShowRewardedVideoInternal()
        {
            // The callbacks and the ad are set before activation, because the popup's OnEnable
            // reads SelectedNativeAd immediately.
            if (SelectedNativeAd != null)
            {
                NativeAdPopup.SetAdCloseCallBack(OnAdClosed);
                NativeAdPopup.SetAdSuccessCallBack(OnAdSuccess);
                NativeAdPopup.SetNativeAd(SelectedNativeAd);
                NativeAdPopup.gameObject.SetActive(true);
            }
            else
            {
                // With nothing selected, the show fails at once without opening the popup.
                OnAdFailed();
            }
        }

        public override void OnAdClosed()
        {
            // Base handling runs first, then a new entry is drawn for the next show.
            base.OnAdClosed();
            GetNativeAdFromPool();
        }

        protected override void ShowAdGuard()
        {
            // block "Ad not ready!" on native ad show
        }
    }
}
