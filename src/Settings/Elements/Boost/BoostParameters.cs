/*
 * Holds a boost's type, duration and effect. The type is parsed from text and falls back to Profit
 * when it is unset or unknown.
 */
using UnityEngine;

namespace MelleVel.Settings.Elements.Boost
{
    public class BoostParameters
    {
        protected BoosterTypes mBoostType { get; set; } //- This one is the unmodified value from the server.

        public BoosterTypes BoostType
        {
            get
            {
                // The enum's zero value counts as unset, so a type that was never assigned reads
                // as Profit.
                if (mBoostType == default(BoosterTypes))
                    return BoosterTypes.Profit;

                return mBoostType;
            }
            set
            {
                mBoostType = value;
            }
        }

        public float BoostTime { get; set; }
        public float BoostEffect { get; set; }

        /// <summary>
        /// Enum.Parse is case-sensitive here; null or empty input leaves the type unchanged, while
        /// an unknown name throws, is caught, and sets Profit.
        /// </summary>
        public void SetBoostType(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var boostType = (BoosterTypes) System.Enum.Parse(typeof (BoosterTypes), value);
                    BoostType = boostType;
                }
            }
            catch
            {
                BoostType = BoosterTypes.Profit;
            }
        }
    }
}
