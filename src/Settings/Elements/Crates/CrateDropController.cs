/*
 * Builds the rewards a crate can drop for a player at one grow location and hands them out one at
 * a time. ForCrate stores the crate and both state references, then fills DropsAvailable in the
 * fixed order coins, cash, gems, jars, adding each only when the crate's matching Has flag holds.
 * Coin and cash ranges scale with location income and cash but are raised to crate-defined floors.
 * NextDrop removes the head entry and rolls its value, and an empty list is rebuilt, so drops
 * cycle.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MelleVel.DataTypes;
using MelleVel.State;


namespace MelleVel.Settings.Elements.Crates {
    public class CrateDropController 
    {

        /// <summary>
        /// Public and mutable; NextDrop removes from the front, so the list order decides what
        /// drops next.
        /// </summary>
        public List<CrateDropSetting> DropsAvailable;
        private CrateSetting CrateSetting;
        private PlayerStateManager PlayerStateManager;
        private GrowLocationState LocationState;


        public CrateDropController()
        {
        }

        /// <summary>
        /// Use this factory rather than the bare constructor. The constructor leaves the crate and
        /// state references null, and assignDropsAvailable would throw on them.
        /// </summary>
        public static CrateDropController ForCrate( CrateSetting crate, PlayerStateManager PlayerStateManager, GrowLocationState LocationState )
        {
            // Create controller
            var retval = new CrateDropController() { 
                CrateSetting = crate, 
                PlayerStateManager = PlayerStateManager,
                LocationState = LocationState
            };

            // Go Ahead and Assign Drops Available
            retval.assignDropsAvailable();

            // Done
            return retval;
        }

        public int DropsAvailableCount
        {
            get {
                return (this.DropsAvailable != null) ? this.DropsAvailable.Count : 0;
            }
        }

        public bool HasDropAvailable
        {
            get {
                return this.DropsAvailableCount > 0;
            }
        }

        public CrateDropSetting NextDrop
        {
            get {
                // A missing or empty list is refilled first. It stays empty only when the crate
                // has no Has flag set, in which case a warning is logged and null returned.
                if ( this.DropsAvailable == null || this.DropsAvailable.Count <= 0 ) {
                    this.assignDropsAvailable();
                    if ( this.DropsAvailable == null || this.DropsAvailable.Count <= 0 ) {
                        UnityEngine.Debug.LogWarning("No valid drops found for player");
                        return null;
                    }
                }

                // Reading this property changes state: it takes and removes the first entry, then
                // rolls its DroppedValue, so two reads give two different drops.
                var retval = this.DropsAvailable[0];
                this.DropsAvailable.RemoveAt(0);                    
                retval.AssignDropValue( this.PlayerStateManager );

                return retval;
            }
        }


        #region Private Logic

        private void assignDropsAvailable() 
        {
            this.DropsAvailable = new List<CrateDropSetting>();



            // Coins ( or Silver ) 
            if ( this.CrateSetting.HasCoins ) {

                // The coin range is the crate's min and max seconds times the location's profit
                // per second, so 60 and 120 seconds at 10 per second give 600 to 1200.
                Currency income = this.LocationState.ProfitPerSecond;

                var coins = new CrateDropSetting() {
                    CrateDropType = CrateDropTypes.Coin,
                    MinValue = this.CrateSetting.minCoinsSeconds * income.ToDouble(),
                    MaxValue = this.CrateSetting.maxCoinsSeconds * income.ToDouble()
                    
                };
          
                var bonus = this.LocationState.TotalCashBonusActual.ToDouble();
                // A zero cash bonus is treated as 1 so the floor below isn't zeroed.
                if ( bonus == 0.0 ) bonus = 1.0;

                var minimumCurrency = this.CrateSetting.minCoinsValue * bonus;

                // The floor is minCoinsValue times the bonus. If the income-based minimum falls
                // below it, the range becomes floor to 1.3 times floor, so minCoinsValue 1000 with
                // bonus 2 lifts 600–1200 to 2000–2600.
                if( coins.MinValue < minimumCurrency ) {
                    coins.MinValue = minimumCurrency;
                    coins.MaxValue = coins.MinValue * 1.3d;
                }
                

                this.DropsAvailable.Add( coins );

            }

            // Cash ( or Gold )
            if ( this.CrateSetting.HasCash ) {

                Currency current_cash = this.LocationState.CashStockpileFromBonus;

                // Multipliers 0.5 and 2 on a stockpile of 100 give a range of 50 to 200.
                var minimumCashValue = this.CrateSetting.minCashMultiplier * current_cash.ToDouble();
                var maximumCashValue = this.CrateSetting.maxCashMultiplier * current_cash.ToDouble();

                // When that minimum is at or below minCashValue, the range becomes minCashValue up
                // to a rounded random 1.0–1.3 multiple of it, so 200 gives a maximum between 200
                // and 260.
                if( minimumCashValue <= this.CrateSetting.minCashValue ) {
                    minimumCashValue = this.CrateSetting.minCashValue;
                    maximumCashValue = System.Math.Round( this.CrateSetting.minCashValue * UnityEngine.Random.Range(1.0f, 1.3f) );
                }

                this.DropsAvailable.Add(
                    new CrateDropSetting() {
                        CrateDropType = CrateDropTypes.Cash,
                        MinValue = minimumCashValue,
                        MaxValue = maximumCashValue
                    }
                );
            }

            // Gems ( or Diamonds )
            if ( this.CrateSetting.HasGems ) {
                // Gem and jar ranges are fixed counts from the crate, independent of the location
                // state.
                this.DropsAvailable.Add(
                    new CrateDropSetting() {
                        CrateDropType = CrateDropTypes.Gem,
                        MinValue = this.CrateSetting.minGemsCount,
                        MaxValue = this.CrateSetting.maxGemsCount
                    }
                );
            }

            // Jars ( or Cacti )
            if ( this.CrateSetting.HasJars ) {
                this.DropsAvailable.Add(
                    new CrateDropSetting() {
                        CrateDropType = CrateDropTypes.Jar,
                        MinValue = this.CrateSetting.minJarsCount,
                        MaxValue = this.CrateSetting.maxJarsCount
                    }
                );
            }


            
        }

        #endregion
    }
}
