/*
 * Turns gameplay events into achievement progress. Each On handler maps an event to an
 * AchievementGoalType and then does one of two things: it adds to a running counter, or it
 * recomputes an absolute value from player state. Either way the result goes to
 * AchievementManager.Trigger. Counters live in PlayerStateManager.State.AchievementGoalsState
 * under keys built by GetGoalKey from the goal type name plus optional goal data, so one goal type
 * can keep separate counts per business or plot. Goal types that can be derived from state (strain
 * rarities, level, event strains, play time) are not stored by these handlers; GetGoalTypeValue
 * computes them, and GetCurrentValue reads whichever source applies. No handler records or
 * triggers anything while AchievementManager.AreAchivementsUnlocked is false.
 */
using System;
using System.Linq;
using MelleVel.Achievement.Settings;
using MelleVel.DataTypes;
using MelleVel.Facebook;
using MelleVel.State;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.Achievement
{
    public class AchievementProcessor
    {
        protected AchievementManager AchievementManager;
        protected PlayerStateManager PlayerStateManager;
        protected FacebookManager FacebookManager;

        /// <summary>
        /// Zenject calls this on injection. Every handler dereferences AchievementManager, so
        /// calling any handler before Construct has run throws a NullReferenceException.
        /// </summary>
        [Inject]
        public void Construct(AchievementManager achievementManager, PlayerStateManager playerStateManager, FacebookManager facebookManager)
        {
            AchievementManager = achievementManager;
            PlayerStateManager = playerStateManager;
            FacebookManager = facebookManager;
        }

        #region Methods

        #region Achievements
        
        public void OnDjActivated()
        {
            Trigger(AchievementGoalType.ActivateDj);
        }
        
        public void OnLightsActivated()
        {
            Trigger(AchievementGoalType.ActivateLights);
        }
        
        public void OnBakeSalePurchased()
        {
            Trigger(AchievementGoalType.BakeSale);
        }

        public void OnDogTap()
        {
            Trigger(AchievementGoalType.DogTaps);
        }

        public void OnDailyRewardClaimed()
        {
            Trigger(AchievementGoalType.ClaimReward);
        }

        public void OnDroneTap()
        {
            Trigger(AchievementGoalType.DroneTaps);
        }

        public void OnDuplicatePieceFound()
        {
            Trigger(AchievementGoalType.DuplicateJars);
        }

        public void OnGiftReceived()
        {
            Trigger(AchievementGoalType.GiftsReceived);
        }

        /// <summary>
        /// Count is added in one step, so sending several gifts at once, for example 3, advances
        /// the GiftsSent counter by 3.
        /// </summary>
        public void OnGiftSent(int Count)
        {
            Trigger(AchievementGoalType.GiftsSent, (Currency)Count);
        }

        public void OnGrowGoalCleared()
        {
            Trigger(AchievementGoalType.CompleteGoals);
        }

        public void OnHarvest()
        {
            Trigger(AchievementGoalType.Harvest);
        }


        public void OnJarsCollectedFromHarvesting()
        {
            Trigger(AchievementGoalType.JarCollectHarvest);
        }


        public void OnWoodOpenCrate()
        {
            Trigger(AchievementGoalType.OpenWoodCrates);
        }

        public void OnBronzeOpenCrate()
        {
            Trigger(AchievementGoalType.OpenBronzeCrates);
        }

        public void OnSilverOpenCrate()
        {
            Trigger(AchievementGoalType.OpenSilverCrates);
        }

        public void OnGoldOpenCrate()
        {
            Trigger(AchievementGoalType.OpenGoldCrates);
        }

        public void OnFireOpenCrate()
        {
            
        }

        public void OnJarOpen()
        {
            Trigger(AchievementGoalType.OpenJars);
        }

        public void OnGoldJarOpen()
        {
            Trigger(AchievementGoalType.OpenGoldJars);
        }

        public void OnXPDropped()
        {
            Trigger(AchievementGoalType.XpDropsCollected);
        }

        /// <summary>
        /// Unlike the unguarded handlers above, cash is only added to the counter while
        /// HasActiveAchievement reports true for CashCollect. Amounts earned at other times are
        /// never stored.
        /// </summary>
        public void OnCashAdded(Currency Cash)
        {
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.CashCollect))
            {
                Trigger(AchievementGoalType.CashCollect, Cash);
            }
        }

        public void OnMoneyAdded(Currency Coins)
        {
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.CoinSwipe))
            {
                Trigger(AchievementGoalType.CoinSwipe, Coins);
            }
        }

        public void OnGemsSpent(Currency gems)
        {
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.GemsSpent))
            {
                Trigger(AchievementGoalType.GemsSpent, gems);
            }
        }

        /// <summary>
        /// Two counters are kept per watering: one keyed by business, "WaterBusinessXTimes" plus
        /// BusinessKey, and one keyed by plot, where plot 3 gives "WaterPlotXTimes3". Each is
        /// advanced only when HasActiveAchievement is true for that type and that data.
        /// </summary>
        public void OnPlotWatered(PlotBusinessState plotBusinessState, int Count)
        {
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.WaterBusinessXTimes, plotBusinessState.BusinessKey))
            {
                Trigger(AchievementGoalType.WaterBusinessXTimes, plotBusinessState.BusinessKey, (Currency)Count);
            }
            
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.WaterPlotXTimes, plotBusinessState.PlotIndex.ToString()))
            {
                Trigger(AchievementGoalType.WaterPlotXTimes, plotBusinessState.PlotIndex.ToString(), (Currency)Count);
            }
        }

        public void OnTournamentJoined()
        {
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.TournamentXJoins))
            {
                Trigger(AchievementGoalType.TournamentXJoins);
            }
        }

        public void OnTournamentWins()
        {
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.TournamentXWins))
            {
                Trigger(AchievementGoalType.TournamentXWins);
            }
        }
        
        /// <summary>
        /// Passes an absolute count recomputed from state instead of incrementing a counter, so
        /// calling this twice for the same strain reports the same value. Only the goal for the
        /// rarity just reached is triggered. Values other than the five listed fall through the
        /// switch and trigger nothing.
        /// </summary>
        public void OnStrainUnlocked(BusinessTreeTypes businessTreeType)
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                switch (businessTreeType)
                {
                    case BusinessTreeTypes.Common:
                        AchievementManager.Trigger(AchievementGoalType.StrainsUnlocked, (Currency)GetGoalTypeValue(AchievementGoalType.StrainsUnlocked), true);
                        break;
                    case BusinessTreeTypes.Uncommon:
                        AchievementManager.Trigger(AchievementGoalType.StrainsUpgradeRegular, (Currency)GetGoalTypeValue(AchievementGoalType.StrainsUpgradeRegular), true);
                        break;
                    case BusinessTreeTypes.Rare:
                        AchievementManager.Trigger(AchievementGoalType.StrainsUpgradeMid, (Currency)GetGoalTypeValue(AchievementGoalType.StrainsUpgradeMid), true);
                        break;
                    case BusinessTreeTypes.Elite:
                        AchievementManager.Trigger(AchievementGoalType.StrainsUpgradeDank, (Currency)GetGoalTypeValue(AchievementGoalType.StrainsUpgradeDank), true);
                        break;
                    case BusinessTreeTypes.Legendary:
                        AchievementManager.Trigger(AchievementGoalType.StrainsUpgradeFire, (Currency)GetGoalTypeValue(AchievementGoalType.StrainsUpgradeFire), true);
                        break;
                }
            }
        }

        /// <summary>
        /// This and the next three handlers report 1 or 0 from the current flag rather than
        /// counting calls, so repeated calls leave progress unchanged.
        /// </summary>
        public void OnFacebookConnected()
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(AchievementGoalType.FacebookConnect, (Currency)(FacebookManager.IsConnected ? 1 : 0), true);
            }
        }

        public void OnTwitterFollow()
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(AchievementGoalType.TwitterFollow, (Currency)(PlayerStateManager.State.TwitterFollowed ? 1 : 0), true);
            }
        }

        public void OnFacebookLike()
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(AchievementGoalType.FacebookLike, (Currency)(PlayerStateManager.State.FacebookLiked ? 1 : 0), true);
            }
        }

        public void OnInstagramFollow()
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(AchievementGoalType.InstagramFollow, (Currency)(PlayerStateManager.State.InstagramFollowed ? 1 : 0), true);
            }
        }

        /// <summary>
        /// The player's level is reported directly, not as an increment.
        /// </summary>
        public void OnLevelUp()
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(AchievementGoalType.ReachLevel, (Currency)GetGoalTypeValue(AchievementGoalType.ReachLevel), true);
            }
        }

        public void OnCollectEventStrains()
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(AchievementGoalType.EventStrains, (Currency)GetGoalTypeValue(AchievementGoalType.EventStrains), true);
            }
        }

        /// <summary>
        /// Boost time arrives in seconds and is floored to whole hours before being added. For
        /// example, 5400 s is 1.5 h and adds 1, while any boost under an hour adds 0.
        /// </summary>
        public void OnLedBoost(float boostTime)
        {
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.LedBoost))
            {
                Trigger(AchievementGoalType.LedBoost, (Currency)Math.Floor(TimeSpan.FromSeconds(boostTime).TotalHours));
            }
        }

        /// <summary>
        /// Adds whatever CoinsCollectedInLastMusicBoost holds at call time, so the result depends
        /// on that value already being set for the current boost.
        /// </summary>
        public void OnCollectCoinsInDj()
        {
            if (AchievementManager.HasActiveAchievement(AchievementGoalType.CollectCoinsDj))
            {
                Trigger(AchievementGoalType.CollectCoinsDj, PlayerStateManager.CoinsCollectedInLastMusicBoost);
            }
        }

        /// <summary>
        /// Reports total play time in hours from GetGoalTypeValue rather than counting calls.
        /// </summary>
        public void OnCheckPlayGame()
        {
            if (AchievementManager.AreAchivementsUnlocked && AchievementManager.HasActiveAchievement(AchievementGoalType.PlayGame))
            {
                AchievementManager.Trigger(AchievementGoalType.PlayGame, (Currency)GetGoalTypeValue(AchievementGoalType.PlayGame), true);
            }
        }

        #endregion

        #region Trigger
        /// <summary>
        /// Each Trigger overload first adds to the stored counter through AddStat and then passes
        /// the value AddStat returns to AchievementManager.Trigger. The unlock check runs first, so
        /// a locked state leaves counters untouched.
        /// </summary>
        private void Trigger(AchievementGoalType GoalType)
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(GoalType, AddStat(GetGoalKey(GoalType), (Currency)1), true);
            }
        }

        private void Trigger(AchievementGoalType GoalType, Currency Amount)
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(GoalType, AddStat(GetGoalKey(GoalType), Amount), true);
            }
        }

        private void Trigger(AchievementGoalType GoalType, string GoalData)
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(GoalType, GoalData, AddStat(GetGoalKey(GoalType, GoalData)), true);
            }
        }

        /// <summary>
        /// The data overloads fold GoalData into the key, giving each business or plot its own
        /// counter.
        /// </summary>
        private void Trigger(AchievementGoalType GoalType, string GoalData, Currency Amount)
        {
            if (AchievementManager.AreAchivementsUnlocked)
            {
                AchievementManager.Trigger(GoalType, GoalData, AddStat(GetGoalKey(GoalType, GoalData), Amount), true);
            }
        }
        #endregion

        #endregion

        #region State

        /// <summary>
        /// Concatenating an enum with a string uses the member name, so (WaterPlotXTimes, "3")
        /// gives "WaterPlotXTimes3", and empty or null data gives just the name. GetCurrentValue
        /// must build the same key to read the counter back.
        /// </summary>
        public string GetGoalKey(AchievementGoalType GoalType, string GoalData = "")
        {
            return GoalType + GoalData;
        }

        public Currency AddStat(string key)
        {
            return AddStat(key, (Currency)1);
        }

        /// <summary>
        /// Delegates the addition to AchievementGoalsState.AddResponse and converts its result to
        /// Currency. Unlike the handlers, it does not check AreAchivementsUnlocked.
        /// </summary>
        public Currency AddStat(string key, Currency value)
        {
            var newValue = (Currency)PlayerStateManager.State.AchievementGoalsState.AddResponse(key, value);

            return newValue;
        }

        /// <summary>
        /// Derives progress directly from player state for goal types that have no stored counter;
        /// any other type returns 0.
        /// </summary>
        public double GetGoalTypeValue(AchievementGoalType SelectedGoalType)
        {
            if (SelectedGoalType == AchievementGoalType.StrainsUnlocked)
            {
                // Counts unlocked businesses whose current rarity is at or above Common in enum
                // order.
                var count = PlayerStateManager.State.UnlockedBusinessState.Where(x => x.BusinessTreeState.CurrentRarity >= BusinessTreeTypes.Common).Count();
                return count;
            }

            if (SelectedGoalType == AchievementGoalType.StrainsUpgradeRegular || SelectedGoalType == AchievementGoalType.StrainsUpgradeMid || SelectedGoalType == AchievementGoalType.StrainsUpgradeDank || SelectedGoalType == AchievementGoalType.StrainsUpgradeFire)
            {
                // Locked is only a starting value; the enclosing condition guarantees that one of
                // the four cases below replaces it.
                var businessTreeType = BusinessTreeTypes.Locked;

                switch (SelectedGoalType)
                {
                    case AchievementGoalType.StrainsUpgradeRegular:
                        businessTreeType = BusinessTreeTypes.Uncommon;
                        break;
                    case AchievementGoalType.StrainsUpgradeMid:
                        businessTreeType = BusinessTreeTypes.Rare;
                        break;
                    case AchievementGoalType.StrainsUpgradeDank:
                        businessTreeType = BusinessTreeTypes.Elite;
                        break;
                    case AchievementGoalType.StrainsUpgradeFire:
                        businessTreeType = BusinessTreeTypes.Legendary;
                        break;
                }

                // The comparison is at or above, so each count includes businesses at every higher
                // rarity in enum order, not just the mapped one.
                var count = PlayerStateManager.State.UnlockedBusinessState.Where(x => x.BusinessTreeState.CurrentRarity >= businessTreeType).Count();
                return count;
            }

            if (SelectedGoalType == AchievementGoalType.ReachLevel)
            {
                return PlayerStateManager.State.PlayerLevel;
            }

            if (SelectedGoalType == AchievementGoalType.EventStrains)
            {
                return PlayerStateManager.State.UnlockedBusinesses.Count;
            }

            if (SelectedGoalType == AchievementGoalType.PlayGame)
            {
                // TimeSpendInGame is treated as seconds and the fraction is kept, so 9000 gives
                // 2.5 hours.
                return TimeSpan.FromSeconds(PlayerStateManager.State.TimeSpendInGame).TotalHours;
            }

            return 0;
        }

        public double GetCurrentValue(AchievementSetting SelectedAchievement)
        {
            // This list must match the types GetGoalTypeValue handles. A derived type left out
            // here would instead read a stored counter that the handlers above never write.
            if (SelectedAchievement.GoalType == AchievementGoalType.EventStrains || SelectedAchievement.GoalType == AchievementGoalType.StrainsUnlocked || 
                SelectedAchievement.GoalType == AchievementGoalType.ReachLevel ||
                SelectedAchievement.GoalType == AchievementGoalType.StrainsUpgradeRegular ||
                SelectedAchievement.GoalType == AchievementGoalType.StrainsUpgradeMid ||
                SelectedAchievement.GoalType == AchievementGoalType.StrainsUpgradeDank ||
                SelectedAchievement.GoalType == AchievementGoalType.StrainsUpgradeFire ||
                SelectedAchievement.GoalType == AchievementGoalType.PlayGame)
            {
                return GetGoalTypeValue(SelectedAchievement.GoalType);
            }

            // GoalTypeData selects the per-business or per-plot counter. Empty or null data gives
            // the plain type-name key written by the no-data Trigger overloads.
            var goalKey = GetGoalKey(SelectedAchievement.GoalType, SelectedAchievement.GoalTypeData);

            if(PlayerStateManager.State.AchievementGoalsState.ContainsKey(goalKey))
            {
                double count = PlayerStateManager.State.AchievementGoalsState[goalKey];

                return count;
            }

            // A goal with no recorded progress has no key yet, so it reads as 0.
            return 0;
        }

        #endregion
    }
}
