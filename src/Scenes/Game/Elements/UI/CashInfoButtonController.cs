/*
 * Shows the cash info button only while the current location's per-seed bonus is above 1. The
 * location is taken at enable time, and the subscription is disposed with the component via AddTo.
 */
using MelleVel.Extensions;

namespace MelleVel.Scenes.Game.Elements.UI
{
    using System;
    using MelleVel.Location;
    using MelleVel.State;
    using UniRx;
    using UnityEngine;
    using Zenject;

    public class CashInfoButtonController : MonoBehaviour
    {
        public GameObject ContainerInfoButton;

        protected PlayerStateManager PlayerStateManager;
        protected LocationManager LocationManager;

        public void OnEnable()
        {
            PlayerStateManager.CurrentLocationState.PerSeedBonus.Subscribe(PerSeedBonusChanged).AddTo(this);
        }

        protected void PerSeedBonusChanged(float Seed)
        {
            // e.g. a bonus of 1.0 hides the button and 1.25 shows it.
            ContainerInfoButton.SetActiveOptimized(Seed > 1);
        }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, LocationManager locationManager)
        {
            PlayerStateManager = playerStateManager;
            LocationManager = locationManager;
        }

    }
}
