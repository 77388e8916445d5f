using System;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings.Elements.DestinationEvent;
using TMPro;
using UniRx;
using UnityEngine;

namespace MelleVel.EventReminder
{
    /// <summary>
    /// Body of the event reminder popup for an upcoming event: its title and the time left until
    /// it starts, counting down while shown.
    /// </summary>
    public class EventReminderComponent : MonoBehaviour
    {
        public TextMeshProUGUI TextTitle;
        public TextMeshProUGUI TextTimer;
        /// <summary>
        /// Shown instead of the timer once the event has started.
        /// </summary>
        public GameObject ContainerStarted;

        protected DestinationEventSetting EventSetting;
        protected IDisposable TimerSubscriber;

        public void Setup(DestinationEventSetting EventSetting)
        {
            this.EventSetting = EventSetting;

            if (TextTitle != null)
                TextTitle.SetLocalText(EventSetting.Title);

            InitializeTimer();
        }

        public void OnEnable()
        {
            if (EventSetting != null)
                InitializeTimer();
        }

        protected void InitializeTimer()
        {
            // Only one countdown writes to the timer at a time.
            if (TimerSubscriber != null)
                TimerSubscriber.Dispose();
            TimerSubscriber = null;

            if (EventSetting.IsUpcoming && gameObject.activeInHierarchy)
            {
                TimerSubscriber = EventSetting.TimeComingReactive.SampleAsTimer().TakeUntilDisable(gameObject).Subscribe(OnTimeComingChanged).AddTo(this);
            }
            else
            {
                OnTimeComingChanged(EventSetting.IsUpcoming ? EventSetting.TimeComing : 0);
            }
        }

        protected void OnTimeComingChanged(long TimeLeft)
        {
            var Started = TimeLeft <= 0;

            if (TextTimer != null)
            {
                TextTimer.SetActiveOptimized(!Started);
                if (!Started)
                    TextTimer.SetLocalText(TimeSpan.FromSeconds(TimeLeft).ToReadableString(true));
            }

            if (ContainerStarted != null)
                ContainerStarted.SetActiveOptimized(Started);
        }
    }
}
