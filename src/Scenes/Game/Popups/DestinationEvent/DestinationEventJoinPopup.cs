/*
 * Shows the introduction for a destination event and sends the player to the event when they
 * choose to join. Opening the popup marks the intro as seen and shows the content. Joining swaps
 * the content for a loader while LocationManager travels to the event.
 */
using MelleVel.Achievement;
using MelleVel.DestinationEvent.Popups;
using MelleVel.GameTime;
using MelleVel.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.Base;
using System;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Popups.Metacurrency;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Scenes.Game.Popups.CrateOpen;
using MelleVel.State.Helpers;
using TimeSpan = System.TimeSpan;

namespace MelleVel.Scenes.Game.Popups.DestinationEvent
{
    public class DestinationEventJoinPopup : BaseDestinationEventPopup
    {
        public GameObject Content;
        public GameObject Loader;

        protected GameSettingsManager GameSettingsManager;
        protected LocationManager LocationManager;
        protected PlayerStateManager PlayerStateManager;

        /// <summary>
        /// Each time the popup opens it resets to the content view and records that the intro was
        /// seen, when an event is set.
        /// </summary>
        public void OnEnable()
        {
            Loader.gameObject.SetActive(false);
            Content.gameObject.SetActive(true);
            if (EventSetting != null)
                EventSetting.HasPlayerSeenEventIntro = true;
        }

        /// <summary>
        /// Ignored when no event is set. Otherwise the loader replaces the content until travel
        /// completes, which also stops the join button being pressed twice.
        /// </summary>
        public void OnJoinClicked()
        {
            if (EventSetting == null)
                return;

            Loader.gameObject.SetActive(true);
            Content.gameObject.SetActive(false);
            LocationManager.TravelTo(EventSetting);
        }

        /// <summary>
        /// Zenject injection. LocationManager must be set before OnJoinClicked runs.
        /// </summary>
        [Inject]
        public void Construct(
            GameSettingsManager gameSettingsManager,
            LocationManager locationManager,
            PlayerStateManager playerStateManager
        )
        {
            GameSettingsManager = gameSettingsManager;
            LocationManager = locationManager;
            PlayerStateManager = playerStateManager;
        }
    }
}
