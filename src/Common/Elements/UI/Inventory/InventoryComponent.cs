/*
 * Base for HUD inventory counters: each subclass picks a Currency stream in CreateSubscriber, and
 * each value is formatted into TextLabel before the container is shown. Construct must run before
 * OnEnable, because subclasses read PlayerStateManager when subscribing.
 */
using System;
using UnityEngine;
using TMPro;
using MelleVel.DataTypes;
using MelleVel.Scenes.Game.Elements;
using MelleVel.State;
using MelleVel.Localization;
using UniRx;
using Zenject;

namespace MelleVel.Common.Elements.UI.Inventory
{
    public abstract class InventoryComponent : MonoBehaviour
    {
        public TextMeshProUGUI TextLabel;
        public GameObject ContainerCallToAction;

        public GameInterfaceBasedVisibility Container;
        protected IDisposable InventorySubscriber;

        protected abstract IDisposable CreateSubscriber(Action<Currency> Subscriber);

        public IDisposable Show()
        {
            return Container.SetOverrideActive(true);
        }

        public virtual void ShowTemporary()
        {
            Container.SetActive(true);
        }

        public virtual void OnEnable()
        {
            this.SubscribeInventory();
        }

        protected virtual void SubscribeInventory()
        {
            // Disposing the old subscription first keeps a re-enable from leaving two
            // subscriptions writing the same label.
            if (this.InventorySubscriber != null)
            {
                this.InventorySubscriber.Dispose();
            }

            // AddTo ties the subscription to this component's lifetime, so it is also disposed
            // when the component is destroyed.
            this.InventorySubscriber = CreateSubscriber(OnInventoryChanged).AddTo(this);
        }

        protected virtual void OnInventoryChanged(Currency Value)
        {
            if (TextLabel != null)
            {
                TextLabel.SetLocalText(Value.ToString(true));
            }

            OnInventoryChanged();
        }

        /// <summary>
        /// The value-less overload is the hook a subclass can override; by default it shows the
        /// container via ShowTemporary.
        /// </summary>
        protected virtual void OnInventoryChanged()
        {
            ShowTemporary();
        }

        protected PlayerStateManager PlayerStateManager;

        [Inject]
        public void Construct(PlayerStateManager PlayerStateManager)
        {
            this.PlayerStateManager = PlayerStateManager;
        }
    }
}
