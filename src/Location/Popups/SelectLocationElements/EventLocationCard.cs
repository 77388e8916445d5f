/*
 * Shows one destination event as a card in the location list and keeps its timer, buttons and
 * containers in step with the event's phase. Once the skin loads, InitializeTimers picks the
 * phase. Active and upcoming events get a countdown subscription, collectible events hide the
 * timer, and any other state hides the whole card. When a countdown reaches zero,
 * OnEventTimeChanged calls InitializeTimers again so the card can move to its next phase.
 * SetAvailability switches between Coming Soon and the join, visit or collect label, and OnClicked
 * either opens a reminder or travels to the event.
 */
using System;
using MelleVel.Assets;
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Location.Popups.SelectLocationElements
{
    public class EventLocationCard : BaseRemoteLocationCard<DestinationEventSkin>
    {
        public TextMeshProUGUI TextTimer;
        public GameObject TextJoinButton;
        public GameObject TextVisitButton;
        public GameObject TextCollectButton;
        public GameObject ContainerComingSoon;

        /// <summary>
        /// Holds the current countdown subscription so it can be disposed before a new one replaces
        /// it.
        /// </summary>
        protected IDisposable TimerSubscriber;

        [Inject]
        protected DestinationEventManager DestinationEventManager;
        [Inject]
        protected GameScene GameScene;

        /// <summary>
        /// True only when the player is visiting this very event, not just any event.
        /// </summary>
        protected override bool IsCurrentLocation =>
            LocationManager.IsVisitingEvent && LocationManager.VisitingEventID == EventSetting.EventID;

        protected override string LocationID => EventSetting.LocationID;
        /// <summary>
        /// The as cast yields null for a setting of another type, and every member here reads it
        /// without a null check.
        /// </summary>
        protected DestinationEventSetting EventSetting => BaseSetting as DestinationEventSetting;

        /// <summary>
        /// Narrows the base Setup to event settings so the cast in EventSetting succeeds.
        /// </summary>
        public void Setup(DestinationEventSetting eventSetting)
        {
            base.Setup(eventSetting);
        }

        protected override void Refresh()
        {
            SetTitle(EventSetting.Title);

            // Both start hidden and are turned on again later, by SetAvailability for Coming Soon
            // and by OnEventTimeChanged for the timer.
            ContainerComingSoon.SetActiveOptimized(false);
            TextTimer.SetActiveOptimized(false);

            base.Refresh();
        }

        protected override void OnSkinLoaded(DestinationEventSkin Skin)
        {
            base.OnSkinLoaded(Skin);

            InitializeTimers();
        }

        protected void InitializeTimers()
        {
            // Disposing first keeps a second countdown from running alongside the new one when
            // this is re-entered from OnEventTimeChanged.
            if (TimerSubscriber != null)
                TimerSubscriber.Dispose();

            // Phases are tested in this order, so a setting that reports both active and upcoming
            // is treated as active.
            if (EventSetting.IsActive)
                TimerSubscriber = SetEventTimer(EventSetting.TimeRemainingReactive);
            else if (EventSetting.IsUpcoming)
                TimerSubscriber = SetEventTimer(EventSetting.TimeComingReactive);
            else if (EventSetting.IsCollectible)
                TextTimer.SetActiveOptimized(false);
            else
                gameObject.SetActiveOptimized(false);

            // Runs in every branch, including after the card hides itself.
            RefreshAvailabilityContainers();
        }

        protected IDisposable SetEventTimer(
            ReactiveProperty<long> TimeLeftReactive)
        {
            // The stream ends when the card's GameObject is disabled, and AddTo also ties it to
            // this component's lifetime.
            return TimeLeftReactive.SampleAsTimer().TakeUntilDisable(gameObject).Subscribe(OnEventTimeChanged)
                .AddTo(this);
        }

        protected void OnEventTimeChanged(long TimeLeft)
        {
            // TimeLeft is in seconds; for example, 3725 becomes 1 hour, 2 minutes and 5 seconds
            // before ToReadableString formats it.
            TimeSpan Span = TimeSpan.FromSeconds(TimeLeft);

            if (Span.TotalSeconds > 0d)
            {
                TextTimer.SetLocalText(Span.ToReadableString(true));
                TextTimer.SetActiveOptimized(true);
            }
            else
            {
                // At zero or below, the timer is hidden and InitializeTimers re-reads the setting,
                // which may then start the remaining-time countdown if the event now reports
                // itself active.
                TextTimer.SetActiveOptimized(false);
                InitializeTimers();
            }
        }


        /// <summary>
        /// Active or collectible events only travel once the skin is loaded; before that, the click
        /// does nothing.
        /// </summary>
        public override void OnClicked()
        {
            // Upcoming events never start travel; they open the reminder popup only when a
            // reminder skin exists.
            if (EventSetting.IsUpcoming)
            {
                if (EventSetting.HasEventReminderSkin)
                {
                    GameScene.ControllerSettings.PopupManager.SelectLocationPopup.ManualHide();
                    GameScene.ControllerSettings.PopupManager.EventReminderPopup.Show(EventSetting);
                }
            }
            else if (IsSkinLoaded)
                DestinationEventManager.TravelToEvent(EventSetting);
        }

        protected override void SetAvailability(bool Availability)
        {
            // Until the skin is loaded, none of the three containers is shown.
            if (!IsSkinLoaded)
            {
                ContainerAvailable.SetActiveOptimized(false);
                ContainerNotAvailable.SetActiveOptimized(false);
                ContainerComingSoon.SetActiveOptimized(false);
                return;
            }

            // An event in none of the three phases changes nothing here, and the base availability
            // is not applied.
            if (EventSetting.IsUpcoming)
            {
                ContainerAvailable.SetActiveOptimized(false);
                ContainerNotAvailable.SetActiveOptimized(false);
                ContainerComingSoon.SetActiveOptimized(true);
            }
            else if (EventSetting.IsActive || EventSetting.IsCollectible)
            {
                if (EventSetting.IsActive)
                {
                    bool HasJoined = EventSetting.HasPlayerJoinedEvent;
                    TextJoinButton.SetActiveOptimized(!HasJoined);
                    TextVisitButton.SetActiveOptimized(HasJoined);
                    TextCollectButton.SetActiveOptimized(false);
                }
                else if (EventSetting.IsCollectible)
                {
                    TextJoinButton.SetActiveOptimized(false);
                    TextVisitButton.SetActiveOptimized(false);
                    TextCollectButton.SetActiveOptimized(true);
                }

                ContainerComingSoon.SetActiveOptimized(false);

                // Only active or collectible events reach the base handling of the available and
                // not-available containers.
                base.SetAvailability(Availability);
            }
        }
    }
}
