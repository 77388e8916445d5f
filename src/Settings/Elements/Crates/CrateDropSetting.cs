/*
 * Holds one crate reward: its kind, a value range and the value actually rolled. AssignDropValue
 * must run before Award, which grants the rolled amount through PlayerStateManager according to
 * the drop kind.
 */
using System;

using MelleVel.DataTypes;
using MelleVel.State;


namespace MelleVel.Settings.Elements.Crates {
    public class CrateDropSetting
    {
        public CrateDropTypes CrateDropType;
        public double MinValue;
        public double MaxValue;
        public double DroppedValue;

        public CrateDropSetting()
        {
        }

        public int DroppedValueCeil 
        {
            get {
                return UnityEngine.Mathf.CeilToInt((float)this.DroppedValue);
            }
        }

        public int DroppedValueFloor 
        {
            get {
                return UnityEngine.Mathf.FloorToInt((float)this.DroppedValue);
            }
        }

        /// <summary>
        /// Uniform in [MinValue, MaxValue), since NextDouble stays below 1; equal bounds return
        /// MinValue.
        /// </summary>
        public double RandomValue
        {
            get {
                System.Random random = new System.Random();
                double result = random.NextDouble() * (MaxValue - MinValue) + MinValue;
                return result;
            }
        }

        public void AssignDropValue( PlayerStateManager playerStateManager ) {
            // Math.Round uses banker's rounding by default, so 2.5 gives 2 and 3.5 gives 4.
            this.DroppedValue = System.Math.Round( this.RandomValue );

            switch( this.CrateDropType ) {
                case CrateDropTypes.Gem:
                case CrateDropTypes.Jar: {
                    // Gem and Jar drops then take either the ceiling or the floor of the value,
                    // chosen by a coin flip from UnityEngine.Random.
                    this.DroppedValue = ( UnityEngine.Random.Range(0.0f, 1.0f) >= 0.5 ) ? this.DroppedValueCeil : this.DroppedValueFloor;
                    break;
                }
            }
        }

        /// <summary>
        /// Cash drops are paid as seeds and Coin drops as money, both at the given location. Jar
        /// and gem counts use the ceiling of the rolled value, and gems don't use LocationState.
        /// </summary>
        public void Award( PlayerStateManager PlayerStateManager, State.GrowLocationState LocationState ) 
        {
            switch( this.CrateDropType ) {
                case CrateDropTypes.Cash: {
                    PlayerStateManager.AddSeeds( (Currency)this.DroppedValue, LocationState, true );
                    break;
                }
                case CrateDropTypes.Coin: {
                    PlayerStateManager.AddMoney( (Currency)this.DroppedValue, LocationState );
                    break;
                }
                case CrateDropTypes.Jar: {
                    PlayerStateManager.AddJar( this.DroppedValueCeil, LocationState );
                    break;
                }
                case CrateDropTypes.Gem: {
                    PlayerStateManager.AddGems( this.DroppedValueCeil, false, true );
                    break;
                }
            }
        }

        public override string ToString() {
            return string.Format("[CrateDropSetting: CrateDropType={0}, MinValue={1}, MaxValue={2}]", this.CrateDropType, Currency.Create(this.MinValue).ToString(true), Currency.Create(this.MaxValue).ToString(true) );
        }
    }
}
