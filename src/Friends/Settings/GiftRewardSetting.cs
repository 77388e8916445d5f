/*
 * Defines the gift reward options read from settings JSON and draws one of them at random. Each
 * option wraps itself once in a chance item whose Chance is its PoolChances. On first use the
 * collection builds a chance container from those items, and Random returns the item of whichever
 * entry the container selects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Zenject;
using MelleVel.Settings.Helper;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Settings.Elements;
using MelleVel.DataTypes;

namespace MelleVel.Friends.Settings
{
    public class GiftRewardSetting
    {
        [JsonProperty("rewardType")]
        public RewardType RewardType{ get; set; }

        /// <summary>
        /// Lowest quantity a gift of this type can give; GenerateReward raises smaller results to
        /// this value.
        /// </summary>
        [JsonProperty("default")]
        public Currency MinimumDefault { get; set; }

        /// <summary>
        /// Range of the rolled multiplier. The max is exclusive because the integer form of
        /// Random.Range is used.
        /// </summary>
        [JsonProperty("min")]
        public int MinReward { get; set; }

        [JsonProperty("max")]
        public int MaxReward { get; set; }

        [JsonProperty("poolChances")]
        public int PoolChances { get; set; }

        [JsonIgnore]
        protected ChanceStackRequestItem<GiftRewardSetting> mChanceItem { get; set; }
        [JsonIgnore]
        public ChanceStackRequestItem<GiftRewardSetting> ChanceItem
        {
            get
            {
                if (mChanceItem == null) {
                    mChanceItem = new ChanceStackRequestItem<GiftRewardSetting>()
                    {
                        Chance = PoolChances,
                        Item = this
                    };
                }
                return mChanceItem;
            }
        }

    }

    public class GiftRewardSettingCollection : List<GiftRewardSetting>
    {

        [JsonIgnore, NonSerialized, Inject]
        protected State.PlayerStateManager PlayerStateManager;
        protected ChanceStackRequest<GiftRewardSetting> mChanceContainer { get; set; }

        public ChanceStackRequest<GiftRewardSetting> ChanceContainer
        {
            get
            {
                if (mChanceContainer == null)
                {
                    // Credit rewards join the pool only if the gold bar HUD was already unlocked
                    // when the container was first built. The container is then cached, so
                    // unlocking later does not add them.
                    bool GoldBarUnlocked = PlayerStateManager.State.GoldBarHudUnlocked.Value;

                    mChanceContainer = new ChanceStackRequest<GiftRewardSetting>();
                    this.ForEach(delegate (GiftRewardSetting Item)
                    {
                        bool CanInclude = true;
                        if(Item.RewardType == RewardType.Credit)
                        {
                            if (GoldBarUnlocked == false)
                            {
                                CanInclude = false;
                            }
                        }

                        if (CanInclude) {
                            mChanceContainer.Add(Item.ChanceItem);
                        }
                    });
                }
                return mChanceContainer;
            }
        }

        public GiftRewardSetting Random() {
            return ChanceContainer.GetChanceItemByStack().Item;
        }
    }
}
