using System.Collections.Generic;
using System.Linq;
using MelleVel.Achievement.Settings;
using MelleVel.Assets;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Persisting.Base;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;
using MelleVel.State.Elements;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Achievement
{
    /// <summary>
    /// Holds the achievement definitions from the settings against the player's saved progress:
    /// reported goal values mark tiers as achieved, and AchievementTierAchieved counts the tiers
    /// that are achieved but not yet claimed.
    /// </summary>
    public class AchievementManager : BasePersistingSubManager
    {
        #region Core
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected LocalizationManager LocalizationManager;
        protected DiContainer DiContainer;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, LocalizationManager localizationManager, DiContainer diContainer)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            LocalizationManager = localizationManager;
            DiContainer = diContainer;
        }

        /// <summary>
        /// Created on first use through the container, which injects this manager back into it.
        /// </summary>
        protected AchievementProcessor mProcessor;
        public AchievementProcessor Processor
        {
            get
            {
                if (mProcessor == null)
                {
                    mProcessor = DiContainer.Instantiate<AchievementProcessor>();
                }
                return mProcessor;
            }
        }

        /// <summary>
        /// Number of achieved tiers still waiting to be claimed; the claim in AchievementItem
        /// lowers it by one.
        /// </summary>
        protected ReactiveProperty<int> mAchievementTierAchieved;
        public ReactiveProperty<int> AchievementTierAchieved
        {
            get
            {
                if (mAchievementTierAchieved == null)
                {
                    mAchievementTierAchieved = new ReactiveProperty<int>(0);
                }
                return mAchievementTierAchieved;
            }
        }

        /// <summary>
        /// Needs the achievement icon switched on in the defaults, and then either one finished
        /// season or at least PlotsInUseForAchievements plots in use on the main farm. False while
        /// no player state is loaded.
        /// </summary>
        public bool AreAchivementsUnlocked
        {
            get
            {
                if (PlayerStateManager == null || !PlayerStateManager.IsStateLoaded)
                {
                    return false;
                }

                var Defaults = GameSettingsManager.Setting.Defaults;
                return Defaults.AchievementIconActive &&
                    (PlayerStateManager.State.Season >= 1 || PlayerStateManager.State.PlotsInUseCount >= Defaults.PlotsInUseForAchievements);
            }
        }

        public override void OnGameStateLoaded()
        {
            RefreshClaimableCount();
        }
        #endregion

        #region Achievements
        /// <summary>
        /// Definitions that can be shown and progressed: at least one tier, and goal data that
        /// names an existing plot index or business for the goals that need one.
        /// </summary>
        public List<AchievementSetting> GetValidAchievements()
        {
            return GameSettingsManager.Setting.Achievements.Where(IsValidAchievement).ToList();
        }

        protected bool IsValidAchievement(AchievementSetting Achievement)
        {
            if (Achievement == null || Achievement.Tiers == null || Achievement.Tiers.Count == 0)
            {
                return false;
            }

            if (Achievement.GoalType == AchievementGoalType.WaterPlotXTimes)
            {
                int PlotIndex;
                return int.TryParse(Achievement.GoalTypeData, out PlotIndex) && PlotIndex >= 0;
            }

            if (Achievement.GoalType == AchievementGoalType.WaterBusinessXTimes)
            {
                return !string.IsNullOrEmpty(Achievement.GoalTypeData) && GameSettingsManager.GetBusinessSetting(Achievement.GoalTypeData) != null;
            }

            return true;
        }

        /// <summary>
        /// Without goal data any achievement of the type counts; with it only the one with that
        /// data does. Finished achievements (every tier achieved) are not active.
        /// </summary>
        public bool HasActiveAchievement(AchievementGoalType GoalType, string GoalData = null)
        {
            if (PlayerStateManager == null || !PlayerStateManager.IsStateLoaded)
            {
                return false;
            }

            return GetValidAchievements()
                .Where(x => x.GoalType == GoalType && (GoalData == null || (x.GoalTypeData ?? string.Empty) == GoalData))
                .Any(x => PlayerStateManager.State.AchievementsState.GetActiveTier(x) != null);
        }

        /// <summary>
        /// Reports the value of a goal without goal data.
        /// </summary>
        public void Trigger(AchievementGoalType GoalType, Currency Value, bool IsTotal = true)
        {
            Trigger(GoalType, string.Empty, Value, IsTotal);
        }

        /// <summary>
        /// Marks, in tier order, every tier whose target the value reaches, for each achievement of
        /// this type and goal data. With IsTotal the value is the goal's current total; otherwise it
        /// is first added to the saved tally of the goal and the new tally is used. Nothing happens
        /// while achievements are locked.
        /// </summary>
        public void Trigger(AchievementGoalType GoalType, string GoalData, Currency Value, bool IsTotal = true)
        {
            if (!AreAchivementsUnlocked)
            {
                return;
            }

            GoalData = GoalData ?? string.Empty;
            if (!IsTotal)
            {
                Value = Processor.AddStat(Processor.GetGoalKey(GoalType, GoalData), Value);
            }
            double Total = Currency.IsNull(Value) ? 0 : Value.ToDouble();

            foreach (var Achievement in GetValidAchievements().Where(x => x.GoalType == GoalType && (x.GoalTypeData ?? string.Empty) == GoalData))
            {
                CheckTiers(Achievement, Total);
            }
        }

        /// <summary>
        /// Tiers are in order of progression, so checking stops at the first target not reached.
        /// Each newly achieved tier adds one to AchievementTierAchieved.
        /// </summary>
        protected void CheckTiers(AchievementSetting Achievement, double Total)
        {
            var AchievementsState = PlayerStateManager.State.AchievementsState;
            var ActiveTier = AchievementsState.GetActiveTier(Achievement);
            while (ActiveTier != null && Total >= ActiveTier.Target)
            {
                AchievementsState.SetTierAchieve(Achievement, ActiveTier);
                AchievementTierAchieved.Value++;
                ActiveTier = AchievementsState.GetActiveTier(Achievement);
            }
        }

        /// <summary>
        /// Called by the menu each time it is enabled; once achievements are unlocked, it reports
        /// the goals whose values come from the save, so progress made before the unlock counts.
        /// </summary>
        public void OnAchievementsUnlocked()
        {
            if (!AreAchivementsUnlocked)
            {
                return;
            }

            Processor.OnLevelUp();
            Processor.OnCollectEventStrains();
            Processor.OnStrainUnlocked(BusinessTreeTypes.Common);
            Processor.OnStrainUnlocked(BusinessTreeTypes.Uncommon);
            Processor.OnStrainUnlocked(BusinessTreeTypes.Rare);
            Processor.OnStrainUnlocked(BusinessTreeTypes.Elite);
            Processor.OnStrainUnlocked(BusinessTreeTypes.Legendary);
            Processor.OnFacebookConnected();
            Processor.OnFacebookLike();
            Processor.OnTwitterFollow();
            Processor.OnInstagramFollow();
            Processor.OnCheckPlayGame();
        }

        /// <summary>
        /// Brings the saved achievement state up to date before the popup sorts its rows: tiers
        /// reached by the current values are marked, each achievement gets its sort group
        /// (claimable, completed or in progress), and the claimable count is recounted.
        /// </summary>
        public void RefreshPersistingAchievements()
        {
            bool IsUnlocked = AreAchivementsUnlocked;
            if (IsUnlocked)
            {
                Processor.OnCheckPlayGame();
            }

            var AchievementsState = PlayerStateManager.State.AchievementsState;
            foreach (var Achievement in GetValidAchievements())
            {
                if (IsUnlocked)
                {
                    CheckTiers(Achievement, Processor.GetCurrentValue(Achievement));
                }

                var State = AchievementsState.GetAchievementState(Achievement.ID);
                if (AchievementsState.GetAchievedUnclaimedTiers(Achievement).Count > 0)
                {
                    State.OrderType = AchievementOrderType.Claimable;
                }
                else if (AchievementsState.IsAllTiersAchieved(Achievement))
                {
                    State.OrderType = AchievementOrderType.Completed;
                }
                else
                {
                    State.OrderType = AchievementOrderType.CurrentTier;
                }
            }

            RefreshClaimableCount();
        }

        protected void RefreshClaimableCount()
        {
            if (PlayerStateManager == null || !PlayerStateManager.IsStateLoaded)
            {
                return;
            }
            AchievementTierAchieved.Value = PlayerStateManager.State.AchievementsState.GetAchievedUnclaimedTiersCount(GetValidAchievements());
        }
        #endregion

        #region Presentation
        /// <summary>
        /// Resolves "[#Achievements.{GoalType}]" and fills in {count} with the tier target (hours
        /// with two decimals for PlayGame), {plot} with the ordinal of a plot goal's one-based plot
        /// and {business} with the business name of a business goal.
        /// </summary>
        public string GetAchievementText(AchievementSetting Achievement, AchievementTierSetting Tier)
        {
            string Count = Achievement.GoalType == AchievementGoalType.PlayGame
                ? Tier.Target.ToString("n2")
                : ((Currency)Tier.Target).ToString(true);

            string Text = LocalizationManager.Resolve("[#Achievements." + Achievement.GoalType + "]").Replace("{count}", Count);

            int PlotIndex;
            if (Achievement.GoalType == AchievementGoalType.WaterPlotXTimes && int.TryParse(Achievement.GoalTypeData, out PlotIndex))
            {
                Text = Text.Replace("{plot}", (PlotIndex + 1).Ordinal());
            }

            if (Achievement.GoalType == AchievementGoalType.WaterBusinessXTimes)
            {
                var Business = GameSettingsManager.GetBusinessSetting(Achievement.GoalTypeData);
                if (Business != null)
                {
                    Text = Text.Replace("{business}", LocalizationManager.Resolve(Business.Name));
                }
            }

            return Text;
        }

        /// <summary>
        /// Achievement icons come from the goal icon set; a missing name gives the default sprite.
        /// </summary>
        public Sprite GetAchievementIcon(AchievementSetting Achievement)
        {
            return AssetResources.Instance.GetGoalIcon(Achievement.IconName);
        }

        public bool IsCrateReward(AchievementRewardType RewardType)
        {
            return RewardType == AchievementRewardType.WoodCrate ||
                RewardType == AchievementRewardType.BronzeCrate ||
                RewardType == AchievementRewardType.SilverCrate ||
                RewardType == AchievementRewardType.GoldCrate;
        }

        /// <summary>
        /// The first crate with the matching skin, or null for rewards that are not crates or a
        /// skin with no crate in the settings.
        /// </summary>
        public CrateSetting GetCrateSetting(AchievementRewardType RewardType)
        {
            switch (RewardType)
            {
                case AchievementRewardType.WoodCrate:
                    return GameSettingsManager.Setting.Crates.FindByType(CrateSkinType.Wood);
                case AchievementRewardType.BronzeCrate:
                    return GameSettingsManager.Setting.Crates.FindByType(CrateSkinType.Bronze);
                case AchievementRewardType.SilverCrate:
                    return GameSettingsManager.Setting.Crates.FindByType(CrateSkinType.Silver);
                case AchievementRewardType.GoldCrate:
                    return GameSettingsManager.Setting.Crates.FindByType(CrateSkinType.Gold);
            }
            return null;
        }
        #endregion
    }
}
