/*
 * Holds the profit and duration multipliers that boosters stack onto a game object. They are saved
 * to JSON through the protected backing properties, and the public wrappers normalize the values
 * when read. ApplyBooster checks the booster with IsBoostSupported, multiplies the matching
 * multiplier by the booster's effect and triggers a sound through the injected SoundManager. Clear
 * resets only the temporary multipliers, so the permanent ones keep accumulating. Subclasses can
 * veto boosts through CanApplyBoost or change the accepted types by overriding IsBoostSupported.
 */
using System;
using Fabric;
using MelleVel.DataTypes;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Sound;
using MelleVel.State;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.State.Base
{
    public abstract class BaseBonusContainer
    {
        /// <summary>
        /// Injected by Zenject and excluded from both serializers, so these are null on an instance
        /// that was deserialized but never injected; PlaySound needs SoundManager.
        /// </summary>
        [NonSerialized][Inject][JsonIgnore] protected SoundManager SoundManager;
        [NonSerialized][Inject][JsonIgnore] protected PlayerStateManager PlayerStateManager;
        /// <summary>
        /// When an override returns false, ApplyBooster still accepts the booster type but changes
        /// nothing and returns false.
        /// </summary>
        [JsonIgnore] public virtual bool CanApplyBoost { get { return true; } }

        /// <summary>
        /// Serialized under this key while the public property below is ignored, so loaded values
        /// skip the clamping until they are first read.
        /// </summary>
        [JsonProperty("profitMultiplier")]
        protected double mProfitMultiplier { get; set; }
        /// <summary>
        /// Reading repairs the stored value and writes the repair back: anything below 1 becomes 1
        /// and infinity becomes float.MaxValue. Example: a stored 0.5 reads as 1 and stays 1
        /// afterwards. The setter guards only against infinity, so a value below 1 is kept until
        /// the next read.
        /// </summary>
        [JsonIgnore]
        public double ProfitMultiplier
        {
            get
            {
                if (mProfitMultiplier < 1)
                {
                    mProfitMultiplier = 1;
                }

                if (double.IsInfinity(mProfitMultiplier))
                {
                    mProfitMultiplier = float.MaxValue;
                }

                return mProfitMultiplier;
            }
            set
            {
                if (double.IsInfinity(value))
                {
                    mProfitMultiplier = float.MaxValue;
                }
                else
                {
                    mProfitMultiplier = value;
                }
            }
        }

        [JsonProperty("permanentProfitBonus")]
        protected double mPermanentProfitMultiplier { get; set; }
        /// <summary>
        /// Same floor of 1 as ProfitMultiplier, applied on read, but without the infinity guard.
        /// </summary>
        [JsonIgnore]
        public double PermanentProfitMultiplier
        {
            get
            {
                if (mPermanentProfitMultiplier < 1)
                {
                    mPermanentProfitMultiplier = 1;
                }

                return mPermanentProfitMultiplier;
            }
            set
            {
                mPermanentProfitMultiplier = value;
            }
        }

        /// <summary>
        /// Nullable so a key missing from saved JSON can be detected; the getter turns null into a
        /// neutral 1.
        /// </summary>
        [JsonProperty("durationMultiplier")]
        protected double? mDurationMultiplier { get; set; }
        [JsonIgnore]
        public double DurationMultiplier
        {
            get
            {
                if (!mDurationMultiplier.HasValue)
                {
                    mDurationMultiplier = 1f;
                }

                return mDurationMultiplier.Value;
            }
            set
            {
                mDurationMultiplier = value;
            }
        }

        [JsonProperty("permanentdurationBonus")]
        protected double? mPermanentDurationMultiplier { get; set; }
        /// <summary>
        /// Same null-to-1 default as DurationMultiplier; there is no lower bound, so duration
        /// boosts can push it below 1.
        /// </summary>
        [JsonIgnore]
        public double PermanentDurationMultiplier
        {
            get
            {
                if(!mPermanentDurationMultiplier.HasValue)
                {
                    mPermanentDurationMultiplier = 1f;
                }

                return mPermanentDurationMultiplier.Value;
            }
            set
            {
                mPermanentDurationMultiplier = value;
            }
        }

        /// <summary>
        /// Only the two production-time types and the two profit types pass. A null booster is
        /// rejected here, which lets ApplyBooster dereference Boost afterwards.
        /// </summary>
        public virtual bool IsBoostSupported(MelleVel.Settings.Elements.Booster Boost)
        {
            return Boost != null && (Boost.BoosterType == BoosterTypes.ProductionTime || Boost.BoosterType == BoosterTypes.PermanentProductionTime ||
            Boost.BoosterType == BoosterTypes.Profit || Boost.BoosterType == BoosterTypes.PermanentProfit);
        }

        public virtual bool ApplyBooster(MelleVel.Settings.Elements.Booster Boost)
        {
            bool Result = false;

            if (!IsBoostSupported(Boost))
            {
                return Result;
            }

            // Effects of zero or below are refused, so a booster cannot zero out a multiplier or
            // flip its sign.
            if (this.CanApplyBoost && Boost.BoosterEffect > 0)
            {
                switch (Boost.BoosterType)
                {
                    // Duration multipliers have no floor: 1 × 0.5 gives 0.5, which shortens the
                    // duration computed from it in the bonus multipliers.
                    case BoosterTypes.ProductionTime:
                        this.PlaySound("OnProductionTimeCardPurchased");
                        DurationMultiplier *= Boost.BoosterEffect;
                        Result = true;
                        break;
                    case BoosterTypes.PermanentProductionTime:
                        this.PlaySound("OnProductionTimeCardPurchased");
                        PermanentDurationMultiplier *= Boost.BoosterEffect;
                        Result = true;
                        break;
                    // Profit goes through the clamping setter and getter. Example: 2 × 3 stores 6,
                    // while an effect of 0.5 on a multiplier of 1 stores 0.5 but reads back as 1.
                    case BoosterTypes.Profit:
                        this.PlaySound("OnProfitCardPurchased");
                        ProfitMultiplier *= Boost.BoosterEffect;
                        Result = true;
                        break;
                    case BoosterTypes.PermanentProfit:
                        this.PlaySound("OnProfitCardPurchased");
                        PermanentProfitMultiplier *= Boost.BoosterEffect;
                        Result = true;
                        break;
                }
            }

            return Result;
        }

        public virtual void PlaySound(string Name)
        {
            SoundManager.TriggerEvent(Name);
        }

        /// <summary>
        /// Only the temporary multipliers return to 1; the permanent ones survive a Clear.
        /// </summary>
        public virtual void Clear()
        {
            this.ProfitMultiplier = 1;
            this.DurationMultiplier = 1;
        }
    }
}
