/*
 * Shows a destination event's countdown in a TextMeshPro label and hides the object when there is
 * no event or it has ended. Refresh picks the remaining-time stream for an active event or the
 * time-until-start stream for an upcoming one. It subscribes OnTimeLeftChanged to that stream.
 * When the value falls below one, OnTimeLeftChanged calls Refresh again, so the label switches
 * streams or hides. Subscriptions stop when the object is disabled and are tied to this
 * component's lifetime.
 */
using MelleVel.DestinationEvent.Elements;
using MelleVel.Extensions;
using MelleVel.Localization;
using System;
using TMPro;
using UniRx;

namespace MelleVel.DestinationEvent
{
    public class DestinationEventCountdownLabel : BaseDestinationEventPopupElement
    {
        public TextMeshProUGUI Label;
        public TimerFormat Format;
        protected IDisposable Subscriber;

        public void OnEnable()
        {
            Refresh();
        }

        protected void Refresh()
        {
            // The old subscription is disposed first so only one stays alive when Refresh runs
            // again from OnTimeLeftChanged or a later OnEnable.
            if(Subscriber != null)
            {
                Subscriber.Dispose();
            }

            if (EventSetting == null || EventSetting.IsEnded)
            {
                gameObject.SetActiveOptimized(false);
                return;
            }

            if (EventSetting.IsActive)
            {
                Subscriber = EventSetting.TimeRemainingReactive
                    .TakeUntilDisable(gameObject)
                    .SampleAsTimer()
                    .Subscribe(OnTimeLeftChanged)
                    .AddTo(this);
            }
            else if (EventSetting.IsUpcoming)
            {
                Subscriber = EventSetting.TimeComingReactive
                    .TakeUntilDisable(gameObject)
                    .SampleAsTimer()
                    .Subscribe(OnTimeLeftChanged)
                    .AddTo(this);
            }
        }

        protected void OnTimeLeftChanged(long TimeLeft)
        {
            // An upcoming event reaching zero makes Refresh re-check the state and move on to the
            // remaining-time stream.
            if (TimeLeft < 1)
            {
                Refresh();
            }
            else
            {
                // The value is taken as whole seconds, so 3725 becomes 1 hour, 2 minutes, 5
                // seconds before formatting.
                var timeRemaining = TimeSpan.FromSeconds(TimeLeft);

                switch (Format)
                {
                    case TimerFormat.Digital:
                        Label.SetLocalText(timeRemaining.ToDigitalString());
                        break;
                    case TimerFormat.HourMinuteSecond:
                        Label.SetLocalText(timeRemaining.ToReadableString(true));
                        break;
                }
            }
        }

        public enum TimerFormat
        {
            Digital,
            HourMinuteSecond
        }
    }
}
