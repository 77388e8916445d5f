/*
 * Shows the tournament the player is in. On enable it caches the active event, writes its bonus
 * text and refreshes the GoalTournamentLeaderboard on the same GameObject. Every frame Update
 * compares TimeManager.Time with the cached end time. Once that time is reached, it opens the
 * collect rewards popup and hides itself.
 */
using MelleVel.Base;
using MelleVel.GameTime;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Settings.Elements.GoalTournament;
using TMPro;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.GoalTournament
{
    public class GoalTournamentActivePopup : BasePopup
    {
        public TextMeshProUGUI BonusDescriptionLabel;

        /// <summary>
        /// Set on each enable and read by Refresh and Update.
        /// </summary>
        private GoalTournamentEvent Tournament;
        private GoalTournamentManager GoalTournamentManager;
        private GameScene GameScene;

        void OnEnable()
        {
            Tournament = GoalTournamentManager.ActiveTournamentEvent;
            if (Tournament != null)
            {
                Refresh();
            }
        }

        public void Refresh()
        {
            BonusDescriptionLabel.SetLocalText(Tournament.BonusDescription);
            // Requires a GoalTournamentLeaderboard component on this same GameObject.
            GetComponent<GoalTournamentLeaderboard>().Refresh();
        }

        public void Update()
        {
            long currentTime = TimeManager.Time;
            long endTime = Tournament.EndTime;

            // The check uses >=, so the switch also happens on the exact end second.
            if (currentTime >= endTime)
            {
                this.GameScene.ControllerSettings.PopupManager.GoalTournamentCollectRewardsPopup.Show();
                this.ManualHide();
                return;
            }
        }

        [Inject]
        void Construct(GoalTournamentManager goalTournamentManager, GameScene gameScene)
        {
            GoalTournamentManager = goalTournamentManager;
            GameScene = gameScene;
        }
    }

}
