/*
 * Manages the ad and offer-wall adapters that live on this manager's game object. OnGameStarted
 * creates the adapters, hooks offer completion callbacks and initializes them. Later calls pick
 * the highest-priority adapter that reports an ad or offer wall, and rewarded videos and offer
 * walls are routed to it. Offer credits come back through a callback and are applied by a
 * coroutine that waits for player state and the game scene. Construct supplies the container and
 * managers that adapter creation, the guard and the coroutine depend on.
 */
using MelleVel.Assets;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Monetization;
using MelleVel.Monetization.NativeAds;
using MelleVel.Persisting.Base;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;
using MelleVel.Sound;
using MelleVel.State;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Zenject;

namespace MelleVel.Persisting
{
    public class AdsManager : BasePersistingSubManager
    {
        /// <summary>
        /// Cached guard instance, created lazily by the AdsGuard property.
        /// </summary>
        protected AdsGuard mAdsGuard;
        /// <summary>
        /// Set by ShowAdsGuard so that HideAdsGuard only hides a guard that was actually shown.
        /// </summary>
        protected bool AdGuardShown;

        //Injection
        protected DiContainer DiContainer;
        protected StageManager StageManager;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected SoundManager SoundManager;
        protected AnalyticsManager AnalyticsManager;
        protected LocalizationManager LocalizationManager;
        protected LocationManager LocationManager;

        //Management
        public override int EventExecutionOrder
        {
            get
            {
                return 7;
            }
        }

        public List<BaseMonetizationAdapter> AdapterList
        {
            get
            {
                // A new list is built on every access, so it reflects the current property values;
                // entries stay null until OnGameStarted assigns them, which is why every caller
                // filters nulls. For equal Priority, the descending sort keeps this list order, so
                // IronSource wins ties, then ApponBoard, then native ads.
                return new List<BaseMonetizationAdapter>
                {
                    IronSourceAdapter,
                    ApponBoardAdapter,
                    NativeAdsAdapter,
                };
            }
        }

        /// <summary>
        /// Overwritten by every AdAvailableAdapter call, so it holds the ExcludeAnalytics flag of
        /// the most recent query.
        /// </summary>
        public bool AnalyticsEventExclusion
        {
            get;
            set;
        }

        public bool OfferAvailable()
        {
            return OfferAdapter() != null;
        }

        public BaseMonetizationOfferAdapter OfferAdapter()
        {
            // Availability is checked after the priority sort, so an unavailable top adapter is
            // skipped. For example, with priorities 3 and 1 where only the priority 1 adapter has
            // a wall, that one is returned; with none available the result is null.
            var offerAdapter = AdapterList
                .Where(x => x != null && x is BaseMonetizationOfferAdapter)
                .OrderByDescending(x => x.Priority)
                .Select(x => x as BaseMonetizationOfferAdapter)
                .Where(x => x.OfferWallAvailable)
                .FirstOrDefault();

            return offerAdapter;
        }

        public bool AdAvailable(AdPlacement Placement, Type[] ExcludeAdapters = null, bool ExcludeAnalytics = false)
        {
            return AdAvailableAdapter(Placement, ExcludeAdapters, ExcludeAnalytics) != null;
        }

        public BaseMonetizationAdapter AdAvailableAdapter(AdPlacement Placement, Type[] ExludeAdapters = null, bool ExcludeAnalytics = false)
        {
            // Side effect: even a plain availability check changes the shared exclusion flag.
            AnalyticsEventExclusion = ExcludeAnalytics;
            var adapters = AdapterList
                .Where(x => x != null);

            if (ExludeAdapters != null)
            {
                // Exclusion matches exact runtime types via GetType, so a subclass of an excluded
                // type is still considered.
                adapters = adapters.Where(x => !ExludeAdapters.Contains(x.GetType()));
            }

            // Only adapters reporting an ad for this placement remain, and the highest Priority
            // among them is returned, or null.
            return adapters
                .Where(x => x.AdAvailable(Placement))
                .OrderByDescending(x => x.Priority)
                .FirstOrDefault();
        }

        public BaseMonetizationAdapter NativeAdsAdapter { get; protected set; }

        public IronSourceAdapter IronSourceAdapter { get; protected set; }

        public BaseMonetizationAdapter ApponBoardAdapter { get; protected set; }

        //Methods

        public override void OnGameStarted()
        {
            NativeAdsAdapter = CreateAdapter<NativeAdsAdapter>();
            IronSourceAdapter = CreateAdapter<IronSourceAdapter>();
            ApponBoardAdapter = CreateAdapter<ApponBoardAdapter>();

            // Offer completion handlers are attached before any adapter is initialized.
            AdapterList
                .Where(x => x != null && x is BaseMonetizationOfferAdapter)
                .Select(x => x as BaseMonetizationOfferAdapter)
                .ToList()
                .ForEach((Adapter) =>
                {
                    Adapter.CompleteOfferCallBack += Adapter_CompleteOfferCallBack;
                });

            AdapterList
                .Where(x => x != null)
                .ToList()
                .ForEach((Adapter) =>
                {
                    Adapter.Initialize();
                });
        }

        public void ShowRewardedVideo(AdPlacement Placement, Action pCompleteCallBack, Action pFailCallBack)
        {
            // Passing false here also resets AnalyticsEventExclusion for this call.
            var adaper = AdAvailableAdapter(Placement, null, false);
            if (adaper == null)
            {
                // With no ready adapter, the fail callback runs synchronously and the complete
                // callback is never called.
                if (pFailCallBack != null)
                {
                    pFailCallBack();
                }
                return;
            }
            adaper.ShowRewardedVideo(Placement, pCompleteCallBack, pFailCallBack);
        }

        public AdsGuard AdsGuard
        {
            get
            {
                // Unity's overloaded null check treats a destroyed object as null, so a destroyed
                // guard is replaced by a fresh instance.
                if (mAdsGuard == null || mAdsGuard.gameObject == null)
                {
                    // Instantiated through the container so the guard prefab's components receive
                    // injection.
                    mAdsGuard = DiContainer.InstantiatePrefabResourceForComponent<AdsGuard>("Prefabs/Elements/AdsGuard");
                }

                return mAdsGuard;
            }
        }

        public void HideAdsGuard()
        {
            if (AdGuardShown)
            {
                if (AdsGuard != null)
                {
                    AdsGuard.Hide();
                }
                // The flag is cleared even when no guard could be obtained.
                AdGuardShown = false;
            }
        }

        public void ShowAdsGuard(BaseMonetizationAdapter Adapter)
        {
            // Reading AdsGuard here instantiates the prefab on first use, but only when the
            // settings flag is on.
            if (GameSettingsManager.Setting.Defaults.AdsGuardShow && AdsGuard != null)
            {
                AdsGuard.Show(Adapter);
                AdGuardShown = true;
            }
        }

        //Creators

        protected T CreateAdapter<T>() where T : BaseMonetizationAdapter
        {
            // Adds the adapter as a component on this manager's own game object, with dependencies
            // injected by the container.
            T adapter = DiContainer.InstantiateComponent<T>(gameObject);

            return adapter;
        }

        //Adapter Callbacks

        protected void Adapter_CompleteOfferCallBack(int Credits)
        {
            // Runs as a coroutine on this component so the grant can wait across frames; it stops
            // if this component's object is disabled or destroyed.
            StartCoroutine(Adapter_CompleteOfferCallBackAsync(Credits));
        }

        protected System.Collections.IEnumerator Adapter_CompleteOfferCallBackAsync(int Credits)
        {
            yield return new WaitForEndOfFrame();

            // Polls every quarter second until the player state has loaded.
            while (!PlayerStateManager.IsStateLoaded)
            {
                yield return new WaitForSeconds(0.25f);
            }

            // Gems are granted before the scene wait, so the credits apply even if the game scene
            // never becomes active.
            PlayerStateManager.AddGems((Currency)Credits, false, true);

            // This wait has no timeout.
            while (!(StageManager.ActiveScene is GameScene))
            {
                yield return new WaitForSeconds(0.25f);
            }

            if (StageManager.ActiveScene is GameScene)
            {
                var activeScene = StageManager.ActiveScene as GameScene;

                //Toast
                string toastMessage = "[#Cards.Menu.FreeGemsMessage]";
                string resolvedMessage = "You've received {credits} gems";
                // The English template is the fallback when the key cannot be resolved; {credits}
                // is replaced either way, so 50 credits gives "You've received 50 gems".
                if (LocalizationManager.Resolvable(toastMessage).Resolvable)
                {
                    resolvedMessage = LocalizationManager.Resolve(toastMessage);
                }
                resolvedMessage = resolvedMessage.Replace("{credits}", Credits.ToString());

                activeScene.ShowLevelUpToast(
                    AssetResources.Instance.GetCurrencyIcon("Small Icons-Gems"),
                    resolvedMessage
                );

                //Particles
                UnityEngine.Vector3 pos = activeScene.LayoutReferences.CenterScreenPosition;

                // Particle origin: the menu free-gems button if it is active, else the layout
                // button, else the screen center.
                if (activeScene.ControllerSettings.MenuManager.FreeGemsButton.activeInHierarchy)
                {
                    pos = activeScene.ControllerSettings.MenuManager.FreeGemsButton.transform.position;
                }
                else if (activeScene.LayoutReferences.FreeGemsButtonController.gameObject.activeInHierarchy)
                {
                    pos = activeScene.LayoutReferences.FreeGemsButtonController.transform.position;
                }

                // Animates five gems, staggered by 0.05 seconds.
                activeScene.ControllerSettings.FlyingCoinController.DOAnimateGem(new DooperParameters()
                {
                    StartPosition = pos,
                    Count = 5,
                    Delay = 0.05f
                });
            }
        }

        public void GiveJar()
        {
            bool giveJar = false;

            // A jar can only drop in the game scene, when the player is not visiting and jar
            // rewards are unlocked for the current location.
            if (StageManager.ActiveScene is GameScene
                && !LocationManager.IsVisiting
                && PlayerStateManager.CurrentLocationState.JarRewardUnlocked
                )
            {
                // Random.Range with floats includes both ends, so a jarDropFromAdView of 1 always
                // drops and 0.2 drops about one time in five.
                float chance = UnityEngine.Random.Range(0f, 1f);
                if (chance <= GameSettingsManager.CurrentLocationDefaults.jarDropFromAdView)
                {
                    giveJar = true;
                }
            }

            if (giveJar)
            {
                PlayerStateManager.DropJar(null);

                if (StageManager.ActiveScene is GameScene)
                {
                    GameScene gameScene = StageManager.ActiveScene as GameScene;
                    gameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(new DooperParameters()
                    {
                        StartPosition = gameScene.LayoutReferences.CenterScreenPosition
                    });
                }
            }
        }

        public bool ShowOfferWall()
        {
            // Returns false without showing anything when no adapter has an offer wall available.
            var offerAdapter = OfferAdapter();
            if (offerAdapter != null)
            {
                offerAdapter.ShowOfferWall();
                return true;
            }

            return false;
        }

        //Zenject Methods

        [Inject]
        public void Construct(DiContainer diContainer, StageManager stageManager,
            GameSettingsManager gameSettingsManager,
            PlayerStateManager playerStateManager,
            SoundManager soundManager,
            AnalyticsManager analyticsManager,
            LocalizationManager localizationManager,
            LocationManager locationManager
            )
        {
            DiContainer = diContainer;
            StageManager = stageManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            SoundManager = soundManager;
            AnalyticsManager = analyticsManager;
            LocalizationManager = localizationManager;
            LocationManager = locationManager;
        }

    }
}
