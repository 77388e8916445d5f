/*
 * A rank-range reward row for one tournament tier, matched to an event through TierId. It stores
 * up to four fixed drop slots, which RewardDrops turns into a list and RewardDropsOrdered sorts by
 * reward type.
 */
using System.Collections.Generic;
using System.Linq;
using MelleVel.GoalTournament;
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements.GoalTournament
{
    public class GoalTournamentReward
    {
        [JsonProperty("rewardGroup")]
        public string TierId { get; set; }
        
        /// <summary>
        /// RankMin and RankMax are both inclusive in GetRewardByRank.
        /// </summary>
        [JsonProperty("rankMin")]
        public int RankMin { get; set; }

        [JsonProperty("rankMax")]
        public int RankMax { get; set; }

        [JsonProperty("dropType1")]
        public GoalTournamentRewardType DropType1 { get; set; }

        [JsonProperty("dropQty1")]
        public double DropQuantity1 { get; set; }

        [JsonProperty("dropType2")]
        public GoalTournamentRewardType DropType2 { get; set; }

        [JsonProperty("dropQty2")]
        public double DropQuantity2 { get; set; }

        [JsonProperty("dropType3")]
        public GoalTournamentRewardType DropType3 { get; set; }

        [JsonProperty("dropQty3")]
        public double DropQuantity3 { get; set; }

        [JsonProperty("dropType4")]
        public GoalTournamentRewardType DropType4 { get; set; }

        [JsonProperty("dropQty4")]
        public double DropQuantity4 { get; set; }

        [JsonIgnore]
        public List<RewardDrop> RewardDrops
        {
            get
            {
                // Builds a new list on every read, in slot order 1 to 4, and skips any slot whose
                // quantity is zero or negative. Slots 1 and 3 set to 5 and 2 give two drops.
                var result = new List<RewardDrop>();
                if (DropQuantity1 > 0)
                    result.Add(new RewardDrop()
                    {
                        RewardType = DropType1,
                        Quantity = DropQuantity1
                    });

                if (DropQuantity2 > 0)
                    result.Add(new RewardDrop()
                    {
                        RewardType = DropType2,
                        Quantity = DropQuantity2
                    });

                if (DropQuantity3 > 0)
                    result.Add(new RewardDrop()
                    {
                        RewardType = DropType3,
                        Quantity = DropQuantity3
                    });

                if (DropQuantity4 > 0)
                    result.Add(new RewardDrop()
                    {
                        RewardType = DropType4,
                        Quantity = DropQuantity4
                    });

                return result;
            }
        }

        [JsonIgnore]
        public List<RewardDrop> RewardDropsOrdered
        {
            get
            {
                // Sorts by the enum's underlying value; OrderBy is stable, so drops of the same
                // type keep their slot order.
                return RewardDrops.OrderBy(x => x.RewardType).ToList();
            }
        }

        public class RewardDrop
        {
            public GoalTournamentRewardType RewardType;
            public double Quantity;
        }
    }
}
