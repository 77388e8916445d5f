/*
 * Displays the manager's current special offer. Offer content components are cached per offer key.
 * A cached key is shown at once; otherwise a loader is shown while the offer provider's progress
 * and component streams are followed. When the component arrives, its prefab is instantiated
 * through the DI container under ContainerContent, set up, cached and activated. The shared
 * Disposables are cleared on each load and on arrival, so only one pending load reports at a time.
 * Purchases go to the IAP manager.
 */
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.IAP;
using MelleVel.Localization;
using MelleVel.RemoteAssets;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Settings.Elements;
using MelleVel.SpecialOffers;
using MelleVel.SpecialOffers.Remote;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.SpecialOffer
{
    public class SpecialOfferPopup : MelleVel.Base.BasePopup
    {
        #region Fields

        protected SpecialOfferComponent _mActiveComponent;

        protected SpecialOffersManager SpecialOffersManager;
        protected RemoteAssetsManager RemoteAssetsManager;
        protected DiContainer DiContainer;
        protected IAPManager IAPManager;
        protected GameScene GameScene;
        protected Dictionary<string, SpecialOfferComponent> OfferComponents = new Dictionary<string, SpecialOfferComponent>();
        protected CompositeDisposable Disposables = new CompositeDisposable();

        public TextMeshProUGUI[] TextProgress;
        public Image ImageProgress;
        public GameObject ContainerLoader;
        public GameObject ContainerContent;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The setter deactivates the previous component before activating the new one, so at most
        /// one cached component is visible; assigning null hides the current one.
        /// </summary>
        public SpecialOfferComponent ActiveComponent
        {
            get => this._mActiveComponent;

            set
            {
                if (this._mActiveComponent != null)
                {
                    this._mActiveComponent.SetActiveOptimized(false);
                }

                this._mActiveComponent = value;

                if (this._mActiveComponent != null)
                {
                    this._mActiveComponent.SetActiveOptimized(true);
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns false without showing when there is no current offer or the load is refused. The
        /// popup can show with the loader still up while content downloads.
        /// </summary>
        public bool ShowOffer(bool ForceShow = false, bool? OverrideHidePreviousPopup = null)
        {
            if (this.SpecialOffersManager.CurrentSpecialOffer.Value != null
                && this.LoadSpecialOfferComponent(this.SpecialOffersManager.CurrentSpecialOffer.Value)
               )
            {
                this.Show(ForceShow, OverrideHidePreviousPopup);

                return true;
            }

            return false;
        }

        public bool LoadSpecialOfferComponent(SpecialOfferSetting OfferSetting)
        {
            // An offer needs a setting, a key and a skin id; any missing one refuses the load
            // before anything changes.
            if (OfferSetting == null)
            {
                return false;
            }

            if (OfferSetting.Key.IsNullOrEmpty())
            {
                return false;
            }

            if (OfferSetting.SkinID.IsNullOrEmpty())
            {
                return false;
            }

            // Disposes any subscriptions from an earlier load, so a late arrival for a previous
            // offer cannot replace this one. UniRx's Clear leaves the collection reusable.
            this.Disposables.Clear();

            var oKey = OfferSetting.Key;

            // A cached component is swapped in, and the content is shown immediately.
            if (this.OfferComponents.ContainsKey(oKey))
            {
                this.ActiveComponent = this.OfferComponents[oKey];
                
                this.ShowContainer(this.ContainerContent);
            }
            else
            {
                this.ShowContainer(this.ContainerLoader);

                var oOfferProvider = this.SpecialOffersManager.GetOfferProvider(OfferSetting);

                // TakeUntilDisable ends both streams when the popup object is disabled, so hiding
                // mid-load stops updates; the next load subscribes again.
                oOfferProvider.Progress.TakeUntilDisable(this.gameObject)
                    .Subscribe(this.OnProgressChanged)
                    .AddTo(this.Disposables);

                oOfferProvider.OfferComponent.TakeUntilDisable(this.gameObject)
                    .Subscribe(Item => { this.OnLoadCompleted(OfferSetting, Item); })
                    .AddTo(this.Disposables);
            }

            return true;
        }

        private void OnLoadCompleted(SpecialOfferSetting OfferSetting, RemoteSpecialOffer RemoteComponent)
        {
            // A null emission is ignored, leaving the loader visible.
            if (RemoteComponent == null)
            {
                return;
            }

            // Drops the progress subscription once the component exists.
            this.Disposables.Clear();

            // Instantiated through the DI container so the new component gets its injections, and
            // parented under ContainerContent.
            var oInstanceComponent = this.DiContainer.InstantiatePrefabForComponent<SpecialOfferComponent>(RemoteComponent.Content, this.ContainerContent.transform);

            oInstanceComponent.Setup(OfferSetting, this);

            // The indexer overwrites any existing entry for this key.
            this.OfferComponents[OfferSetting.Key] = oInstanceComponent;

            this.ActiveComponent = oInstanceComponent;
            this.ShowContainer(this.ContainerContent);

            // Counted only when a component is first built for a key; showing a cached component
            // does not increment DisplayTimes.
            OfferSetting.OfferState.DisplayTimes++;
        }

        private void OnProgressChanged(float Progress)
        {
            // The same value drives the text, formatted "n0" with group separators and no
            // decimals, and the fill amount directly.
            this.TextProgress.SetLocalText(Progress.ToString("n0"));
            this.ImageProgress.fillAmount = Progress;
        }

        /// <summary>
        /// Enables only the container passed in; passing anything other than these two hides both.
        /// </summary>
        protected void ShowContainer(GameObject Container)
        {
            this.ContainerLoader.SetActiveOptimized(Container == this.ContainerLoader);
            this.ContainerContent.SetActiveOptimized(Container == this.ContainerContent);
        }

        /// <summary>
        /// Hands the offer and this popup to the IAP manager.
        /// </summary>
        public void BuyOffer(SpecialOfferSetting OfferSetting)
        {
            this.IAPManager.BuyProductID(OfferSetting, this);
        }

        #endregion Methods

        #region Zenject

        [Inject]
        public void Construct(SpecialOffersManager specialOffersManager, RemoteAssetsManager remoteAssetsManager, DiContainer diContainer, IAPManager iapManager, GameScene gameScene)
        {
            this.SpecialOffersManager = specialOffersManager;
            this.RemoteAssetsManager = remoteAssetsManager;
            this.DiContainer = diContainer;
            this.IAPManager = iapManager;
            this.GameScene = gameScene;
        }

        #endregion Zenject
    }
}
