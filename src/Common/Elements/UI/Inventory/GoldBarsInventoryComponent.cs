/*
 * Shows the Metacurrency balance and reveals BaseContainer only once the gold bar HUD is unlocked.
 * The two subscriptions in OnEnable work together: any positive balance sets the unlock flag in
 * player state, and the flag's own stream then activates the container and CanShow.
 */
using UniRx;
using MelleVel.Extensions;
using MelleVel.Scenes.Game;
using MelleVel.State;
using System;
using UnityEngine;
using Zenject;

namespace MelleVel.Common.Elements.UI.Inventory
{
    public class GoldBarsInventoryComponent : InventoryComponent
    {
        public GameObject BaseContainer;

        public bool CanShow
        {
            get;
            protected set;
        }

        protected GameScene GameScene;
        [Inject]
        public void Construct(GameScene GameScene)
        {
            this.GameScene = GameScene;
        }

        public void OnInfoButtonClicked()
        {
            // The info button opens the metacurrency description popup through the game scene's
            // popup manager.
            this.GameScene.ControllerSettings.PopupManager.MetacurrencyDescriptionPopup.Show();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            PlayerStateManager.State.GoldBarHudUnlocked.TakeUntilDisable(gameObject).Subscribe(OnGoldBarHudUnlockedChanged).AddTo(this);
        }

        protected override void OnInventoryChanged(DataTypes.Currency Value)
        {
            // Unlocking only goes one way here: a later zero balance never clears the flag or
            // hides the container.
            if (Value > 0)
            {
                PlayerStateManager.State.GoldBarHudUnlocked.Value = true;
            }

            base.OnInventoryChanged(Value);
        }

        protected void OnGoldBarHudUnlockedChanged(bool Value)
        {
            CanShow = Value;
            BaseContainer.SetActiveOptimized(Value);
        }

        protected override IDisposable CreateSubscriber(Action<DataTypes.Currency> Subscriber)
        {
            return PlayerStateManager.State.Metacurrency.Display.Subscribe(Subscriber);
        }
    }
}
