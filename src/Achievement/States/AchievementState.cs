/*
 * Holds the player's persisted achievement progress: one ordering entry per achievement plus lists
 * of achieved and claimed tier keys. A tier key joins the achievement ID and tier ID, and a tier
 * is claimable when its key is in the achieved list but not the claimed one. Queries walk a
 * setting's tiers in list order and test each key, so the active tier is the first one not
 * achieved. All three lists are created on first access, so state loaded without them still works.
 */
using MelleVel.Achievement.Settings;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace MelleVel.Achievement.States
{
    /// <summary>
    /// OrderType decides where the achievement sorts in the popup.
    /// </summary>
    public class AchievementState
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("orderType")]
        public AchievementOrderType OrderType { get; set; }

        [JsonProperty("orderindex")]
        public int OrderIndex { get; set; }
    }

    public class AchievementsState
    {
        [JsonProperty("achievementStateCollection")]
        public List<AchievementState> mAchievementStateCollection { get; set; }        

        /// <summary>
        /// Creates and stores a CurrentTier entry when none exists, so the result is never null and
        /// merely reading can add to the saved state.
        /// </summary>
        public AchievementState GetAchievementState(string achievementId)
        {
            if (mAchievementStateCollection == null)
            {
                mAchievementStateCollection = new List<AchievementState>();
            }

            var AchievementState = mAchievementStateCollection.Where(x => x.ID == achievementId).FirstOrDefault();

            if (AchievementState == null)
            {
                AchievementState = new AchievementState()
                {
                    ID = achievementId,
                    OrderType = AchievementOrderType.CurrentTier,
                };
                mAchievementStateCollection.Add(AchievementState);
            }

            return AchievementState;
        }


        /// <summary>
        /// Serialized backing list; code reads through TiersClaimed, which replaces null with an
        /// empty list.
        /// </summary>
        [JsonProperty("tierClaimed")]
        public List<string> mTiersClaimed { get; set; }
        [JsonIgnore]
        public List<string> TiersClaimed
        {
            get
            {
                if (mTiersClaimed == null)
                {
                    mTiersClaimed = new List<string>();
                }
                return mTiersClaimed;
            }
        }

        /// <summary>
        /// Serialized backing list; read through TiersAchieved, which replaces null with an empty
        /// list.
        /// </summary>
        [JsonProperty("tierAchieved")]
        public List<string> mTiersAchieved { get; set; }
        [JsonIgnore]
        public List<string> TiersAchieved
        {
            get
            {
                if (mTiersAchieved == null)
                {
                    mTiersAchieved = new List<string>();
                }
                return mTiersAchieved;
            }
        }

        public bool IsTierAchieved(AchievementSetting selectedAchievement, AchievementTierSetting selectedAchievementTier)
        {
            var Key = GetTierKey(selectedAchievement, selectedAchievementTier);
            return (TiersAchieved.Where(x => x == Key)).Count() > 0;
        }

        /// <summary>
        /// Also moves the achievement to Claimable; a key already present is not added again.
        /// </summary>
        public void SetTierAchieve(AchievementSetting selectedAchievement, AchievementTierSetting selectedAchievementTier)
        {
            var Key = GetTierKey(selectedAchievement, selectedAchievementTier);
            var AchievementState = GetAchievementState(selectedAchievement.ID);

            if (AchievementState.OrderType != AchievementOrderType.Claimable)
            {
                AchievementState.OrderType = AchievementOrderType.Claimable;
            }

            if (!TiersAchieved.Contains(Key))
            {
                TiersAchieved.Add(Key);
            }
        }
        
        /// <summary>
        /// Equal counts mean every tier of the setting has its key in the achieved list.
        /// </summary>
        public bool IsAllTiersAchieved(AchievementSetting selectedAchievement)
        {
            return selectedAchievement.Tiers.Count() == GetAchievedTiersCount(selectedAchievement);
        }

        /// <summary>
        /// With tiers A, B, C and only A achieved this returns B; null once all are achieved.
        /// </summary>
        public AchievementTierSetting GetActiveTier (AchievementSetting selectedAchievement)
        {
            for (int i = 0; i < selectedAchievement.Tiers.Count; i++)
            {
                if (!IsTierAchieved(selectedAchievement, selectedAchievement.Tiers[i]))
                {
                    return selectedAchievement.Tiers[i];
                }
            }
            return null;
        }

        public List <AchievementTierSetting> GetAchievedTiers(AchievementSetting selectedAchievement)
        {
            var Result = new List<AchievementTierSetting>();
            for (int i = 0; i < selectedAchievement.Tiers.Count; i++)
            {
                if (IsTierAchieved(selectedAchievement, selectedAchievement.Tiers[i]))
                {
                    Result.Add(selectedAchievement.Tiers[i]);
                }
            }
            return Result;
        }

        public int GetAchievedTiersCount(AchievementSetting selectedAchievement)
        {
            return GetAchievedTiers(selectedAchievement).Count();
        }

        /// <summary>
        /// Keeps tier order, so callers taking the first get the earliest unclaimed reward.
        /// </summary>
        public List<AchievementTierSetting> GetAchievedUnclaimedTiers(AchievementSetting selectedAchievement)
        {
            var Result = new List<AchievementTierSetting>();
            var AchievementTiers = GetAchievedTiers(selectedAchievement);
            for (int i = 0; i < AchievementTiers.Count(); i++)
            {
                var Key = GetTierKey(selectedAchievement, AchievementTiers[i]);
                if (!TiersClaimed.Contains(Key))
                {
                    Result.Add(AchievementTiers[i]);
                }
            }
            return Result;
        }

        /// <summary>
        /// Sums unclaimed achieved tiers over all given achievements.
        /// </summary>
        public int GetAchievedUnclaimedTiersCount(List<AchievementSetting> achievements)
        {
            int Result = 0;
            for (int i = 0; i < achievements.Count; i++)
            {
                Result += GetAchievedUnclaimedTiers(achievements[i]).Count;
            }
            return Result;
        }

        /// <summary>
        /// Adds the key only once, so claiming the same tier again leaves the list unchanged.
        /// </summary>
        public void ClaimReward(AchievementSetting selectedAchievement, AchievementTierSetting selectedAchievementTier)
        {
            var Key = GetTierKey(selectedAchievement, selectedAchievementTier);
            if (!TiersClaimed.Contains(Key))
            {
                TiersClaimed.Add(Key);
            }
        }

        /// <summary>
        /// E.g. achievement ID PlayGame5 and tier ID t2 give PlayGame5_t2.
        /// </summary>
        public string GetTierKey (AchievementSetting selectedAchievement, AchievementTierSetting selectedAchievementTier)
        {
            return selectedAchievement.ID + "_" + selectedAchievementTier.TierID;
        }
    }
}
