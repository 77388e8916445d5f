/*
 * Holds the saved state of one plot: its index, unlock flag, placed business, production timer and
 * percentage, accumulated production, auto-produce flag, upgrade level and key, multipliers and
 * purchased upgrade cards. The lazy getters create their reactive wrappers or list on first
 * access, so a save missing those fields still yields usable defaults. Boosters go through
 * ApplyBooster, which tries base handling first and then the plot-specific AddProductLevel and
 * AutoCollect types, only while the plot is unlocked and assigned. PlotStateCollection sums
 * production across plots and builds one state per plot setting.
 */
using MelleVel.DataTypes;
using MelleVel.Dependency;
using MelleVel.Settings.Elements;
using MelleVel.State.Base;
using MelleVel.State.Bonus;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.State.Elements
{
    public class PlotState : BaseBonusCardsContainer
    {
        /// <summary>
        /// Boosts apply only to an unlocked plot whose business has a non-empty key.
        /// </summary>
        [JsonIgnore]
        public override bool CanApplyBoost { get { return IsUnlockedAndAssigned(); } }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("isUnlocked")]
        protected ReactiveBool mIsUnlocked { get; set; }

        [JsonIgnore]
        public ReactiveBool IsUnlocked
        {
            get
            {
                if (mIsUnlocked == null)
                {
                    mIsUnlocked = new ReactiveBool(false);
                }

                return mIsUnlocked;
            }
        }

        [JsonProperty("plotBusinessState")]
        public PlotBusinessState PlotBusinessState { get; set; }

        [JsonProperty("timePassed")]
        protected DoubleReactiveProperty mTimePassed { get; set; }

        [JsonIgnore]
        public DoubleReactiveProperty TimePassed
        {
            get
            {
                if (mTimePassed == null)
                {
                    mTimePassed = new DoubleReactiveProperty();
                }

                return mTimePassed;
            }
        }

        [JsonProperty("timePassedPercent")]
        protected ReactiveFloat mTimePassedPercent { get; set; }

        [JsonIgnore]
        public ReactiveFloat TimePassedPercent
        {
            get
            {
                if (mTimePassedPercent == null)
                {
                    mTimePassedPercent = new ReactiveFloat(0);
                }

                return mTimePassedPercent;
            }
        }

        [JsonProperty("amount")]
        protected ReactiveCurrency mProductionAmount { get; set; }

        [JsonIgnore]
        public ReactiveCurrency ProductionAmount
        {
            get
            {
                if (mProductionAmount == null)
                {
                    mProductionAmount = new ReactiveCurrency(0);
                }

                return mProductionAmount;
            }
        }

        [JsonProperty("autoProduce")]
        public bool AutoProduce { get; set; }

        [JsonProperty("gemProfitMultiplier")]
        protected float mGemProfitMultiplier { get; set; }

        [JsonIgnore]
        public float GemProfitMultiplier
        {
            get
            {
                // A value below 1, including the 0 left by a missing JSON field, is replaced by 1
                // on read and written back. The setter here accepts any value.
                if (mGemProfitMultiplier < 1)
                {
                    mGemProfitMultiplier = 1;
                }

                return mGemProfitMultiplier;
            }
            set
            {
                mGemProfitMultiplier = value;
            }
        }

        [JsonIgnore]
        public string GemProfitMultiplierText
        {
            get
            {
                // The value is floored before formatting, so 2.7 shows as "2". The n0 format adds
                // culture group separators.
                return Mathf.FloorToInt(GemProfitMultiplier).ToString("n0");
            }
        }

        [JsonProperty("upgradeLevel")]
        protected int mUpgradeLevel { get; set; }

        [JsonIgnore]
        public int UpgradeLevel
        {
            get
            {
                return mUpgradeLevel;
            }
            set
            {
                // The upgrade level only ever increases: with 3 stored, setting 2 leaves it at 3,
                // and no error is raised.
                if (value > mUpgradeLevel)
                {
                    mUpgradeLevel = value;
                }
                
            }
        }

        [JsonProperty("plotUpgradeKey")]
        public string PlotUpgradeKey { get; set; }

        [JsonProperty("upgradeMultiplier")]
        protected float mUpgradeMultiplier { get; set; }

        [JsonIgnore]
        public float UpgradeMultiplier
        {
            get
            {
                if (mUpgradeMultiplier < 1)
                {
                    mUpgradeMultiplier = 1;
                }

                return mUpgradeMultiplier;
            }
            set
            {
                // Only increases are accepted. The comparison uses the raw field, so with 0 stored
                // a value of 0.5 is kept but still reads back as 1.
                if (value > mUpgradeMultiplier)
                {
                    mUpgradeMultiplier = value;
                }

            }
        }

        [JsonProperty("plotUpgradeCardPurchased")]
        protected List<string> mPlotUpgradeCardPurchases { get; set; }

        [JsonIgnore]
        public List<string> PlotUpgradeCardPurchases
        {
            get
            {
                if (mPlotUpgradeCardPurchases == null)
                {
                    mPlotUpgradeCardPurchases = new List<string>();
                }

                return mPlotUpgradeCardPurchases;
            }
        }


        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected DependencyManager DependencyManager;

        /// <summary>
        /// This field is not injected. The getter below builds it on demand through the injected
        /// DependencyManager, passing this plot to Setup, so the plot must be populated first.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        protected PlotStateBonusMultiplier mBonuses;

        [JsonIgnore]
        public PlotStateBonusMultiplier Bonuses
        {
            get
            {
                if (mBonuses == null)
                {
                    mBonuses = DependencyManager.Create<PlotStateBonusMultiplier>((m) => m.Setup(this));
                }

                return mBonuses;
            }
        }

        public bool IsUnlockedAndAssigned()
        {
            return IsUnlocked.Value && PlotBusinessState != null && !string.IsNullOrEmpty(PlotBusinessState.BusinessKey);
        }

        public void CollectProductionAmount(PlayerStateManager mPlayerState)
        {
            // The money is credited before the stored amount is reset to zero.
            mPlayerState.AddMoney(ProductionAmount.Value);
            ProductionAmount.Value = 0;
        }

        public static PlotState CreateDefault(Dependency.DependencyManager DependencyManager, PlotSetting plotSetting)
        {
            PlotState plotState = new PlotState
            {
                Index = plotSetting.Index,
            };

            DependencyManager.Populate(plotState);

            return plotState;
        }

        public override bool IsBoostSupported(Booster Boost)
        {
            // Extends whatever the base class supports with the two plot-specific types.
            return base.IsBoostSupported(Boost) || (Boost != null && (Boost.BoosterType == BoosterTypes.AddProductLevel || Boost.BoosterType == BoosterTypes.AutoCollect));
        }

        public override bool ApplyBooster(Booster Boost)
        {
            bool mProc = base.ApplyBooster(Boost);

            // Plot-specific types are tried only when the base did not handle the booster and the
            // plot is unlocked and assigned. AddProductLevel converts a fractional effect with
            // Convert.ToInt32, which rounds to the nearest whole number, and reports success even
            // when AddLevels finds no booster milestone.
            if (!mProc && CanApplyBoost)
            {
                switch (Boost.BoosterType)
                {
                    case BoosterTypes.AddProductLevel:
                        {
                            if (PlotBusinessState != null)
                            {
                                PlaySound("OnAddToStackCardPurchase");
                                PlotBusinessState.AddLevels(Convert.ToInt32(Boost.BoosterEffect));

                                mProc = true;
                            }
                        }
                        break;

                    case BoosterTypes.AutoCollect:
                        {
                            PlaySound("OnAutoCollectCardPurchased");
                            AutoProduce = true;
                            mProc = true;
                        }
                        break;
                }
            }

            return mProc;
        }

        public override void Clear()
        {
            base.Clear();

            // Resets the unlock, business and production state but keeps Index, the upgrade level,
            // key and multipliers, and the purchased cards.
            IsUnlocked.Value = false;
            PlotBusinessState = null;
            ProductionAmount.Value = 0;
            TimePassed.Value = 0;
            TimePassedPercent.Value = 0;
            AutoProduce = false;
        }
    }

    public class PlotStateCollection : Collections.BaseListCollection<PlotState>
    {
        [JsonIgnore]
        public Currency ProductionAmount
        {
            get
            {
                // Returns Currency.ZERO for an empty collection.
                return this.Aggregate(Currency.ZERO, (Sum, x) => Sum + x.ProductionAmount.Value);
            }
        }

        public void AddItems(Func<PlotSetting, PlotState> Call, PlotSettingCollection plots)
        {
            for (int i = 0; i < plots.Count; i++)
            {
                // Adds one state per plot setting, in setting order, each built by the supplied
                // delegate.
                Add(Call(plots[i]));
            }
        }
    }
}
