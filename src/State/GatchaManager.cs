/*
 * Draws gacha rewards from the businesses a location has unlocked, and tracks a streak of
 * consecutive duplicate pieces. Both gift methods first use GetChanceBusinessByJarPool to pick, by
 * per-business chances, a business that still has a next rarity. They then choose a piece index
 * from that business's next-level pieces. When no business can be picked, a maxed-out duplicate of
 * a random unlocked business is returned instead. The duplicate streak lives in PlayerPrefs, while
 * its limit is drawn at random and cached in memory until the streak passes it. Dependencies
 * arrive through the Zenject-injected Construct method.
 */
using System.Collections.Generic;
using System.Linq;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Pieces;
using MelleVel.Settings.Helper;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.State
{
    public class GatchaManager : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key under which the duplicate streak is stored across sessions.
        /// </summary>
        private static readonly string CONSECUTIVE_DUPLICATES_KEY = "cCDS";

        /// <summary>
        /// Null until first requested, and cleared again whenever the limit is exceeded, so a fresh
        /// limit is drawn each time.
        /// </summary>
        private int? mCurrentDuplicateLimit;

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;

        /// <summary>
        /// Used when no business can progress. It builds a piece flagged as both owned and maxed
        /// out, with index 0 and an empty collection list, at the business's current rarity.
        /// </summary>
        public BusinessGachaPiece GetDuplicateGachaWhenMaxedOut(GrowLocationState LocationState)
        {
            BusinessStateCollection BusinessStates = LocationState.UnlockedBusinessState;

            // The upper bound of the int Random.Range is exclusive, so with 4 unlocked businesses
            // the index is 0 to 3.
            int RandomIndex = Random.Range(0, BusinessStates.Count);

            BusinessState State = BusinessStates[RandomIndex];

            BusinessSetting BusinessSetting = State.BusinessSetting;

            BusinessGachaPiece Gacha = new BusinessGachaPiece
            {
                BusinessKey = BusinessSetting.Key,
                Have = true,
                MaxedOut = true,
                PieceIndex = 0,
                Rarity = State.BusinessTreeState.CurrentRarity,
                CollectionIndexes = new List<int>(0)
            };

            return Gacha;
        }

        protected int GetJarPoolChances(BusinessSetting Item)
        {
            // Chances are stored as floats but weighted as ints, so 2.4 becomes 2.
            return Mathf.RoundToInt(Item.JarPoolChances);
        }

        protected int GetGoldJarPoolChances(BusinessSetting Item)
        {
            return Mathf.RoundToInt(Item.GoldJarPoolChances);
        }

        /// <summary>
        /// Uses the regular jar chances. The picked piece may already be collected, and Have
        /// reports that.
        /// </summary>
        public BusinessGachaPiece GetRandomGachaGift(GrowLocationState LocationState)
        {
            BusinessSetting BusinessUnlockedSettingPick = GetChanceBusinessByJarPool(LocationState, GetJarPoolChances);
            if (BusinessUnlockedSettingPick == null)
            {
                return GetDuplicateGachaWhenMaxedOut(LocationState);
            }

            BusinessState BusinessState = LocationState.BusinessStates.GetByKey(BusinessUnlockedSettingPick.Key);

            // Reading Value is expected to succeed because the pick came only from businesses
            // whose NextRarity had a value.
            var CurrentRarity = BusinessState.BusinessTreeState.NextRarity.Value;

            BusinessPiecesRaritySetting PieceRarity = BusinessUnlockedSettingPick.Pieces.GetByTreeType(CurrentRarity);
            if (PieceRarity == null)
            {
                // The rarity setting is used only as a check; a business without pieces for that
                // rarity yields no gift.
                return null;
            }

            List<int> NextIndexes = BusinessState.BusinessTreeState.NextLevelPiecesIndexes;
            int PickedPiece = NextIndexes[Random.Range(0, NextIndexes.Count)];
            // Selects the collected flag at the picked index, and gives false if the index lies
            // beyond the collected array.
            bool Have = BusinessState.GetPiecesCollected().Where((bool Collected, int Index) => PickedPiece == Index).FirstOrDefault();

            BusinessGachaPiece Gacha = new BusinessGachaPiece
            {
                BusinessKey = BusinessState.Key,
                Have = Have,
                MaxedOut = false,
                PieceIndex = PickedPiece,
                Rarity = CurrentRarity,
                CollectionIndexes = BusinessState.BusinessTreeState.NextLevelPiecesIndexes
            };

            return Gacha;
        }

        /// <summary>
        /// Uses the gold jar chances and draws only from pieces not yet collected, so Have comes
        /// out false for the chosen piece.
        /// </summary>
        public BusinessGachaPiece GetUniqueGachaGift(GrowLocationState LocationState)
        {
            BusinessSetting BusinessUnlockedSettingPick = GetChanceBusinessByJarPool(LocationState, GetGoldJarPoolChances);
            if (BusinessUnlockedSettingPick == null)
            {
                return GetDuplicateGachaWhenMaxedOut(LocationState);
            }

            BusinessState BusinessState = LocationState.BusinessStates.GetByKey(BusinessUnlockedSettingPick.Key);

            var CurrentRarity = BusinessState.BusinessTreeState.NextRarity.Value;

            BusinessPiecesRaritySetting PieceRarity = BusinessUnlockedSettingPick.Pieces.GetByTreeType(CurrentRarity);
            if (PieceRarity == null)
            {
                return null;
            }

            List<int> NextIndexes = BusinessState.BusinessTreeState.NextLevelPiecesIndexes;
            bool[] CollectedPieces = BusinessState.GetPiecesCollected();

            // Narrows the next-level indexes to uncollected ones. For example, indexes [0, 2, 5]
            // with piece 2 collected leave [0, 5].
            List<int> PiecesNotCollected = NextIndexes.Where(Piece => !(CollectedPieces[Piece])).ToList();

            int Random2 = Random.Range(0, PiecesNotCollected.Count());
            int PickedPiece = PiecesNotCollected[Random2];
            bool Have = CollectedPieces[PickedPiece];

            BusinessGachaPiece Gacha = new BusinessGachaPiece
            {
                BusinessKey = BusinessState.Key,
                Have = Have,
                MaxedOut = false,
                PieceIndex = PickedPiece,
                Rarity = CurrentRarity,
                CollectionIndexes = BusinessState.BusinessTreeState.NextLevelPiecesIndexes
            };

            return Gacha;
        }

        /// <summary>
        /// Only businesses that still have a next rarity are entered, each weighted by the
        /// callback's chance. The draw itself is done by ChanceStackRequest. Null is returned when
        /// the draw gives no item or an item without a business.
        /// </summary>
        public BusinessSetting GetChanceBusinessByJarPool(GrowLocationState LocationState, System.Func<BusinessSetting, int> GetPoolChancesCallBack)
        {
            ChanceStackRequest<BusinessSetting> ChanceStackRequest = new ChanceStackRequest<BusinessSetting>();

            List<BusinessSetting> BusinessUnlockedSettings = LocationState.UnlockedBusinessSettings;
            for (int i = 0; i < BusinessUnlockedSettings.Count; ++i)
            {
                BusinessSetting Setting = BusinessUnlockedSettings[i];

                BusinessState State = LocationState.UnlockedBusinessState.GetByKey(Setting.Key);
                if (State.BusinessTreeState.NextRarity.HasValue)
                {
                    ChanceStackRequest.Add(new ChanceStackRequestItem<BusinessSetting>
                    {
                        Chance = GetPoolChancesCallBack(BusinessUnlockedSettings[i]),
                        Item = BusinessUnlockedSettings[i]
                    });
                }
            }

            ChanceStackRequestItem<BusinessSetting> ImportedItem = ChanceStackRequest.GetChanceItemByStack();
            if (ImportedItem != null && ImportedItem.Item != null)
            {
                return ImportedItem.Item;
            }

            return null;
        }

        public void ResetConsecutiveDuplicateStreak()
        {
            PlayerPrefs.SetInt(CONSECUTIVE_DUPLICATES_KEY, 0);
        }

        public int GetConsecutiveDuplicateStreak()
        {
            return PlayerPrefs.GetInt(CONSECUTIVE_DUPLICATES_KEY, 0);
        }

        /// <summary>
        /// When either configured bound is not positive, the limit is int.MaxValue and the streak
        /// never triggers. Otherwise the limit is Min to Max inclusive, which is why Max is passed
        /// plus 1.
        /// </summary>
        public int GetCurrentConsecutiveDuplicateLimit()
        {
            if (!mCurrentDuplicateLimit.HasValue)
            {
                mCurrentDuplicateLimit = int.MaxValue;
                if (GameSettingsManager.CurrentLocationDefaults.DuplicatePieceLimitMax > 0 &&
                    GameSettingsManager.CurrentLocationDefaults.DuplicatePieceLimitMin > 0)
                {
                    mCurrentDuplicateLimit = UnityEngine.Random.Range(
                        GameSettingsManager.CurrentLocationDefaults.DuplicatePieceLimitMin,
                        GameSettingsManager.CurrentLocationDefaults.DuplicatePieceLimitMax + 1);
                }
            }

            return mCurrentDuplicateLimit.Value;
        }

        /// <summary>
        /// Stores the incremented streak before comparing it. Because the test is strictly greater,
        /// a limit of 3 first returns true on the fourth duplicate, which also resets the streak
        /// and the cached limit.
        /// </summary>
        public bool IncrementConsecutiveDuplicatesDidReachLimit()
        {
            int NewValue = GetConsecutiveDuplicateStreak() + 1;
            PlayerPrefs.SetInt(CONSECUTIVE_DUPLICATES_KEY, NewValue);
            if (NewValue > GetCurrentConsecutiveDuplicateLimit())
            {
                ResetConsecutiveDuplicateStreak();
                mCurrentDuplicateLimit = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called by Zenject. Both managers are unset until it runs, and
        /// GetCurrentConsecutiveDuplicateLimit reads GameSettingsManager.
        /// </summary>
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
        }
    }
}
