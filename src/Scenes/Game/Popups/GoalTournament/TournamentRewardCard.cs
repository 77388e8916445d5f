/*
 * Fills a tournament reward card with a localized rank label and one row per reward drop, showing
 * an icon and a quantity for each. Initialize builds the label from the reward's rank bounds, adds
 * rows from PrizeRowPreset through the DI container until there are enough, shows only as many
 * rows as there are drops, then fills them in order. GetIconForDrop maps each reward type to one
 * of the assigned sprites. Construct must have run through Zenject before Initialize, because
 * Initialize uses both injected services.
 */
namespace MelleVel.Scenes.Game.Popups.GoalTournament {
    using MelleVel.Localization;
    using MelleVel.Settings.Elements.GoalTournament;
    using MelleVel.GoalTournament;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;
    using System.Collections.Generic;

    public class TournamentRewardCard : MonoBehaviour {
        public GoalTournamentReward Reward;
        public TextMeshProUGUI      RankLabel;
        public TournamentRewardCardRow PrizeRowPreset;
        public Transform               PrizeRowsRoot;

        public Sprite MetacurrencyIcon;
        public Sprite GemsIcon;
        public Sprite WoodCrateIcon;
        public Sprite BronzeCrateIcon;
        public Sprite SilverCrateIcon;
        public Sprite GoldCrateIcon;
        public Sprite GoldJarIcon;
        public Sprite JarIcon;

        protected DiContainer       DiContainer;
        protected LocalizationManager LocalizationManager;

        /// <summary>
        /// Localization key resolved through LocalizationManager; virtual so a subclass can supply
        /// a different key.
        /// </summary>
        public virtual string TextTournamentRank => "[#Tournament.Rank]";

        /// <summary>
        /// Rows are reused across calls and only added, never removed; rows beyond the current
        /// number of drops are hidden until a later reward needs them again.
        /// </summary>
        public void Initialize(GoalTournamentReward reward) {
            Reward = reward;

            // A single rank gives "<Rank> 3"; a range such as 4 to 10 gives "<Rank> 4 - 10".
            if (Reward.RankMin == Reward.RankMax) {
                RankLabel.SetLocalText(LocalizationManager.Resolve(TextTournamentRank) + " " + Reward.RankMin);
            } else {
                RankLabel.SetLocalText(LocalizationManager.Resolve(TextTournamentRank) + " " + Reward.RankMin + " - " + Reward.RankMax);
            }

            List<GoalTournamentReward.RewardDrop> rewardDrops = Reward.RewardDrops;
            // Passing true includes inactive rows, so rows hidden by an earlier call are counted
            // and reused instead of recreated.
            TournamentRewardCardRow[]             prizeRows   = PrizeRowsRoot.GetComponentsInChildren<TournamentRewardCardRow>(true);

            // Creates only the shortfall: 5 drops and 3 existing rows add 2 rows; if the
            // difference is zero or negative, nothing is created.
            for (int i = rewardDrops.Count - prizeRows.Length, evidences = 0; evidences < i && evidences < rewardDrops.Count; evidences++) {
                DiContainer.InstantiatePrefabForComponent<TournamentRewardCardRow>(PrizeRowPreset.gameObject, PrizeRowsRoot);
            }

            // Queried again so the rows just created are part of the list that gets shown and
            // filled.
            prizeRows = PrizeRowsRoot.GetComponentsInChildren<TournamentRewardCardRow>(true);

            for (int i = 0; i < prizeRows.Length; i++) {
                prizeRows[i].gameObject.SetActive(i < rewardDrops.Count);
            }

            for (int i = 0; i < prizeRows.Length && i < rewardDrops.Count; i++) {
                TournamentRewardCardRow         prizeRow         = prizeRows[i];
                GoalTournamentReward.RewardDrop rewardDrop = rewardDrops[i];

                prizeRow.Icon.sprite = GetIconForDrop(rewardDrop);

                // Quantities under 100 get an "x" prefix, so 5 shows "x5" while 250 shows "250".
                if (rewardDrop.Quantity < 100) {
                    prizeRow.QuantityLabel.SetLocalText("x" + rewardDrop.Quantity);
                } else {
                    prizeRow.QuantityLabel.SetLocalText("" + rewardDrop.Quantity);
                }
            }
        }

        public Sprite GetIconForDrop(GoalTournamentReward.RewardDrop Drop) {
            switch (Drop.RewardType) {
                case GoalTournamentRewardType.Credit:
                    return MetacurrencyIcon;
                case GoalTournamentRewardType.Gems:
                    return GemsIcon;
                case GoalTournamentRewardType.WoodCrate:
                    return WoodCrateIcon;
                case GoalTournamentRewardType.BronzeCrate:
                    return BronzeCrateIcon;
                case GoalTournamentRewardType.SilverCrate:
                    return SilverCrateIcon;
                case GoalTournamentRewardType.GoldCrate:
                    return GoldCrateIcon;
                case GoalTournamentRewardType.GoldJar:
                    return GoldJarIcon;
                case GoalTournamentRewardType.Jars:
                    return JarIcon;
            }
            // Reward types not listed above fall through to null, leaving the row's Image without
            // a sprite.
            return null;
        }

        /// <summary>
        /// Called by Zenject during injection to store the container used for creating rows and the
        /// localization service.
        /// </summary>
        [Inject]
        public void Construct(DiContainer diContainer, LocalizationManager localizationManager) {
            DiContainer          = diContainer;
            LocalizationManager  = localizationManager;
        }
    }
}
