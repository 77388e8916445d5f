/*
 * Drives the special offer button by following SpecialOffersManager.CurrentSpecialOffer, showing a
 * loader while the offer's remote content downloads, and then swapping in a per-skin custom button
 * or the default one. It republishes the offer's remaining time as text through OfferTimeLeft for
 * OfferButton children. Once content is loaded and the object is active, it may start an idle
 * timer that opens the offer popup automatically, unless the player has harvested this session or
 * an offer was already shown.
 */
using System;
using System.Collections.Generic;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.RemoteAssets;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Popups.SpecialOffer;
using MelleVel.Settings;
using MelleVel.SpecialOffers.Button;
using MelleVel.SpecialOffers.Remote;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.SpecialOffers
{
    /// <summary>
    /// Manager to setup local and remote content for Special Offer button
    /// </summary>
    public class SpecialOfferButtonController : MonoBehaviour
    {
        public GameObject Container;
        
        public GameObject ContainerLoader;
        public GameObject ContainerContent;

        public UnityEngine.UI.Image ImageProgress;
        
        public OfferButton DefaultOfferButton;

        public TextMeshProUGUI TextProgress;

        protected OfferButton mActiveOfferButton;
        public OfferButton ActiveOfferButton
        {
            get
            {
                // With nothing active yet, the default button is chosen and made visible on first
                // read.
                if (mActiveOfferButton == null)
                {
                    mActiveOfferButton = DefaultOfferButton;
                    if (mActiveOfferButton != null)
                    {
                        mActiveOfferButton.SetActiveOptimized(true);
                    }
                }

                return mActiveOfferButton;
            }
            set
            {
                // Hides the outgoing button before showing the new one, so switching buttons
                // leaves only the new one shown.
                if (mActiveOfferButton != null)
                {
                    mActiveOfferButton.SetActiveOptimized(false);
                }

                mActiveOfferButton = value;
                if (mActiveOfferButton != null)
                {
                    mActiveOfferButton.SetActiveOptimized(true);
                }
            }
        }

        protected ReactiveProperty<string> mOfferTimeLeft { get; set; }
        public ReactiveProperty<string> OfferTimeLeft
        {
            get
            {
                if (mOfferTimeLeft == null)
                {
                    mOfferTimeLeft = new ReactiveProperty<string>(string.Empty);
                }

                return mOfferTimeLeft;
            }
        }

        /// <summary>
        /// Set once ShowOffer succeeds and never reset here, so it blocks any further automatic
        /// popup for this component.
        /// </summary>
        protected bool HasShownSpecialOffer;
        protected bool RemoteComponentLoaded;

        /// <summary>
        /// Holds the pending auto-show timer so that a new request can cancel it; at most one such
        /// timer is pending.
        /// </summary>
        protected IDisposable CachedTimer;
        
        public void OnEnable()
        {
            SpecialOffersManager.CurrentSpecialOffer
                .TakeUntilDisable(this.gameObject)
                .Subscribe(OnSpecialOfferChanged)
                .AddTo(this);
            
            // Retries the auto-show on re-enable; it returns early until the remote content has
            // loaded.
            ShowSpecialOfferPopup();
        }

        protected void OnSpecialOfferChanged(SpecialOfferSetting OfferSetting)
        {
            // Disposing the previous offer's progress, content and timer subscriptions keeps a
            // late event from the old loader from updating this button.
            Disposables.Clear();
            
            if (OfferSetting == null)
            {
                Container.SetActiveOptimized(false);
                return;
            }

            Container.SetActiveOptimized(true);
            // The loader stays visible until the provider publishes a non-null asset.
            ShowContainer(ContainerLoader);

            //load remotely
            var RemoteLoader = SpecialOffersManager.GetOfferProvider(OfferSetting);
            RemoteLoader
                .Progress
                .TakeUntilDisable(this.gameObject)
                .Subscribe(OnOfferProgressChanged)
                .AddTo(Disposables)
                .AddTo(this);

            RemoteLoader
                .OfferComponent
                .TakeUntilDisable(this.gameObject)
                .Subscribe(Item =>
                {
                    // The provider's content property starts empty and OnOfferLoadCompleted
                    // ignores null, so only a real asset switches to the content view.
                    OnOfferLoadCompleted(OfferSetting, Item);
                })
                .AddTo(Disposables)
                .AddTo(this);

            //timer
            if (OfferSetting.OfferState.TimeLeft.Value > 0)
            {
                // The countdown is wired only when time remains at the moment the offer arrives;
                // an offer already at zero leaves OfferTimeLeft unchanged.
                OfferSetting.OfferState.TimeLeft.SampleAsTimer()
                    .TakeUntilDisable(this.gameObject)
                    .Subscribe(OnSpecialOfferTimeChanged)
                    .AddTo(Disposables)
                    .AddTo(this);
            }
        }

        protected void OnSpecialOfferTimeChanged(double SecondsLeft)
        {
            OfferTimeLeft.Value = TimeSpan.FromSeconds(SecondsLeft).ToReadableString();
        }

        /// <summary>
        /// Show loading progress
        /// </summary>
        /// <param name="Progress">0 - 1</param>
        protected void OnOfferProgressChanged(float Progress)
        {
            var progressType = " {0}<size=0.6em><voffset=2><b>%";
            ImageProgress.fillAmount = Progress;
            var progressMessage = "Loading";
            // Percentages appear only strictly between 0 and 1, rounded up: 0.423 shows 43, while
            // exactly 0 or 1 shows the plain Loading text.
            if (Progress > 0f && Progress < 1f)
            {
                progressMessage = string.Format(progressType, Mathf.CeilToInt(Progress * 100f).ToString("n0"));
            }

            TextProgress.SetLocalText(progressMessage);
        }

        protected void OnOfferLoadCompleted(SpecialOfferSetting OfferSetting, RemoteSpecialOffer RemoteComponent)
        {
            if (RemoteComponent == null) return;
            if (RemoteComponent.ButtonContent == null)
            {
                ActiveOfferButton = DefaultOfferButton;
            }
            else
            {
                // Each skin's custom button is instantiated once under ContainerContent and reused
                // when an offer for the same skin returns.
                if (!OfferButtons.ContainsKey(OfferSetting.SkinID))
                {
                    OfferButtons[OfferSetting.SkinID] = DiContainer.InstantiatePrefabForComponent<OfferButton>(RemoteComponent.ButtonContent.gameObject, ContainerContent.transform);
                }

                ActiveOfferButton = OfferButtons[OfferSetting.SkinID];
            }

            // Marks the content as ready so ShowSpecialOfferPopup can proceed, then tries it at
            // once.
            RemoteComponentLoaded = true;
            ShowContainer(ContainerContent);

            ShowSpecialOfferPopup();
        }

        /// <summary>
        /// Show the container
        /// </summary>
        /// <param name="container"></param>
        protected void ShowContainer(GameObject container)
        {
            ContainerLoader.SetActiveOptimized(container == ContainerLoader);
            ContainerContent.SetActiveOptimized(container == ContainerContent);
        }

        public void OfferButtonClicked()
        {
            // Only a successful ShowOffer counts, so a refused popup leaves the auto-show possible
            // later.
            if (GameScene.ControllerSettings.PopupManager.SpecialOfferPopup.ShowOffer())
            {
                HasShownSpecialOffer = true;
            }
        }

        /// <summary>
        /// Show the special offer if ready
        /// </summary>
        protected void ShowSpecialOfferPopup()
        {
            // Each guard blocks the auto-show: no content yet, an inactive object, a harvest this
            // session, an offer already shown, or no current offer.
            if (!RemoteComponentLoaded) return;
            if (!gameObject.activeInHierarchy) return;
            if (GameScene.ControllerSettings.HarvestController.HasHarvestedThisSession) return;
            if (HasShownSpecialOffer) return;
            if (SpecialOffersManager.CurrentSpecialOffer.Value == null) return;

            // Any earlier pending timer is cancelled first, so repeated calls restart the idle
            // wait instead of stacking popups.
            CachedTimer.SafeDispose();
            // After AutoShowSpecialOfferIdleTime seconds from the current location defaults, the
            // popup opens as if the button were clicked; disabling either this object or Container
            // cancels the wait.
            CachedTimer = Observable
                .Timer(TimeSpan.FromSeconds(GameSettingsManager.CurrentLocationDefaults.AutoShowSpecialOfferIdleTime))
                .TakeUntilDisable(Container.gameObject)
                .TakeUntilDisable(this.gameObject)
                .Subscribe(_ =>
                {
                    OfferButtonClicked();
                })
                .AddTo(this);
            
        }
        
        [Inject]
        public void Construct(
            SpecialOffersManager specialOffersManager,
            GameSettingsManager GameSettingsManager,
            DiContainer diContainer,
            GameScene gameScene)
        {
            this.SpecialOffersManager = specialOffersManager;
            this.GameSettingsManager = GameSettingsManager;
            DiContainer = diContainer;
            GameScene = gameScene;
        }
        
        protected SpecialOffersManager SpecialOffersManager;
        protected GameSettingsManager GameSettingsManager;
        protected DiContainer DiContainer;
        protected GameScene GameScene;

        protected Dictionary<string, OfferButton> OfferButtons = new Dictionary<string, OfferButton>();
        
        /// <summary>
        /// Holds the subscriptions tied to the current offer only; it is cleared on every offer
        /// change.
        /// </summary>
        protected CompositeDisposable Disposables = new CompositeDisposable();
    }
}
