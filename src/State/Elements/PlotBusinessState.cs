/*
 * Stores the business placed on one plot: its plot index, business key, a reactive level and a
 * profit-progress visibility flag, with settings and business state resolved lazily by index or
 * key and cached. Milestones come from the business setting when it has any, otherwise from the
 * plot setting. They define the level cap, because a level with no milestone above it is the
 * maximum, and they mark which level-ups carry boosters. Upgrade prices grow geometrically as
 * InitialPrice * PriceMultipler^(level-1), rounded with Round(200). AddLevel and AddLevels raise
 * the level and apply the boosters of the milestones crossed, and the ApplyBooster override shows
 * a toast when a booster takes effect in the game scene.
 */
using MelleVel.Collections;
using MelleVel.DataTypes;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Milestones;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using MelleVel.State.Base;
using MelleVel.Settings;
using MelleVel.Utils;
using Newtonsoft.Json;
using MelleVel.Dependency;

namespace MelleVel.State.Elements
{
    public class PlotBusinessState : BaseBonusContainer
    {
        [JsonProperty("plotIndex")]
        public int PlotIndex { get; set; }

        [JsonProperty("businessKey")]
        public string BusinessKey { get; set; }

        /// <summary>
        /// Newtonsoft serializes this protected property because it carries JsonProperty.
        /// </summary>
        [JsonProperty("level")]
        protected ReactiveInt mLevel { get; set; }

        [JsonIgnore]
        public ReactiveInt Level
        {
            get
            {
                // A missing saved level defaults to the first milestone's level. LINQ First throws
                // on an empty collection.
                if (mLevel == null)
                {
                    mLevel = new ReactiveInt(MilestoneSettingCollection.First().Level);
                }

                return mLevel;
            }
        }

        [JsonProperty("profitProgressVisibility")]
        public ReactiveBool mProfitProgressVisibility { get; set; }

        [JsonIgnore]
        public ReactiveBool ProfitProgressVisibility
        {
            get
            {
                if (mProfitProgressVisibility == null)
                {
                    mProfitProgressVisibility = new ReactiveBool(false);
                }

                return mProfitProgressVisibility;
            }
        }

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected StageManager StageManager;

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected GameSettingsManager GameSettingsManager;

        [JsonIgnore]
        protected BusinessSetting mBusinessSetting;

        [JsonIgnore]
        public BusinessSetting BusinessSetting
        {
            get
            {
                if (mBusinessSetting == null)
                {
                    // Once found, the setting stays cached even if CurrentLocationSettings later
                    // changes. The same holds for the plot setting and business state below.
                    mBusinessSetting = GameSettingsManager.CurrentLocationSettings.Businesses.GetByKey(BusinessKey);
                }

                return mBusinessSetting;
            }
        }

        [JsonIgnore]
        protected PlotSetting mPlotSetting;

        [JsonIgnore]
        public PlotSetting PlotSetting
        {
            get
            {
                if (mPlotSetting == null)
                {
                    // PlotIndex must be a valid index into the current location's plots.
                    mPlotSetting = GameSettingsManager.CurrentLocationSettings.Plots[PlotIndex];
                }

                return mPlotSetting;
            }
        }

        [JsonIgnore]
        protected BusinessState mBusinessState { get; set; }

        [JsonIgnore]
        public BusinessState BusinessState
        {
            get
            {
                if (mBusinessState == null)
                {
                    mBusinessState = PlayerStateManager.CurrentLocationState.BusinessStates.GetByKey(BusinessKey);
                }

                return mBusinessState;
            }
        }

        [JsonIgnore]
        public MilestoneSettingCollection MilestoneSettingCollection
        {
            get
            {
                // A non-empty business milestone list replaces the plot's list entirely rather
                // than merging with it.
                if (BusinessSetting.MilestoneSettingCollection != null && BusinessSetting.MilestoneSettingCollection.Count > 0)
                {
                    return BusinessSetting.MilestoneSettingCollection;
                }
                else
                {
                    return PlotSetting.MilestoneSettingCollection;
                }
            }
        }

        [JsonIgnore]
        protected GameScene GameScene
        {
            get
            {
                // Returns null for any other active scene, and ShowToasts checks for that null.
                if (StageManager.ActiveScene is GameScene)
                {
                    return StageManager.ActiveScene as GameScene;
                }

                return null;
            }
        }

        public Currency GetNextLevelUpgradePrice()
        {
            // This is the price of going from the current level to the next, using exponent
            // Level-1. With InitialPrice 100 and multiplier 1.1 at level 3, the base is 100*1.1^2
            // = 121 before Round(200).
            return (BusinessSetting.InitialPrice * Currency.Pow(BusinessSetting.PriceMultipler, Level.Value - 1)).Round(200);
        }

        public Currency GetLevelUpgradePrice(int mLevel)
        {
            return (BusinessSetting.InitialPrice * Currency.Pow(BusinessSetting.PriceMultipler, mLevel - 1)).Round(200);
        }

        public PlotBusinessUpgradableResponse GetLevelsUpgradePrice(int mLevels)
        {
            PlotBusinessUpgradableResponse mPlotBusinessUpgradable = new PlotBusinessUpgradableResponse
            {
                Amount = new Currency(0),
                Levels = 0,
            };

            // Sums the per-level prices starting at the current level and stops at the first level
            // that is already at max. With level 5 and a highest milestone of 7, asking for 3
            // levels prices only levels 5 and 6, so Levels = 2.
            int mStartLevel = Level.Value;

            for (int i = 0; i < mLevels; i++)
            {
                int mLevel = i + mStartLevel;

                if (!MaxLevelReached(mLevel))
                {
                    mPlotBusinessUpgradable.Amount = mPlotBusinessUpgradable.Amount + GetLevelUpgradePrice(mLevel);
                    mPlotBusinessUpgradable.Levels += 1;
                }
                else
                {
                    break;
                }
            }

            // A zero count sets MaxLevelReached, which also happens when mLevels is zero or
            // negative, not only at the cap.
            if (mPlotBusinessUpgradable.Levels < 1)
            {
                mPlotBusinessUpgradable = new PlotBusinessUpgradableResponse
                {
                    Amount = new Currency(0),
                    Levels = 0,
                    MaxLevelReached = true,
                };
            }

            return mPlotBusinessUpgradable;
        }

        /// <summary>
        /// Buys levels greedily while the running total stays within HaveAmount, for at most
        /// MaxUpgradeValue levels, stopping at the level cap. MaxLevelsProcessor is set on every
        /// result.
        /// </summary>
        public PlotBusinessUpgradableResponse GetMaxUpgradePrice(Currency HaveAmount, int MaxUpgradeValue)
        {
            int mLevel = Level.Value;

            PlotBusinessUpgradableResponse mPlotBusinessUpgradable = new PlotBusinessUpgradableResponse
            {
                Amount = new Currency(0),
                Levels = 0,
                MaxLevelsProcessor = true,
            };

            for (int i = 1; i <= MaxUpgradeValue; i++)
            {
                if (MaxLevelReached(mLevel))
                {
                    break;
                }

                Currency mUpgradePrice = GetLevelUpgradePrice(mLevel);

                if (mPlotBusinessUpgradable.Amount + mUpgradePrice <= HaveAmount)
                {
                    mPlotBusinessUpgradable.Levels++;
                    mPlotBusinessUpgradable.Amount += mUpgradePrice;
                }
                else
                {
                    break;
                }

                mLevel++;
            }

            // When nothing was affordable, or the cap was already reached, the result reports one
            // level at the next-level price, so Amount can exceed HaveAmount.
            if (mPlotBusinessUpgradable.Levels < 1)
            {
                mPlotBusinessUpgradable.Levels = 1;
                mPlotBusinessUpgradable.Amount = GetNextLevelUpgradePrice();
            }

            return mPlotBusinessUpgradable;
        }
        public Currency GetUpgradePriceForNextLevels(int levels)
        {
            // Unlike GetLevelsUpgradePrice, this sum does not stop at the level cap.
            if (levels <= 0) return new Currency(0);
            Currency mUpgradePrice = GetNextLevelUpgradePrice();

            for (int i = 0; i < levels - 1; i++)
            {
                // Priced from Level + i, so with levels = 2 this adds the price at Level+0
                // on top of the price already taken at Level-1. The result therefore
                // covers levels prices.
                mUpgradePrice += (BusinessSetting.InitialPrice * Currency.Pow(BusinessSetting.PriceMultipler, Level.Value + i)).Round(200);
            }

            return mUpgradePrice;
        }

        public float GetNextLevelUpgradeProgress()
        {
            // Gives the position between the current milestone and the next one. With milestones
            // 1, 10 and 25 at level 16, the result is (16-10)/(25-10) = 0.4. At max level it
            // returns 1.
            MilestoneSetting mCurrentMileStone = GetCurrentLevel();
            MilestoneSetting mNextLevelUpgrade = GetNextMilestone();

            if (mNextLevelUpgrade != null)
            {
                return ((float)Level.Value - (float)mCurrentMileStone.Level) / ((float)mNextLevelUpgrade.Level - (float)mCurrentMileStone.Level);
            }

            return 1;
        }

        public MilestoneSetting GetCurrentLevel()
        {
            // Takes the last match in collection order, so it is the highest milestone reached
            // only if milestones are stored in ascending level order. The same ordering assumption
            // applies to the FirstOrDefault lookups below.
            return MilestoneSettingCollection.Where(x => x.Level <= Level.Value).LastOrDefault();
        }

        public MilestoneSetting GetNextMilestone(int mLevel)
        {
            return MilestoneSettingCollection.Where(x => x.Level > mLevel).FirstOrDefault();
        }

        public MilestoneSetting GetNextMilestone()
        {
            return MilestoneSettingCollection.Where(x => x.Level > Level.Value).FirstOrDefault();
        }

        public List<MilestoneSetting> GetNextMilestonesWithBoosters(int NewLevels)
        {
            var PreviousLevel = Level.Value;

            // Selects milestones strictly above the current level up to current + NewLevels that
            // carry a non-None booster. From level 8 with 5 new levels, that covers levels 9 to
            // 13.
            List<MilestoneSetting> result = MilestoneSettingCollection.Where(x => x != null && x.Level > PreviousLevel && x.Level <= (PreviousLevel + NewLevels)).Where(x => x.Boost != null &&  x.Boost.BoosterType != BoosterTypes.None).ToList();

            return result;
        }

        //Multiple Levels logic
        public bool AddLevels(int NewLevel)
        {
            // The query is relative to the current level, so it must run before the increment.
            // This path does not check the level cap. It returns true whenever a booster milestone
            // was crossed, whatever ApplyBooster reports.
            List<MilestoneSetting> Settings = GetNextMilestonesWithBoosters(NewLevel);           
            Level.Value += NewLevel;

            if (Settings.Count > 0)
            {
                Settings.ForEach(Setting => ApplyBooster(Setting.Boost));
                return true;
            }
            return false;
        }

        //Single Level logic
        public bool AddLevel()
        {
            // Only a milestone whose level exactly equals the new level triggers a booster.
            if (MaxLevelReached())
            {
                return false;
            }

            Level.Value += 1;

            MilestoneSetting mMilestoneSetting = MilestoneSettingCollection.Where(x => x.Level == Level.Value).FirstOrDefault();

            if (mMilestoneSetting != null &&  mMilestoneSetting.Boost != null && mMilestoneSetting.Boost.BoosterType != BoosterTypes.None) 
            {
                ApplyBooster(mMilestoneSetting.Boost);
                return true;
            }            

            return false;
        }

        public bool MaxLevelReached(int mLevel)
        {
            // The highest milestone level is the cap. With a top milestone at 100, level 99 is not
            // max and level 100 is.
            MilestoneSetting mMileStone = GetNextMilestone(mLevel);

            if (mMileStone == null)
            {
                return true;
            }

            return false;
        }

        public bool MaxLevelReached()
        {
            MilestoneSetting mMileStone = GetNextMilestone();

            if (mMileStone == null)
            {
                return true;
            }

            return false;
        }

        public void ShowToasts(Booster Booster)
        {
            // A toast is shown only in a GameScene and only for a non-None booster with a positive
            // effect.
            if (GameScene != null && Booster.BoosterType != BoosterTypes.None && Booster.BoosterEffect > 0)
            {
                var IconSprite = BusinessSetting.IconSprite;
                GameScene.ShowLevelUpToast(IconSprite, Booster.ToReadable(BusinessSetting));
            }
        }

        public static PlotBusinessState Create(Dependency.DependencyManager DependencyManager, PlotSetting plotSetting, BusinessSetting businessSetting)
        {
            PlotBusinessState state = new PlotBusinessState
            {
                PlotIndex = plotSetting.Index,
                BusinessKey = businessSetting.Key,
            };

            // Populate fills the injected managers that the lazy setting getters depend on.
            DependencyManager.Populate(state);

            return state;
        }

        public override bool ApplyBooster(Booster Boost)
        {
            // The toast appears only when the base class reports the booster as applied.
            bool mProc = base.ApplyBooster(Boost);
           
            if (mProc)
            {
                ShowToasts(Boost);
            }
                     
            return mProc;
        }                

    }
}
