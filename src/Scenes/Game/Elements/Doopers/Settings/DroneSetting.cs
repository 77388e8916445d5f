/*
 * Holds one drone's JSON configuration together with derived values cached on the instance. Reward
 * pools are built per category from Rewards, and Credit rewards are left out until gold bars are
 * unlocked in player state. The show chance wraps the setting itself for a chance pool.
 * IsTriggered decides when the drone flies by comparing a random delay with time counted in the
 * drone's persisted state. GetRewards, DroneState and IsTriggered use the injected
 * PlayerStateManager, so an instance must be injected before these are called.
 */
using MelleVel.Scenes.Game.Elements.Doopers.States;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Helper;
using MelleVel.State;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Elements.Doopers.Settings
{
    public class DroneSetting
    {
        /// <summary>
        /// Unlock state the cached pools were built for; starts as false.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        protected bool GoldBarsUnlocked;

        [NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        [Inject]
        protected PlayerStateManager PlayerStateManager;

        [Newtonsoft.Json.JsonProperty("locationID")]
        public string LocationID { get; set; }

        [Newtonsoft.Json.JsonProperty("id")]
        public string ID { get; set; }

        [Newtonsoft.Json.JsonProperty("afterPlot")]
        public int AfterPlot { get; set; }

        [Newtonsoft.Json.JsonProperty("minDelay")]
        public int MinDelay { get; set; }

        [Newtonsoft.Json.JsonProperty("maxDelay")]
        public int MaxDelay { get; set; }

        [Newtonsoft.Json.JsonProperty("facebookRequired")]
        public bool FacebookRequired { get; set; }

        [Newtonsoft.Json.JsonProperty("facebookDependent")]
        public bool FacebookDependent { get; set; }

        [Newtonsoft.Json.JsonProperty("speedMultiplier")]
        protected float mSpeedMultiplier { get; set; }

        /// <summary>
        /// Values below 1, including a missing JSON value of 0, become 1 and are written back, so a
        /// flight never runs slower than base speed.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public float SpeedMultiplier
        {
            get
            {
                if (mSpeedMultiplier < 1)
                {
                    mSpeedMultiplier = 1;
                }

                return mSpeedMultiplier;
            }
        }

        [Newtonsoft.Json.JsonProperty("rewards")]
        public List<DroneRewardSetting> Rewards { get; set; }

        [Newtonsoft.Json.JsonProperty("minTapCount")]
        public int MinTapCount { get; set; }

        [Newtonsoft.Json.JsonProperty("maxTapCount")]
        public int MaxTapCount { get; set; }

        [Newtonsoft.Json.JsonProperty("premiumRewardChance")]
        public float PremiumRewardChance { get; set; }

        [Newtonsoft.Json.JsonProperty("showPoolChances")]
        public int mShowPoolChances { get; set; }

        /// <summary>
        /// Zero or negative configured values become 1, so the show chance is never below 1.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int ShowPoolChances
        {
            get
            {
                if (mShowPoolChances <= 0)
                {
                    return 1;
                }

                return mShowPoolChances;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        protected ChanceStackRequestItem<DroneSetting> mShowChanceSetting { get; set; }

        /// <summary>
        /// Built on first read and cached, so later changes to the configured chance are not
        /// reflected.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ChanceStackRequestItem<DroneSetting> ShowChanceSetting
        {
            get
            {
                if (mShowChanceSetting == null)
                {
                    mShowChanceSetting = new ChanceStackRequestItem<DroneSetting>();
                    mShowChanceSetting.Chance = ShowPoolChances;
                    mShowChanceSetting.Item = this;
                }

                return mShowChanceSetting;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsDefault
        {
            get
            {
                return ID == Drone.DefaultDroneID;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        protected Dictionary<RewardCategory, ChanceStackRequest<DroneRewardSetting>> mRewardsChance { get; set; }

        /// <summary>
        /// If the player's gold bar unlock state differs from the one the cache was built for,
        /// every pool is dropped and rebuilt on demand, because Credit rewards are allowed only
        /// once unlocked. Example: a pool built without Credit is cleared on the first call after
        /// unlocking and rebuilt with Credit included. Each item's chance is its PoolChances, and a
        /// category with no matching rewards gives an empty pool.
        /// </summary>
        public ChanceStackRequest<DroneRewardSetting> GetRewards(RewardCategory Category)
        {
            if (mRewardsChance == null)
            {
                mRewardsChance = new Dictionary<RewardCategory, ChanceStackRequest<DroneRewardSetting>>();
            }

            if (GoldBarsUnlocked != PlayerStateManager.State.GoldBarHudUnlocked.Value)
            {
                GoldBarsUnlocked = PlayerStateManager.State.GoldBarHudUnlocked.Value;
                mRewardsChance.Clear();
            }

            if (!mRewardsChance.ContainsKey(Category))
            {
                mRewardsChance[Category] = new ChanceStackRequest<DroneRewardSetting>();
                mRewardsChance[Category].AddRange(
                    Rewards.Where(x => x.RewardCategory == Category && IsValidRewardType(x.RewardType)).
                    Select(x => new ChanceStackRequestItem<DroneRewardSetting>() { Item = x, Chance = x.PoolChances })
                );
            }

            return mRewardsChance[Category];
        }

        /// <summary>
        /// Looked up again on every read from this setting's location state.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DroneState DroneState
        {
            get
            {
                return PlayerStateManager.GetLocationState(LocationID).GetDroneState(this);
            }
        }

        /// <summary>
        /// The first call rolls a delay as an int from MinDelay up to MaxDelay minus one and
        /// returns false. Later calls return true once TimePassed exceeds that delay, then clear
        /// both values so the next call rolls again. Example: a roll of 90 fires on the first check
        /// after TimePassed goes above 90.
        /// </summary>
        public bool IsTriggered()
        {
            if (DroneState.TriggerTime == null)
            {
                DroneState.TriggerTime = UnityEngine.Random.Range(MinDelay, MaxDelay);
                return false;
            }

            if (DroneState.TimePassed > DroneState.TriggerTime.Value)
            {
                DroneState.TriggerTime = null;
                DroneState.TimePassed = 0;
                return true;
            }

            return false;
        }

        protected bool IsValidRewardType(RewardType Type)
        {
            if (Type == RewardType.Credit)
            {
                return PlayerStateManager.State.GoldBarHudUnlocked.Value;
            }

            return true;
        }
    }
}
