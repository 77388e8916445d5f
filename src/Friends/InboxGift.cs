/*
 * Describes a pending gift from another player and the reward it grants. The reward comes from
 * JSON when present; otherwise it is rolled once from the gift reward settings and the player's
 * current income, then kept on the gift.
 */
using Newtonsoft.Json;
using MelleVel.State;
using Zenject;
using MelleVel.DataTypes;
using MelleVel.Settings.Elements;
using UnityEngine;
using System.Linq;
using System;

namespace MelleVel.Friends
{

    public class InboxGiftReward
    {
        [JsonProperty("type")]
        public RewardType RewardType { get; set; }

        [JsonProperty("count")]
        public Currency Quantity { get; set; }
    }

    public class InboxGift
    {

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected PlayerStateManager PlayerStateManager;

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected MelleVel.Settings.GameSettingsManager GameSettingsManager;

        [JsonProperty("id")]
        public string PlayerID { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        [JsonProperty("reward")]
        protected InboxGiftReward mReward { get; set; }
        [JsonIgnore]
        public InboxGiftReward Reward
        {
            get
            {
                if (mReward == null)
                {
                    mReward = GenerateReward();
                }
                return mReward;
            }
        }

        /// <summary>
        /// Picks a reward setting, rolls a multiplier with the integer form of
        /// UnityEngine.Random.Range (min inclusive, max exclusive) and raises the result to
        /// MinimumDefault when it falls below. Example: for Coins with min 60, max 120, a profit of
        /// 5 per second and a roll of 100, the quantity is 500; with a MinimumDefault of 1000 it
        /// becomes 1000.
        /// </summary>
        public InboxGiftReward GenerateReward()
        {
            State.PlayerState PlayerState = PlayerStateManager.State;
            Settings.GiftRewardSettingCollection Collection = GameSettingsManager.Setting.GiftRewards;
            // Each call can return a different setting, so GenerateReward gives different results
            // on repeated calls; the Reward property keeps the first one.
            Settings.GiftRewardSetting Random = Collection.Random();


            int Session = UnityEngine.Random.Range(Random.MinReward, Random.MaxReward);
            Currency Reward = Random.MinimumDefault;
            switch (Random.RewardType)
            {
                case RewardType.Coins:
                    Reward = PlayerState.ProfitPerSecond * Session;
                    if(Reward < Random.MinimumDefault)
                    {
                        Reward = Random.MinimumDefault;
                    }
                    break;
                case RewardType.Cash:
                    Reward = PlayerState.CashFromLastHarvest * Session;
                    if (Reward < Random.MinimumDefault)
                    {
                        Reward = Random.MinimumDefault;
                    }
                    break;
                default:
                    // Reward types other than Coins and Cash use the rolled number itself as the
                    // quantity.
                    Reward = Session;
                    if (Reward < Random.MinimumDefault)
                    {
                        Reward = Random.MinimumDefault;
                    }
                    break;
            }

            return new InboxGiftReward()
            {
                RewardType = Random.RewardType,
                Quantity = Reward
            };
        }

        [JsonIgnore]
        public FriendLeaderboardItem FriendLeaderboard
        {
            get
            {
                // Looks up this sender's entry in the last friends leaderboard and returns null
                // when there is none. It needs FriendsState.Leaderboard to be set.
                return PlayerStateManager.FriendsState.Leaderboard.Friends.Where(x => x.HasPlayerID && x.PlayerID == this.PlayerID).FirstOrDefault();
            }
        }
    }

}
