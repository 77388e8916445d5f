/*
 * Tournament reward card with an added header. Initialize sets the header title, then passes the
 * reward to the base card's own Initialize overload.
 */
using MelleVel.Localization;
using MelleVel.Scenes.Game.Popups.GoalTournament;
using MelleVel.Settings.Elements.GoalTournament;
using UnityEngine;
using TMPro;

namespace MelleVel.Scenes.Game.Popups.DestinationEvent.Leaderboard
{
    public class DestinationEventLeaderboardRewardCard : TournamentRewardCard
    {
        public TextMeshProUGUI TextHeader;
        
        public void Initialize(string pTitle, GoalTournamentReward pReward)
        {
            TextHeader.SetLocalText(pTitle);
            Initialize(pReward);
        }
    }
}
