/*
 * Tracks one boost's timers and effect: the remaining active time, a separate countdown before a
 * forced end, and two cooldowns. Each timer is a lazily created ReactiveProperty so observers can
 * follow changes. The time setters clamp at zero, and the active-time methods keep MaxSecondsLeft
 * as a high-water mark that PercentRemaining divides by. The effect comes from a default Booster,
 * optionally replaced by a stronger override through SetActiveBoostEffect, and GetActiveBoost
 * hands out copies of whichever applies. Clone takes a value snapshot of the two countdowns in a
 * BoostStateClone that still points back to this state.
 */
using System;
using UniRx;
using Newtonsoft.Json;
using MelleVel.Settings.Elements;
using MelleVel.Extensions;
using MelleVel.Settings;
using UnityEngine;

namespace MelleVel.State.Elements
{
    public class BoostState
    {
        /// <summary>
        /// Serialized as ReactiveProperty values; the lazy accessors below create them when the
        /// JSON did not supply them.
        /// </summary>
        [JsonProperty("freeCoolDownTimer")]
        protected ReactiveProperty<double> mFreeCoolDownTimeLeft;

        [JsonProperty("coolDownTimer")]
        protected ReactiveProperty<double> mCoolDownTimeLeft;

        /// <summary>
        /// The default booster is JsonIgnore'd, so it has to come from here or from
        /// SetDefaultBoost; otherwise DefaultBoost falls back to a neutral booster.
        /// </summary>
        public BoostState(BoostTypes pBoostType, Booster pBooster)
        {
            this.Key = pBoostType;
            this.mDefaultBoost = pBooster;
        }

        [JsonIgnore]
        public bool IsPaused { get; set; }

        /// <summary>
        /// Active exactly while SecondsLeft is above zero, so ClearSecondsLeft or a negative
        /// AddTime that clamps to zero ends the boost.
        /// </summary>
        [JsonIgnore]
        public bool IsActive
        {
            get
            {
                return this.SecondsLeft.Value > 0;
            }
        }

        [JsonIgnore]
        public ReactiveProperty<bool> mIsActiveReactive { get; set; }

        /// <summary>
        /// Created with the current activity, then kept in step by a subscription to SecondsLeft.
        /// It is written only when activity flips, so observers see transitions rather than every
        /// tick.
        /// </summary>
        [JsonIgnore]
        public ReactiveProperty<bool> IsActiveReactive
        {
            get
            {
                if(this.mIsActiveReactive == null)
                {
                    this.mIsActiveReactive = new ReactiveProperty<bool>(this.IsActive);
                }

                this.SecondsLeft.Subscribe(_ =>
                {
                    if (this.mIsActiveReactive.Value != IsActive)
                    {
                        this.mIsActiveReactive.Value = IsActive;
                    }
                });

                return this.mIsActiveReactive;
            }
        }

        [JsonProperty("key")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public BoostTypes Key { get; set; }

        /// <summary>
        /// High-water mark of SecondsLeft, raised by AddTime and ResetTime but not by SetTime and
        /// never lowered here, so PercentRemaining measures against the longest time seen.
        /// </summary>
        [JsonProperty("maxSecondsLeft")]
        protected double MaxSecondsLeft { get; set; }

        [JsonProperty("secondsLeft")]
        protected ReactiveProperty<double> mSecondsLeft { get; set; }
        [JsonIgnore]
        protected ReactiveProperty<double> SecondsLeft
        {
            get
            {
                if (this.mSecondsLeft == null)
                {
                    this.mSecondsLeft = new ReactiveProperty<double>(0);
                }

                return this.mSecondsLeft;
            }
        }

        // Times remains before force ending the boost
        [JsonProperty("secondsLeftBeforeForceEnd")]
        protected ReactiveProperty<double> mSecondsLeftBeforeForceEnd { get; set; }
        [JsonIgnore]
        public ReactiveProperty<double> SecondsLeftBeforeForceEnd
        {
            get
            {
                if (this.mSecondsLeftBeforeForceEnd == null)
                {
                    this.mSecondsLeftBeforeForceEnd = new ReactiveProperty<double>(0);
                }

                return this.mSecondsLeftBeforeForceEnd;
            }
        }

        [JsonIgnore]
        protected Booster mDefaultBoost { get; set; }

        /// <summary>
        /// Falls back to a None booster with effect 1, a neutral multiplier that
        /// BaseBonusContainer.IsBoostSupported would reject.
        /// </summary>
        [JsonIgnore]
        public Booster DefaultBoost
        {
            get
            {
                if(this.mDefaultBoost == null)
                {
                    this.mDefaultBoost = new Booster() { BoosterType = BoosterTypes.None, BoosterEffect = 1 };
                }

                return this.mDefaultBoost;
            }
        }

        /// <summary>
        /// Serialized, unlike the default booster, so an override set through SetActiveBoostEffect
        /// survives a save and load.
        /// </summary>
        [JsonProperty("overridenBoost")]
        public Booster OverridenBoost { get; protected set; }

        [JsonIgnore]
        public ReactiveProperty<double> FreeCoolDownTimeLeft
        {
            get
            {
                if (this.mFreeCoolDownTimeLeft == null)
                {
                    this.mFreeCoolDownTimeLeft = new ReactiveProperty<double>(0);
                }

                return this.mFreeCoolDownTimeLeft;
            }
        }

        [JsonIgnore]
        public ReactiveProperty<double> CoolDownTimeLeft
        {
            get
            {
                if (this.mCoolDownTimeLeft == null)
                {
                    this.mCoolDownTimeLeft = new ReactiveProperty<double>(0);
                }

                return this.mCoolDownTimeLeft;
            }
        }

        /// <summary>
        /// Adds a possibly negative delta and clamps at zero: 10 s left plus -15 gives 0. The
        /// maximum then grows if the new value exceeds it, so adding time also raises the
        /// denominator of PercentRemaining.
        /// </summary>
        public virtual void AddTime(double Time)
        {
            double NewValue = this.SecondsLeft.Value + Time;

            if (NewValue < 0)
            {
                NewValue = 0;
            }

            this.SecondsLeft.Value = NewValue;

            if (MaxSecondsLeft < this.SecondsLeft.Value)
            {
                this.MaxSecondsLeft = this.SecondsLeft.Value;
            }
        }

        /// <summary>
        /// Overwrites without touching MaxSecondsLeft, so countdown ticks lower PercentRemaining;
        /// the equality check avoids notifying subscribers when the value is unchanged.
        /// </summary>
        public virtual void SetTime(double Time)
        {
            if (Time < 0)
            {
                Time = 0;
            }

            if (this.SecondsLeft.Value != Time)
            {
                this.SecondsLeft.Value = Time;
            }
        }

        /// <summary>
        /// Unlike SetTime, raises MaxSecondsLeft when the new value is higher, but only when the
        /// value actually changes.
        /// </summary>
        public virtual void ResetTime(double Time = 0)
        {
            if (Time < 0)
            {
                Time = 0;
            }

            if (this.SecondsLeft.Value != Time)
            {
                this.SecondsLeft.Value = Time;

                if (MaxSecondsLeft < this.SecondsLeft.Value)
                {
                    this.MaxSecondsLeft = this.SecondsLeft.Value;
                }
            }
        }

        /// <summary>
        /// Same clamp at zero as AddTime, applied to the force-end countdown, which has no maximum
        /// tracking.
        /// </summary>
        public virtual void AddTimeBeforeForceEnd(double Time)
        {
            double NewValue = this.SecondsLeftBeforeForceEnd.Value + Time;

            if (NewValue < 0)
            {
                NewValue = 0;
            }

            this.SecondsLeftBeforeForceEnd.Value = NewValue;
        }

        public virtual void SetTimeBeforeForceEnd(double Time)
        {
            if (Time < 0)
            {
                Time = 0;
            }

            if (this.SecondsLeftBeforeForceEnd.Value != Time)
            {
                this.SecondsLeftBeforeForceEnd.Value = Time;
            }
        }
                
        [JsonIgnore]
        public virtual ReactiveProperty<double> TimeLeftReactive
        {
            get
            {
                return this.SecondsLeft;
            }
        }

        public virtual double TimeLeft()
        {
            return this.SecondsLeft.Value;
        }

        public virtual int TimeLeftAsInt()
        {
            // Math.Round with zero digits uses banker's rounding by default, so 2.5 s becomes 2
            // and 3.5 s becomes 4.
            return Convert.ToInt32(Math.Round(this.SecondsLeft.Value, 0));
        }

        public virtual string TimeLeftAsReadable()
        {
            return TimeSpan.FromSeconds(this.SecondsLeft.Value).ToReadableString(true);
        }

        public virtual IDisposable SubscribeOnTimeChangedBeforeForceEnd(Action<double> onNext)
        {
            return this.SecondsLeftBeforeForceEnd.Subscribe(onNext);
        }

        public virtual double TimeLeftBeforeForceEnd()
        {
            return this.SecondsLeftBeforeForceEnd.Value;
        }

        public virtual int TimeLeftBeforeForceEndAsInt()
        {
            return Convert.ToInt32(Math.Round(this.SecondsLeftBeforeForceEnd.Value, 0));
        }

        public virtual string TimeLeftBeforeForceEndAsReadable()
        {
            return TimeSpan.FromSeconds(this.SecondsLeftBeforeForceEnd.Value).ToReadableString(true);
        }

        /// <summary>
        /// Accepts an override only if it beats the default: a higher effect for Profit, or a lower
        /// one for ProductionTime, where a smaller multiplier shortens production. Example: with a
        /// ProductionTime default of 0.5, 0.25 is accepted and 0.75 ignored. Other default types
        /// never get an override, and a rejected call leaves any existing override in place.
        /// </summary>
        public void SetActiveBoostEffect(float BoostEffect)
        {
            bool ValidEffect = false;

            if (this.DefaultBoost.BoosterType == BoosterTypes.Profit && this.DefaultBoost.BoosterEffect < BoostEffect)
            {
                ValidEffect = true;
            }

            if (this.DefaultBoost.BoosterType == BoosterTypes.ProductionTime && this.DefaultBoost.BoosterEffect > BoostEffect)
            {
                ValidEffect = true;
            }

            if (ValidEffect)
            {
                this.OverridenBoost = new Booster()
                {
                    BoosterType = DefaultBoost.BoosterType,
                    BoosterEffect = BoostEffect
                };
            }
        }

        /// <summary>
        /// Returns a fresh copy, so callers can modify the result without changing the stored
        /// default or override.
        /// </summary>
        public Booster GetActiveBoost()
        {
            if(OverridenBoost != null)
            {
                return new Booster()
                {
                    BoosterEffect = OverridenBoost.BoosterEffect,
                    BoosterType = OverridenBoost.BoosterType
                };
            }

            return new Booster()
            {
                BoosterEffect = DefaultBoost.BoosterEffect,
                BoosterType = DefaultBoost.BoosterType
            };
        }

        public void ResetActiveBoost()
        {
            this.OverridenBoost = null;
        }

        /// <summary>
        /// Example: a maximum of 60 s with 15 s left gives 0.25; with no recorded maximum the
        /// result is 0.
        /// </summary>
        public float PercentRemaining()
        {
            if (this.MaxSecondsLeft > 0)
            {
                return Convert.ToSingle(this.SecondsLeft.Value / this.MaxSecondsLeft);
            }

            return 0;
        }

        /// <summary>
        /// Copies the two countdown values as they are now but shares the BoostState reference, so
        /// the snapshot can be advanced separately while still reaching the live state.
        /// </summary>
        public BoostStateClone Clone()
        {
            return new BoostStateClone
            {
                SecondsLeft = this.SecondsLeft.Value,
                SecondsLeftBeforeForceEnd = this.SecondsLeftBeforeForceEnd.Value,
                BoostState = this
            };
        }

        /// <summary>
        /// Returns this so the call can be chained after construction or loading.
        /// </summary>
        public BoostState SetDefaultBoost(Booster pBooster)
        {
            this.mDefaultBoost = pBooster;

            return this;
        }

        /// <summary>
        /// Ends the boost immediately while keeping MaxSecondsLeft.
        /// </summary>
        public void ClearSecondsLeft()
        {
            this.SecondsLeft.Value = 0;
        }
    }

    public class BoostStateClone
    {
        public double SecondsLeftBeforeForceEnd { get; set; }
        public double SecondsLeft { get; set; }
        public BoostState BoostState { get; set; }

        /// <summary>
        /// Shallow copy: the numbers are duplicated and the BoostState reference is shared.
        /// </summary>
        public BoostStateClone Clone()
        {
            return new BoostStateClone()
            {
                BoostState = this.BoostState,
                SecondsLeft = this.SecondsLeft,
                SecondsLeftBeforeForceEnd = this.SecondsLeftBeforeForceEnd
            };
        }
    }
}
