/*
 * Drives the location-select button. It hides the content until locations are unlocked, keeps the
 * badges and event timer in step with settings and event state, and shows an event reminder popup
 * after an idle delay. OnEnable subscribes to settings, to the soonest-ending active event and to
 * the soonest-coming upcoming event, and each of these subscriptions calls Refresh. All of them
 * end when the GameObject is disabled. Refresh toggles the badges and, while an event is active,
 * sends its remaining time to OnTimerChange. ShowEventTeaserPopup first picks an unseen active
 * event that has a reminder skin and otherwise falls back to the next upcoming event, gated by a
 * per-event cooldown in player state.
 */
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Popups.EventReminder;
using MelleVel.Settings;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State;
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Location
{
    public class LocationButtonController : MonoBehaviour
    {
        public GameObject ContentRoot;
        public GameObject BadgeRoot;
        public GameObject EventBadgeRoot;
        public TextMeshProUGUI TimerText;

        /// <summary>
        /// Holds the idle teaser timer; it is disposed before a new one starts, so re-enabling does
        /// not stack timers.
        /// </summary>
        protected IDisposable CachedTimer;
        protected GameScene GameScene;
        protected LocationManager LocationManager;
        protected DestinationEventManager DestinationEventManager;
        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;

        /// <summary>
        /// The active event that ends soonest, or null if none; it is recomputed on every access.
        /// </summary>
        protected DestinationEventSetting ActiveAvailableEvent => DestinationEventManager.ActiveEventsSetting
                .OrderBy(x => x.TimeRemaining)
                .FirstOrDefault();
        /// <summary>
        /// The upcoming event that starts soonest, or null if none; it is recomputed on every
        /// access.
        /// </summary>
        protected DestinationEventSetting NextUpcomingEvent => DestinationEventManager.UpcomingEventsSetting
                .OrderBy(x => x.TimeComing).FirstOrDefault();
        protected bool IsEventAvailableForSeen => DestinationEventManager.ActiveEventsSetting.Any(e => !e.HasPlayerSeenEventIntro);
        protected bool IsEventAvailable => DestinationEventManager.ActiveEventsSetting.Any(e => e.IsActive);

        [Inject]
        public void Construct(LocationManager locationManager, GameScene gameScene, DestinationEventManager destinationEventManager, PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager)
        {
            this.LocationManager = locationManager;
            GameScene = gameScene;
            DestinationEventManager = destinationEventManager;
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
        }
        public void OnEnable()
        {
            // While locations are locked, the content is hidden and no subscriptions or timer are
            // set up.
            if (LocationManager.AreLocationUnlocked == false)
            {
                ContentRoot.SetActiveOptimized(false);
                return;
            }

            ContentRoot.SetActiveOptimized(true);
            // TakeUntilDisable ends each stream on disable and AddTo disposes it with the
            // component, so each enable starts a fresh set.
            GameSettingsManager.SettingsReactive.TakeUntilDisable(gameObject)
                .Subscribe(_ =>
                {
                    Refresh();
                })
                .AddTo(this);

            // Only the event chosen at enable time is watched; if another event later becomes the
            // soonest, it is not tracked until the next enable.
            if (ActiveAvailableEvent != null)
                ActiveAvailableEvent.IsActiveReactive.TakeUntilDisable(gameObject)
                .Subscribe(_ =>
                {
                    Refresh();
                })
                .AddTo(this);

            if (NextUpcomingEvent != null)
                NextUpcomingEvent.IsActiveReactive.TakeUntilDisable(gameObject)
                .Subscribe(_ =>
                {
                    Refresh();
                })
                .AddTo(this);

            // While an event is being visited, no teaser timer starts.
            if (LocationManager.IsVisitingEvent)
                return;
            CachedTimer.SafeDispose();
            // The timer fires once after AutoEventTeaserIdleTime seconds, unless the object is
            // disabled first.
            CachedTimer = Observable.Timer(TimeSpan.FromSeconds(GameSettingsManager.DefaultLocationDefaults.AutoEventTeaserIdleTime))
                    .TakeUntilDisable(gameObject)
                    .Subscribe(_ =>
                    {
                        ShowEventTeaserPopup();
                    })
                .AddTo(this);
        }
        protected void OnTimerChange(long RemainingTime)
        {
            // RemainingTime is whole seconds; for example, 90 becomes a span of 1 minute 30
            // seconds before formatting.
            TimerText.SetText(TimeSpan.FromSeconds(RemainingTime).ToReadableString(2));
        }
        public void OnClicked()
        {
            GameScene.ControllerSettings.PopupManager.SelectLocationPopup.Show();
        }
        public void Refresh()
        {
            int CollectibleEventCount = DestinationEventManager.CollectibleEventsSettings.Count;
            // The badge shows when any event is collectible or any active event's intro has not
            // been seen.
            BadgeRoot.SetActiveOptimized(CollectibleEventCount > 0 || IsEventAvailableForSeen);
            EventBadgeRoot.SetActiveOptimized(IsEventAvailable);
            if (IsEventAvailable)
            {
                // The timer follows the first active event in list order, which may differ from
                // the soonest-ending ActiveAvailableEvent.
                DestinationEventManager.ActiveEventsSetting.FirstOrDefault()
                    .TimeRemainingReactive
                    .SampleAsTimer()
                    .TakeUntilDisable(gameObject)
                    .Subscribe(OnTimerChange)
                    .AddTo(this);
            }
        }
        protected void ShowEventTeaserPopup()
        {
            EventReminderPopup EventReminderPopup = GameScene.ControllerSettings.PopupManager.EventReminderPopup;

            // An event qualifies if it is active, not joined, its intro is unseen and it has a
            // reminder skin; the one ending soonest wins.
            var EventSetting = DestinationEventManager.ActiveEventsSetting
                .Where(x => x.HasPlayerJoinedEvent == false
                    && x.HasPlayerSeenEventIntro == false
                    && x.HasEventReminderSkin)
                .OrderBy(x => x.TimeRemaining)
                .FirstOrDefault();

            if (EventSetting != null)
            {
                // Waits for the skin download; FirstOrDefault takes the first true value and
                // completes, so the popup shows at most once per call, and it never shows if the
                // object is disabled first.
                EventSetting.SkinBundle.HasDownloaded
                    .TakeUntilDisable(gameObject)
                    .FirstOrDefault(x => x == true)
                    .Subscribe(HasSkin =>
                    {
                        if (HasSkin)
                        {
                            // Marking the intro as seen stops this event from being picked again
                            // and from counting toward the badge at the next Refresh.
                            EventSetting.HasPlayerSeenEventIntro = true;
                            EventReminderPopup.Show(EventSetting);
                        }
                    })
                    .AddTo(this);
            }
            else
            {
                var DestinationState = PlayerStateManager.State.DestinationState;
                if (NextUpcomingEvent != null && NextUpcomingEvent.HasEventReminderSkin)
                {
                    // For the event already reminded, the popup shows again only once the stored
                    // cooldown exceeds EventReminderCoolDown, and the cooldown then resets to 0.
                    if (DestinationState.EventReminded == NextUpcomingEvent.EventID)
                    {
                        if (DestinationState.EventReminderCoolDown > GameSettingsManager.DefaultLocationDefaults.EventReminderCoolDown)
                        {
                            DestinationState.EventReminderCoolDown = 0;
                            EventReminderPopup.Show(NextUpcomingEvent);
                        }
                    }
                    else
                    {
                        // On the first reminder for this event, its ID is recorded, the cooldown
                        // reset and the popup shown at once.
                        DestinationState.EventReminded = NextUpcomingEvent.EventID;
                        DestinationState.EventReminderCoolDown = 0;
                        EventReminderPopup.Show(NextUpcomingEvent);
                    }
                }
            }
        }
    }
}
