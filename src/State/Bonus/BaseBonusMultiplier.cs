/*
 * Computes cached profit and duration bonuses for plots and locations by multiplying the
 * multipliers held on their state objects. BaseBonusMultiplier owns the cache: reading ProfitBonus
 * or DurationBonus calls CheckUpdate. When the cache is missing or invalid, or a new whole second
 * of unscaled time has begun, RefreshBonus runs the subclass's CalculateBonus and stamps the time.
 * Plot bonuses scale initial profit and duration by level and by plot, plot business and business
 * multipliers; location bonuses combine location, cash, gem and subscription factors and then pass
 * through override hooks. Each concrete multiplier has a Predictable counterpart created by
 * CloneMutable through the DependencyManager; it reads the same state but folds in
 * PredictIncomeParameters to estimate income under hypothetical boosts, levels or cash.
 */
using System;
using MelleVel.DataTypes;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using Zenject;

namespace MelleVel.State.Bonus
{
    public abstract class BaseBonusMultiplier
    {
        /// <summary>
        /// Copied onto predictive clones by CloneMutable.
        /// </summary>
        public bool EnableLogs;
        /// <summary>
        /// Whole-second timestamp of the last refresh, compared against CurrentTime in CheckUpdate.
        /// </summary>
        protected int UpdatedTime;

        /// <summary>
        /// Cached results of CalculateBonus; a null or below-1 profit value, or a null duration
        /// value, forces a recompute on the next read.
        /// </summary>
        protected MelleVel.DataTypes.Currency mProfitBonus;
        protected double? mDurationBonus;

        protected DependencyManager DependencyManager;

        /// <summary>
        /// Truncated to whole seconds, so a cached value lasts until the next whole second:
        /// refreshed at 12.3 s, it is reused until unscaled time reaches 13.0.
        /// </summary>
        public virtual int CurrentTime
        {
            get { return Mathf.FloorToInt(Time.unscaledTime); }
        }

        public virtual MelleVel.DataTypes.Currency ProfitBonus
        {
            get
            {
                if (this.CheckUpdate())
                {
                    this.RefreshBonus();
                }

                return mProfitBonus;
            }
        }

        /// <summary>
        /// Reading .Value works only because a missing value always triggers RefreshBonus, and
        /// every CalculateBonus in this file assigns mDurationBonus.
        /// </summary>
        public virtual double DurationBonus
        {
            get
            {
                if (this.CheckUpdate())
                {
                    this.RefreshBonus();
                }

                return mDurationBonus.Value;
            }
        }

        protected abstract double ProfitMultiplier { get; }
        protected abstract double DurationMultiplier { get; }

        /// <summary>
        /// A profit bonus below 1 counts as invalid, so an object whose computed profit stays under
        /// 1 (for example, one with zero initial profit) recalculates on every read instead of once
        /// per second.
        /// </summary>
        private bool CheckUpdate()
        {

            bool Result = false;

            if (MelleVel.DataTypes.Currency.IsNull(mProfitBonus) || mProfitBonus < 1)
            {
                Result = true;
            }

            if (!mDurationBonus.HasValue)
            {
                Result = true;
            }

            // The time check matters only once both cached values are present and valid.
            if (!Result)
            {
                if (this.UpdatedTime < this.CurrentTime)
                {
                    Result = true;
                }
            }

            return Result;
        }

        /// <summary>
        /// Protected so Setup methods can fill the cache right away instead of waiting for the
        /// first read.
        /// </summary>
        protected void RefreshBonus()
        {
            this.CalculateBonus();
            this.UpdatedTime = this.CurrentTime;
        }

        protected abstract void CalculateBonus();

        /// <summary>
        /// Called by Zenject; DependencyManager must be set before CloneMutable is used.
        /// </summary>
        [Inject]
        public void Construct(DependencyManager DependencyManager)
        {
            this.DependencyManager = DependencyManager;
        }
    }

    public class DefaultLocationBonusMultiplier : BaseLocationBonusMultiplier
    {
        [NonSerialized][Inject][JsonIgnore] protected GoalTournament.GoalTournamentManager GoalTournamentManager;

        /// <summary>
        /// Applies only to the default location, which is cast to PlayerState. The tournament
        /// factor applies only while GoalTournamentManager reports one, and friends then add a
        /// fractional bonus. Example: 10 with a tournament factor of 2 and FriendsBonus 0.5 becomes
        /// 10 × 2 × 1.5 = 30.
        /// </summary>
        public override MelleVel.DataTypes.Currency UpdateProfitBonus(MelleVel.DataTypes.Currency ProfitBonus)
        {
            if (LocationState.IsDefault)
            {
                PlayerState State = this.LocationState as PlayerState;

                double? TournamentProfitMultiplier = GoalTournamentManager.ActiveProfitMultiplier;

                if (TournamentProfitMultiplier.HasValue)
                {
                    ProfitBonus = ProfitBonus * TournamentProfitMultiplier.Value;
                }

                ProfitBonus = ProfitBonus * (1f + State.FriendsBonus);
            }

            return ProfitBonus;
        }

        /// <summary>
        /// Builds a separate predictive multiplier over the same location state, so predictions
        /// never touch this object's cache. The clone keeps the tournament and friends adjustments
        /// because it derives from this class.
        /// </summary>
        public override BaseLocationBonusMultiplier CloneMutable(PredictIncomeParameters Parameters)
        {
            return DependencyManager.Create<PredictableDefaultLocationBonusMultiplier>(v =>
            {
                v.EnableLogs = this.EnableLogs;
                v.Setup(this.LocationState, Parameters);
            });
        }
    }

    /// <summary>
    /// Uses the base hooks unchanged, so no tournament or friends factor applies.
    /// </summary>
    public class LocationBonusMultiplier : BaseLocationBonusMultiplier
    {
        public override BaseLocationBonusMultiplier CloneMutable(PredictIncomeParameters Parameters)
        {
            return DependencyManager.Create<PredictableLocationBonusMultiplier>(v =>
            {
                v.EnableLogs = this.EnableLogs;
                v.Setup(this.LocationState, Parameters);
            });
        }
    }

    /// <summary>
    /// Setup only stores the plot; the cache stays empty until the first read, which then triggers
    /// a full calculation.
    /// </summary>
    public class PlotStateBonusMultiplier : BaseBonusMultiplier
    {
        protected PlotState PlotState;

        protected override double ProfitMultiplier
        {
            get
            {
                double Result = this.PlotState.ProfitMultiplier;

                return Result;
            }
        }

        protected override double DurationMultiplier
        {
            get
            {
                double Result = this.PlotState.DurationMultiplier;

                return Result;
            }
        }

        /// <summary>
        /// Virtual so the predictive subclass can add hypothetical levels.
        /// </summary>
        protected virtual int Levels
        {
            get
            {
                int Result = this.PlotState.PlotBusinessState.Level.Value;

                return Result;
            }
        }

        public void Setup(PlotState PlotState)
        {
            this.PlotState = PlotState;
        }

        /// <summary>
        /// Profit scales linearly with level: an initial profit of 5 at level 3, with every
        /// multiplier at 1, gives 15. Each double factor is converted to Currency before
        /// multiplying, so the product is carried in Currency.
        /// </summary>
        protected override void CalculateBonus()
        {
            mProfitBonus = ((MelleVel.DataTypes.Currency)PlotState.PlotBusinessState.BusinessSetting.InitialProfit) *
                ((MelleVel.DataTypes.Currency)this.Levels) *
                ((MelleVel.DataTypes.Currency)this.ProfitMultiplier) *
                ((MelleVel.DataTypes.Currency)PlotState.PermanentProfitMultiplier)
                * PlotState.GemProfitMultiplier
                * ((MelleVel.DataTypes.Currency)PlotState.PlotBusinessState.ProfitMultiplier) *
                ((MelleVel.DataTypes.Currency)PlotState.PlotBusinessState.PermanentProfitMultiplier) *
                ((MelleVel.DataTypes.Currency)PlotState.PlotBusinessState.BusinessState.ProfitMultiplier) *
                ((MelleVel.DataTypes.Currency)PlotState.PlotBusinessState.BusinessState.PermanentProfitMultiplier) *
                ((MelleVel.DataTypes.Currency)PlotState.PlotBusinessState.BusinessState.RarityProfitMultiplier) *
                ((MelleVel.DataTypes.Currency)PlotState.UpgradeMultiplier);

            // Duration is not scaled by level, gem or upgrade factors; only the plot, plot
            // business and business duration multipliers, including rarity, scale the initial
            // duration.
            mDurationBonus = PlotState.PlotBusinessState.BusinessSetting.InitialDuration *
                this.DurationMultiplier *
                PlotState.PermanentDurationMultiplier *
                PlotState.PlotBusinessState.DurationMultiplier *
                PlotState.PlotBusinessState.PermanentDurationMultiplier *
                PlotState.PlotBusinessState.BusinessState.DurationMultiplier *
                PlotState.PlotBusinessState.BusinessState.PermanentDurationMultiplier *
                PlotState.PlotBusinessState.BusinessState.RarityDurationMultiplier;
        }

        /// <summary>
        /// Returns a predictive twin over the same PlotState that applies the given parameters on
        /// top of the live multipliers.
        /// </summary>
        public PredictablePlotStateBonusMultiplier CloneMutable(PredictIncomeParameters Parameters)
        {
            return DependencyManager.Create<PredictablePlotStateBonusMultiplier>(v =>
            {
                v.EnableLogs = this.EnableLogs;
                v.Setup(this.PlotState, Parameters);
            });
        }
    }

    /// <summary>
    /// Unlike the plot bonus, which starts from initial profit, the location ProfitBonus is a pure
    /// factor, where 1 means no bonus.
    /// </summary>
    public abstract class BaseLocationBonusMultiplier : BaseBonusMultiplier
    {
        protected GrowLocationState LocationState;

        public abstract BaseLocationBonusMultiplier CloneMutable(PredictIncomeParameters Parameters);

        protected override double ProfitMultiplier
        {
            get
            {
                double Result = this.LocationState.ProfitMultiplier;

                return Result;
            }
        }

        protected override double DurationMultiplier
        {
            get
            {
                double Result = this.LocationState.DurationMultiplier;

                return Result;
            }
        }

        /// <summary>
        /// Virtual so predictive subclasses can compute the cash bonus from adjusted cash instead
        /// of the live total.
        /// </summary>
        protected virtual MelleVel.DataTypes.Currency LocationCashBonus
        {
            get
            {
                MelleVel.DataTypes.Currency Result = this.LocationState.TotalCashBonusActual;

                return Result;
            }
        }

        /// <summary>
        /// Unlike the plot version, Setup refreshes immediately, so every override that
        /// CalculateBonus reads must already be usable when this runs.
        /// </summary>
        public void Setup(GrowLocationState LocationState)
        {
            this.LocationState = LocationState;

            this.RefreshBonus();
        }

        protected override void CalculateBonus()
        {
            mProfitBonus = ((MelleVel.DataTypes.Currency)(this.ProfitMultiplier *
                this.LocationState.PermanentProfitMultiplier * this.LocationState.GemProfitMultiplier));

            mDurationBonus = (this.DurationMultiplier * this.LocationState.PermanentDurationMultiplier);

            // Cash bonuses of 1 or less are ignored rather than allowed to reduce profit.
            MelleVel.DataTypes.Currency CashBonus = this.LocationCashBonus;

            if (CashBonus > 1)
            {
                mProfitBonus = mProfitBonus * CashBonus;
            }

            // Only subscriptions whose state reports IsSubscribed contribute. Their
            // ProfitMultiplier values are combined by the Multiply extension, starting from 1, and
            // applied to the profit bonus.
            mProfitBonus = mProfitBonus * ((MelleVel.DataTypes.Currency)this.LocationState.LocationSettings.SubscriptionSettings.Where(x => x.SubscriptionState.IsSubscribed.Value).Select(x => x.ProfitMultiplier).Multiply(1d));

            // The hooks run last, so subclass adjustments see the bonus with every other factor
            // already applied.
            this.mProfitBonus = this.UpdateProfitBonus(this.mProfitBonus);
            this.mDurationBonus = this.UpdateDurationBonus(this.mDurationBonus.Value);
        }

        public virtual double UpdateDurationBonus(double DurationBonus)
        {
            return DurationBonus;
        }

        public virtual MelleVel.DataTypes.Currency UpdateProfitBonus(MelleVel.DataTypes.Currency ProfitBonus)
        {
            return ProfitBonus;
        }
    }

    public class PredictableLocationBonusMultiplier : LocationBonusMultiplier
    {
        protected PredictIncomeParameters Parameters;

        /// <summary>
        /// Parameters must be stored before the base Setup call, because that call refreshes the
        /// bonus and the overridden members below read Parameters.
        /// </summary>
        public void Setup(GrowLocationState LocationState, PredictIncomeParameters Parameters)
        {
            this.Parameters = Parameters;
            this.Setup(LocationState);
        }

        /// <summary>
        /// Example: a live location multiplier of 2 with a predicted bonus of 1.5 yields 3.
        /// </summary>
        protected override double ProfitMultiplier
        {
            get
            {
                float PredictBonus = Parameters.GetLocationProfitBonus();

                double Result = base.ProfitMultiplier * PredictBonus;

                return Result;
            }
        }

        protected override double DurationMultiplier
        {
            get
            {
                float PredictBonus = Parameters.GetLocationDurationBonus();

                double Result = base.DurationMultiplier * PredictBonus;

                return Result;
            }
        }

        /// <summary>
        /// Predicts the cash bonus by scaling the per-seed bonus by the predicted cash boost. When
        /// Parameters.Cash is set, that amount is subtracted from current cash before the location
        /// state computes the bonus.
        /// </summary>
        protected override MelleVel.DataTypes.Currency LocationCashBonus
        {
            get
            {
                float CashBonus = this.LocationState.PerSeedBonus.Value * this.Parameters.GetCashBoost();

                MelleVel.DataTypes.Currency Cash = this.LocationState.Cash.Value;

                if (!MelleVel.DataTypes.Currency.IsNull(this.Parameters.Cash))
                {
                    Cash -= this.Parameters.Cash;
                }

                MelleVel.DataTypes.Currency Bonus = this.LocationState.CalculateCashBonus(Cash, CashBonus);

                return Bonus;
            }
        }
    }

    public class PredictableDefaultLocationBonusMultiplier : DefaultLocationBonusMultiplier
    {
        protected PredictIncomeParameters Parameters;

        /// <summary>
        /// Same ordering rule as in PredictableLocationBonusMultiplier: store Parameters first,
        /// then call the refreshing base Setup.
        /// </summary>
        public void Setup(GrowLocationState LocationState, PredictIncomeParameters Parameters)
        {
            this.Parameters = Parameters;
            this.Setup(LocationState);
        }

        protected override double ProfitMultiplier
        {
            get
            {
                float PredictBonus = Parameters.GetLocationProfitBonus();

                double Result = base.ProfitMultiplier * PredictBonus;

                return Result;
            }
        }

        protected override double DurationMultiplier
        {
            get
            {
                float PredictBonus = Parameters.GetLocationDurationBonus();

                double Result = base.DurationMultiplier * PredictBonus;

                return Result;
            }
        }

        /// <summary>
        /// Same cash prediction as in PredictableLocationBonusMultiplier.
        /// </summary>
        protected override MelleVel.DataTypes.Currency LocationCashBonus
        {
            get
            {
                float CashBonus = this.LocationState.PerSeedBonus.Value * this.Parameters.GetCashBoost();

                MelleVel.DataTypes.Currency Cash = this.LocationState.Cash.Value;

                if (!MelleVel.DataTypes.Currency.IsNull(this.Parameters.Cash))
                {
                    Cash -= this.Parameters.Cash;
                }

                MelleVel.DataTypes.Currency Bonus = this.LocationState.CalculateCashBonus(Cash, CashBonus);

                return Bonus;
            }
        }
    }

    public class PredictablePlotStateBonusMultiplier : PlotStateBonusMultiplier
    {
        protected PredictIncomeParameters Parameters;
        protected MelleVel.State.Elements.PredictAddLevelsResponse ParametersLevels;

        /// <summary>
        /// Assigns PlotState directly instead of calling the base Setup, so the cache stays empty
        /// until the first read. The predicted level gain is fetched once here and reused by every
        /// later calculation.
        /// </summary>
        public void Setup(MelleVel.State.Elements.PlotState PlotState, PredictIncomeParameters Parameters)
        {
            this.PlotState = PlotState;
            this.Parameters = Parameters;
            this.ParametersLevels = Parameters.GetAddLevels(PlotState.PlotBusinessState);
        }

        /// <summary>
        /// Example: a live plot multiplier of 2, a predicted plot bonus of 1.5 and a level profit
        /// factor of 1.2 give 3.6.
        /// </summary>
        protected override double ProfitMultiplier
        {
            get
            {
                double PredictedBonus = Parameters.GetPlotProfitBonus(this.PlotState.Index);
                double PredictedLevelsBonus = ParametersLevels.Profit;

                double Result = base.ProfitMultiplier * PredictedBonus * PredictedLevelsBonus;

                return Result;
            }
        }

        protected override double DurationMultiplier
        {
            get
            {
                double PredictedBonus = Parameters.GetPlotDurationBonus(this.PlotState.Index);
                double PredictedLevelsBonus = ParametersLevels.ProductionTime;

                double Result = base.DurationMultiplier * PredictedBonus * PredictedLevelsBonus;

                return Result;
            }
        }

        /// <summary>
        /// Example: level 10 with 5 predicted extra levels computes profit as if the plot were at
        /// level 15.
        /// </summary>
        protected override int Levels
        {
            get
            {
                int Result = base.Levels + ParametersLevels.Levels;

                return Result;
            }
        }
    }
}
