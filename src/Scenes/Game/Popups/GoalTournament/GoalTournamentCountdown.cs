/*
 * Shows the time left in the active tournament, re-reading ActiveTournamentEvent and
 * TimeManager.Time in every Update. The label is blanked when there is no active event or its end
 * time has been reached.
 */
using System;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Settings;
using TMPro;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.GoalTournament
{
    public class GoalTournamentCountdown : MonoBehaviour
    {
        public TextMeshProUGUI CountdownLabel;

        private GoalTournamentManager GoalTournamentManager;

        private void Update()
        {
            var TournamentEvent = GoalTournamentManager.ActiveTournamentEvent;

            // Don't have an active tournament
            // or the countdown is finished and we are waiting to collect the reward
            if (TournamentEvent == null || TournamentEvent.EndTime <= TimeManager.Time)
            {
                this.CountdownLabel.SetLocalText(string.Empty);
                return;
            }

            // For example, EndTime 5000 and Time 4000 leave 1000 seconds, which
            // ToReadableString(true) formats.
            long TimeRemaining = TournamentEvent.EndTime - TimeManager.Time;
            CountdownLabel.SetLocalText(TimeSpan.FromSeconds(TimeRemaining).ToReadableString(true));
        }

        [Inject]
        void Construct(GoalTournamentManager goalTournamentManager)
        {
            GoalTournamentManager = goalTournamentManager;
        }
    }
}
