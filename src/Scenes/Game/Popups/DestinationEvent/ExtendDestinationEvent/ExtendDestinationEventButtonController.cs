/*
 * Shows a countdown on the extend-event button until the deadline for buying extra time, and hides
 * the button when extension is not allowed. On enable the label is bound to a localized template
 * and the deadline is computed as the event's actual end time plus a per-location allowance. Each
 * frame, Update fills the template's time parameter and refreshes the label while time remains,
 * and hides the label once the deadline has passed.
 */
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Elements;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings;
using UnityEngine;
using TMPro;
using MelleVel.GameTime;
using System;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.DestinationEvent.ExtendDestinationEvent
{
    public class ExtendDestinationEventButtonController : BaseDestinationEventPopupElement
    {
        protected LocalizedText TimerLocalizedText;
        protected LocalizedTextParameters TimerTextLocalized;
        
        public string TimerText;

        public TextMeshProUGUI TextTimeLeft;

        protected long EndTime;

        protected DestinationEventManager DestinationEventManager;
        protected GameSettingsManager GameSettingsManager;

        public void OnEnable()
        {
            // The inspector string is converted into a parameterised template whose "time"
            // parameter Update fills every frame.
            TimerTextLocalized = TimerText;

            TimerLocalizedText = TextTimeLeft.GetLocalizedText();
            TextTimeLeft.SetLocalText(TimerTextLocalized);

            if (EventSetting.EventState.IsExtendTimeAllowed)
            {
                var ExtraTimeAllowedWithIn = GameSettingsManager.GetLocationDefaults(EventSetting.LocationID).ExtraTimeAllowedWithIn;
                // Example: an actual end time of 1000 and an allowance of 3600 give a deadline of
                // 4600, in the same seconds that Update passes to TimeSpan.FromSeconds.
                EndTime = EventSetting.ActualEndTime + ExtraTimeAllowedWithIn;
            }
            else
            {
                // Once deactivated, the component no longer receives Update, so no countdown runs
                // for a disallowed extension.
                gameObject.SetActive(false);
            }
        }

        public void Update()
        {
            // Example: with EndTime 4600 and a current time of 4500, the label shows a readable
            // form of 100 seconds.
            if (EndTime > TimeManager.Time)
            {
                string TimeString = TimeSpan.FromSeconds(EndTime - TimeManager.Time).ToReadableString();

                TimerTextLocalized.SetParameter("time", TimeString);
                TimerLocalizedText.Refresh();
                
                TextTimeLeft.gameObject.SetActiveOptimized(true);
            }
            else
            {
                // After the deadline only the label is hidden; the button object itself stays
                // active.
                TextTimeLeft.gameObject.SetActiveOptimized(false);
            }
        }

        [Inject]
        public void Construct(DestinationEventManager destinationEventManager, GameSettingsManager gameSettingsManager)
        {
            DestinationEventManager = destinationEventManager;
            GameSettingsManager = gameSettingsManager;
        }
    }
}
