using System;
using System.Collections.Generic;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.RemoteAssets;
using MelleVel.Scenes.Game;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.Subscription;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Subscription.Popup
{
    /// <summary>
    /// Shows one subscription offer. The content for each skin ID is instantiated once, cached in
    /// SubscriptionComponents and reactivated on later Setup calls.
    /// </summary>
    public class SubscriptionPopup : BasePopup
    {
        /// <summary>
        /// Define the element where will be injected the specified asset's object.
        /// </summary>
        public Transform ContainerComponent;

        /// <summary>
        /// Unity GameObject loaded while subscription asset will be load.
        /// </summary>
        public Transform ContainerLoader;

        /// <summary>
        /// Dictionary of all monitored assets.
        /// </summary>
        protected Dictionary<string, SubscriptionComponent> SubscriptionComponents = new Dictionary<string, SubscriptionComponent>();

        /// <summary>
        /// Base disposable responsible to monitore current asset object and subscription configurations.
        /// </summary>
        protected IDisposable LoadComponentDisposable;

        protected RemoteAssetsManager RemoteAssetsManager;
        protected DiContainer DiContainer;

        /// <summary>
        /// Inventory flag defining if the popup can Inventory and HUD actions and/or animations.
        /// </summary>
        /// <value>The has inventory.</value>
        public override InventoryFlag HasInventory
        {
            get
            {
                // While manual hide is not allowed, the popup claims every inventory and HUD flag
                // instead of the base value.
                if (!IsManualHideTriggerAllowed.Value)
                    return InventoryFlag.All;
                return base.HasInventory;
            }
        }

        /// <summary>
        /// Defines whether this instance is auto hide trigger allowed.
        /// </summary>
        /// <value><c>true</c> if this instance is auto hide trigger allowed; otherwise, <c>false</c>.</value>
        public override bool IsAutoHideTriggerAllowed { get { return false; } }
        public override GameInterfaceType? FixedLeftInterfaceType { get { return GameInterfaceType.Gameplay; } }
        protected SubscriptionCardSetting SubscriptionSetting { get; set; }

        [Inject]
        public void Construct(RemoteAssetsManager RemoteAssetsManager, DiContainer DiContainer)
        {
            this.RemoteAssetsManager = RemoteAssetsManager;
            this.DiContainer = DiContainer;
        }

        /// <summary>
        /// Marks the offer as shown before the base show. Setup must have run first, because
        /// SubscriptionSetting and its state are dereferenced here.
        /// </summary>
        public override void Show(PopupTrigger Trigger)
        {
            SubscriptionSetting.SubscriptionState.IsShown = true;

            base.Show(Trigger);
        }

        public void Show(SubscriptionCardSetting SubscriptionSetting)
        {
            // Set subscription
            Setup(SubscriptionSetting);

            // Show Popup
            Show(false);
        }

        /// <summary>
        /// Unlike the overload above, this swaps the displayed offer without showing again if the
        /// popup is already visible or queued.
        /// </summary>
        public void Show(PopupTrigger Trigger, SubscriptionCardSetting SubscriptionSetting)
        {
            // Set subscription
            Setup(SubscriptionSetting);

            // Show Popup
            if (!IsVisible && !IsQueued)
                base.Show(Trigger);
        }

        /// <summary>
        /// Define the subscription element to show.
        /// </summary>
        /// <param name="SubscriptionSetting">Definition of the subscription element.</param>
        public void Setup(SubscriptionCardSetting SubscriptionSetting)
        {
            // Save referral setting
            this.SubscriptionSetting = SubscriptionSetting;

            // Activate loader
            ContainerLoader.SetActiveOptimized(true);

            // Deactivate all monitored objects
            SubscriptionComponents.ForEach(Element => Element.SetActiveOptimized(false));

            // Load component
            LoadSubscriptionComponent(SubscriptionSetting, SubscriptionComponent =>
            {
                // The component receives its data before it is activated, so it never appears with
                // stale content.
                SubscriptionComponent.Setup(this, SubscriptionSetting);

                SubscriptionComponent.SetActiveOptimized(true);
                // The loader is hidden only once a component is ready. If the skin never loads,
                // the loader stays on.
                ContainerLoader.SetActiveOptimized(false);
            });
        }

        /// <summary>
        /// Base method called each time when gameobject of this instance is activated.
        /// </summary>
        public void OnEnable()
        {
            RestoreButtons();
        }

        /// <summary>
        /// Load asset prefab and configurations to define in the popup.
        /// </summary>
        /// <param name="SubscriptionSetting">Configuration of the subscription.</param>
        /// <param name="CallBack">Action will be called when object is prepared.</param>
        protected void LoadSubscriptionComponent(SubscriptionCardSetting SubscriptionSetting, Action<SubscriptionComponent> CallBack)
        {
            // If asset was found, call action and dont do anything else
            if (SubscriptionComponents.ContainsKey(SubscriptionSetting.SkinID))
            {
                // A cached component is handed over synchronously, still inside Setup.
                CallBack.Invoke(SubscriptionComponents[SubscriptionSetting.SkinID]);
                return;
            }

            // Only one load can be in flight. Starting a new one cancels the previous one, so a
            // quick switch between offers cannot deliver the earlier skin. The load also ends when
            // the popup is disabled.
            LoadComponentDisposable.SafeDispose();
            LoadComponentDisposable = SubscriptionSetting.SkinLoader.Skin.TakeUntilDisable(gameObject).Where(x => x != null).FirstOrDefault().Subscribe(Skin =>
            {
                if (Skin == null)
                    return;

                // The skin's content is deactivated before it is copied, so the instance starts
                // inactive and stays hidden until the callback has set it up. This also changes
                // the active flag on the skin's own content object.
                Skin.Content.SetActiveOptimized(false);
                // Assigning by indexer lets a later load for the same skin ID replace the cached
                // entry without throwing.
                SubscriptionComponents[SubscriptionSetting.SkinID] = DiContainer.InstantiatePrefabForComponent<SubscriptionComponent>(Skin.Content.gameObject, ContainerComponent);
                CallBack.Invoke(SubscriptionComponents[SubscriptionSetting.SkinID]);
            }).AddTo(this);
        }

        public void OnCloseClick()
        {
            ManualHide();
        }
    }
}
