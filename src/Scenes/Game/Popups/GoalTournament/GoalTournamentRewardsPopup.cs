/*
 * Lists every reward for the player in the next tournament and counts down to its end or its
 * start. OnEnable adds reward cards under RewardsRoot until there are enough, then initializes
 * them in child order. Update calls Refresh each frame, which picks the title and countdown from
 * whether the tournament is live.
 */
using System.Collections.Generic;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.State;
using TMPro;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.GoalTournament
{
    public class GoalTournamentRewardsPopup : BasePopup
    {
        public Transform RewardsRoot;
        public TournamentRewardCard PrizeCardPreset;
        public TextMeshProUGUI BonusDescriptionLabel;

        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI CountdownLabel;

        protected GoalTournamentEvent Tournament;
        protected PlayerStateManager PlayerStateManager;
        protected MelleVel.GoalTournament.GoalTournamentManager GoalTournamentManager;
        protected DiContainer DiContainer;

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, MelleVel.GoalTournament.GoalTournamentManager goalTournamentManager, DiContainer diContainer)
        {
            PlayerStateManager = playerStateManager;
            GoalTournamentManager = goalTournamentManager;
            DiContainer = diContainer;
        }

        public override InventoryFlag HasInventory => InventoryFlag.All;

        public void OnEnable()
        {
            Tournament = GoalTournamentManager.NextTournamentEvent;
            List<GoalTournamentReward> rewards = Tournament.GetRewardsFromPlayerState(PlayerStateManager);
            
            TournamentRewardCard[] allEntries = RewardsRoot.GetComponentsInChildren<TournamentRewardCard>();

            // Only the missing cards are created. For example, 8 rewards and 5 existing cards
            // spawn 3. When there are more cards than rewards, the count is negative and nothing
            // spawns, and the extra cards keep their old contents.
            int entriesToSpawn = rewards.Count - allEntries.Length; //only spawn how many we need to fit our data
            for (int i = 0; i < entriesToSpawn && i < rewards.Count; i++)
            {
                DiContainer.InstantiatePrefabForComponent<TournamentRewardCard>(PrizeCardPreset.gameObject, RewardsRoot);
            }

            // The children are queried again so the newly spawned cards are included in the
            // pairing.
            allEntries = RewardsRoot.GetComponentsInChildren<TournamentRewardCard>();
            for (int i = 0; i < allEntries.Length && i < rewards.Count; i++)
            {
                TournamentRewardCard row = allEntries[i];
                GoalTournamentReward reward = rewards[i];

                row.Initialize(reward);
            }

            BonusDescriptionLabel.SetLocalText(Tournament.BonusDescription);
        }

        public void Refresh()
        {
            // Any state other than live is shown as "starting soon", with the countdown measured
            // to StartTime.
            if (Tournament.IsActive)
            {
                TitleLabel.SetLocalText("[#Tournament.Active]");

                long timeLeft = Tournament.EndTime - TimeManager.Time;
                CountdownLabel.SetLocalText(System.TimeSpan.FromSeconds(timeLeft).ToReadableString());
            }
            else
            {
                TitleLabel.SetLocalText("[#Tournament.StartingSoon]");

                long timeLeft = Tournament.StartTime - TimeManager.Time;
                CountdownLabel.SetLocalText(System.TimeSpan.FromSeconds(timeLeft).ToReadableString());
            }
        }

        public void Update()
        {
            Refresh();
        }
    }
}
