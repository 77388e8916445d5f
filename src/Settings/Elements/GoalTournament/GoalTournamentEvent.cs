/*
 * A tournament event loaded from settings, with a time window, optional bonuses and four
 * cash-threshold reward tiers. The player's tier is chosen from cash or from the tier already
 * joined, then the matching rank rewards are looked up in GameSettingsManager. Zenject calls
 * Construct to supply the localization and settings managers; the reward, score and description
 * members read these fields, so they need Construct to have run first. The activity checks compare
 * StartTime and EndTime against TimeManager.Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.GameTime;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;
using Newtonsoft.Json;
using Zenject;

namespace MelleVel.Settings.Elements.GoalTournament
{
    public class GoalTournamentEvent
    {
        [NonSerialized][JsonIgnore] protected LocalizationManager LocalizationManager;
        [NonSerialized][JsonIgnore] protected GameSettingsManager GameSettingsManager;

        [JsonProperty("tournamentID")]
        public string Id { get; set; }

        [JsonProperty("startTime")]
        public long StartTime { get; set; }

        [JsonProperty("duration")]
        public long Duration { get; set; }

        [JsonIgnore]
        public long EndTime
        {
            get { return StartTime + Duration; }
        }

        [JsonProperty("bonuses")]
        public GoalTournamentEventBonus[] Bonuses { get; set; }

        [JsonProperty("tier1Reward")]
        public string Tier1Reward { get; set; }

        [JsonProperty("tier1CashMin")]
        public double Tier1CashMin { get; set; }

        [JsonProperty("tier2Reward")]
        public string Tier2Reward { get; set; }

        [JsonProperty("tier2CashMin")]
        public double Tier2CashMin { get; set; }

        [JsonProperty("tier3Reward")]
        public string Tier3Reward { get; set; }

        [JsonProperty("tier3CashMin")]
        public double Tier3CashMin { get; set; }

        [JsonProperty("tier4Reward")]
        public string Tier4Reward { get; set; }

        [JsonProperty("tier4CashMin")]
        public double Tier4CashMin { get; set; }

        /// <summary>
        /// Checks thresholds from highest to lowest with strict greater-than. With Tier2/3/4
        /// minimums of 1000/10000/100000, cash 5000 gives Tier2Reward and cash exactly 10000 also
        /// gives Tier2Reward. The cast throws if State is not a GrowLocationState.
        /// </summary>
        public string GetPlayerRewardTier(PlayerStateManager PlayerStateManager)
        {
            var playerCash = ((GrowLocationState)PlayerStateManager.State).Cash.Value;
            if (playerCash > (MelleVel.DataTypes.Currency)Tier4CashMin) return Tier4Reward;
            if (playerCash > (MelleVel.DataTypes.Currency)Tier3CashMin) return Tier3Reward;
            if (playerCash > (MelleVel.DataTypes.Currency)Tier2CashMin) return Tier2Reward;
            return Tier1Reward;
        }

        public List<GoalTournamentReward> GetRewardsFromPlayerState(PlayerStateManager PlayerStateManager)
        {
            var playerRewardTier = this.GetPlayerRewardTier(PlayerStateManager);
            // A tier the player already joined overrides the cash-based tier, so later cash
            // changes do not move them between tiers.
            if (PlayerStateManager.State.GoalTournamentState != null && !string.IsNullOrEmpty(PlayerStateManager.State.GoalTournamentState.JoinedTier))
            {
                playerRewardTier = PlayerStateManager.State.GoalTournamentState.JoinedTier;
            }

            return this.GetRewardsByTier(playerRewardTier);
        }

        /**
          * Find tiers with a matching tier revard id
          * sort tiers by the tier.RankMin, which is the min spot the player has to be in to receive this reward
          */
        public List<GoalTournamentReward> GetRewardsByTier(string rewardTier)
        {
            var allTiers = this.GameSettingsManager.Setting.GoalTournamentRewards;

            // Returns rewards in ascending RankMin order, so index 0 covers the best ranks.
            var matchingTiers = this.GameSettingsManager.Setting.GoalTournamentRewards.FindAll(r => r.TierId == rewardTier);
            matchingTiers.Sort((a, b) => a.RankMin.CompareTo(b.RankMin));
            return matchingTiers;
        }

        /**
         * Find the tier the player belongs to, then find the placement at the highest level tmm
         */
        public GoalTournamentReward GetRewardByRank(string tier, int rank)
        {
            // Takes the first reward whose inclusive RankMin..RankMax range holds rank. If none
            // matches, it falls back to the last entry, the one with the highest RankMin, so the
            // tier needs at least one reward.
            var rewards = GetRewardsByTier(tier);
            for (var i = 0; i < rewards.Count; i++)
            {
                var reward = rewards[i];
                if (rank >= reward.RankMin && rank <= reward.RankMax)
                {
                    return reward;
                }
            }

            return rewards[rewards.Count - 1];
        }

        // See a higher reward tier than they are currently in
        public GoalTournamentReward GetNextRewardByRank(string tier, int rank)
        {
            var rewards = GetRewardsByTier(tier);
            // The IndexOf lookup below depends on GetRewardByRank returning one of the rewards of
            // this same tier.
            var reward = GetRewardByRank(tier, rank);

            var index = rewards.IndexOf(reward);
            // Index 0 already holds the best ranks, so there is no higher reward to show.
            if (index == 0) return null;

            return rewards[index - 1];
        }

        public int GetScoreForCrateType(CrateSkinType crateType)
        {
            int result = 0;
            // Crate types other than these four score 0.
            switch (crateType)
            {
                case CrateSkinType.Wood:
                    result = this.GameSettingsManager.Setting.Defaults.TournamentWoodGoalScore;
                    break;
                case CrateSkinType.Bronze:
                    result =  this.GameSettingsManager.Setting.Defaults.TournamentBronzeGoalScore;
                    break;
                case CrateSkinType.Silver:
                    result = this.GameSettingsManager.Setting.Defaults.TournamentSilverGoalScore;
                    break;
                case CrateSkinType.Gold:
                    result = this.GameSettingsManager.Setting.Defaults.TournamentGoldGoalScore;
                    break;
            }
            return result;
        }

        #region Bonuses

        public double GetBonusValue(GoalTournamentBonusType bonusType)
        {
            double bonusVluae = 0;
            if (Bonuses != null)
            {
                // Only the first bonus of a given type counts; with no bonuses or no match the
                // value stays 0.
                var bonus = Bonuses.Where(x => x.BonusType == bonusType).FirstOrDefault();
                if (bonus != null)
                {
                    bonusVluae = bonus.BonusValue;
                }
            }

            return bonusVluae;
        }

        public bool HasBonus(GoalTournamentBonusType bonusType)
        {
            return Bonuses != null && Bonuses.Where(x => x.BonusType == bonusType).Count() > 0;
        }

        [JsonIgnore]
        public string BonusDescription
        {
            get
            {
                // The template's "{bonuses}" placeholder gets a comma-separated list of the Profit
                // and XP lines, each with its "{multiplier}" filled in. With neither bonus present
                // the whole description is empty.
                var description = LocalizationManager.Resolve("[#Tournament.Bonus.Description]");
                var bonusesDescriptions = new List<string>();

                if (this.HasBonus(GoalTournamentBonusType.Profit))
                {
                    bonusesDescriptions.Add(LocalizationManager.Resolve("[#Tournament.Bonus.Profit]").Replace("{multiplier}", MelleVel.DataTypes.Currency.Create(GetBonusValue(GoalTournamentBonusType.Profit)).ToString(true)));
                }

                if (this.HasBonus(GoalTournamentBonusType.XP))
                {
                    bonusesDescriptions.Add(LocalizationManager.Resolve("[#Tournament.Bonus.XP]").Replace("{multiplier}", MelleVel.DataTypes.Currency.Create(GetBonusValue(GoalTournamentBonusType.XP)).ToString(true)));
                }

                if (bonusesDescriptions.Count > 0)
                {
                    description = description.Replace("{bonuses}", string.Join(", ", bonusesDescriptions.ToArray()));
                }
                else
                {
                    description = string.Empty;
                }

                return description;
            }
        }

        #endregion

        #region StateChecking


        [JsonIgnore]
        public bool IsActive
        {
            get
            {
                // Both ends are inclusive: StartTime 1000 and Duration 600 make it active from
                // 1000 through 1600.
                var cTime = TimeManager.Time;
                return cTime >= StartTime && cTime <= EndTime;
            }
        }

        [JsonIgnore]
        public bool IsUpcoming
        {
            get
            {
                return StartTime > TimeManager.Time;
            }
        }

        public bool StartsWithin(long secs)
        {
            // Only an event that has not started can qualify; with now 900, secs 200 and StartTime
            // 1000, 1100 > 1000 returns true.
            if (IsActive || !IsUpcoming)
            {
                return false;
            }

            return TimeManager.Time + secs > StartTime;
        }

        public bool CanJoin(GameSettingsManager gameSettingsManager)
        {
            // Joining closes once fewer than TournamentLimitJoinTime seconds remain: EndTime 1600
            // with a limit of 100 refuses after 1500. Upcoming events, and events that are not
            // active, return true.
            if (IsActive)
            {
                var limit = EndTime - gameSettingsManager.CurrentLocationDefaults.TournamentLimitJoinTime;

                if (TimeManager.Time > limit)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
        /// <summary>
        /// Zenject method injection; it fills the two manager fields that BonusDescription and the
        /// reward and score lookups read.
        /// </summary>
        [Inject]
        public void Construct(LocalizationManager localizationManager, GameSettingsManager gameSettingsManager)
        {
            this.LocalizationManager = localizationManager;
            this.GameSettingsManager = gameSettingsManager;
        }

    }
}
