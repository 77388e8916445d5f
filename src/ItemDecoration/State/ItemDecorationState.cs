/*
 * Holds the player's decoration save data: an update notification flag, one boost slot per boost
 * type, per-item states, and the equipped item ID per decoration type. Each collection is
 * serialized from a protected field and exposed through a property that creates it on first read.
 * A save missing a key therefore gives an empty collection, not null. An empty string as the
 * equipped ID means the default decoration. GetEquippedReactive, GetItemState2 and GetBoostState
 * add missing entries, so reads can grow the saved data.
 */
using MelleVel.ItemDecoration.Settings;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace MelleVel.ItemDecoration.State
{
    public class ItemDecorationState
    {
        [JsonProperty("hasUpdatedNotification")]
        protected ReactiveProperty<bool> mHasUpdatedNotification { get; set; }
        [JsonIgnore]
        public ReactiveProperty<bool> HasUpdatedNotification
        {
            get
            {
                if (mHasUpdatedNotification == null)
                {
                    mHasUpdatedNotification = new ReactiveProperty<bool>();
                }
                return mHasUpdatedNotification;
            }
        }

        [JsonProperty("itemsBoosts")]
        protected Dictionary<ItemDecorationBoostTypes, ItemDecorationBoostState> mItemsBoosts;
        [JsonIgnore]
        public Dictionary<ItemDecorationBoostTypes, ItemDecorationBoostState> ItemsBoosts
        {
            get
            {
                if (mItemsBoosts == null)
                {
                    mItemsBoosts = new Dictionary<ItemDecorationBoostTypes, ItemDecorationBoostState>();
                }
                return mItemsBoosts;
            }
        }

        [JsonProperty("itemStates")]
        protected List<ItemState> mItemStates;
        [JsonIgnore]
        public List<ItemState> ItemStates
        {
            get
            {
                if (mItemStates == null)
                {
                    mItemStates = new List<ItemState>();
                }
                return mItemStates;
            }
        }

        [JsonProperty("applied")]
        protected Dictionary<ItemDecorationType, ReactiveProperty<string>> mAppliedDecorations;

        [JsonIgnore]
        public Dictionary<ItemDecorationType, ReactiveProperty<string>> AppliedDecorations
        {
            get
            {
                if (mAppliedDecorations == null)
                {
                    mAppliedDecorations = new Dictionary<ItemDecorationType, ReactiveProperty<string>>();
                }
                return mAppliedDecorations;
            }
        }

        /// <summary>
        /// Returns the same property object every time. Apply and RestoreDefault change its Value
        /// in place, so subscribers see later changes.
        /// </summary>
        public ReactiveProperty<string> GetEquippedReactive(ItemDecorationType itemType)
        {
            if (!AppliedDecorations.ContainsKey(itemType))
            {
                AppliedDecorations.Add(itemType, new ReactiveProperty<string>(string.Empty));
            }

            return AppliedDecorations[itemType];
        }

        /// <summary>
        /// This is false when the type has no entry yet, even though an absent entry and an empty
        /// entry both end in the default look.
        /// </summary>
        public bool IsUsingDefault(ItemDecorationType itemType)
        {
            return AppliedDecorations.ContainsKey(itemType) &&
                string.IsNullOrEmpty(AppliedDecorations[itemType].Value);
        }

        public void RestoreDefault(ItemDecorationType itemType)
        {
            if (AppliedDecorations.ContainsKey(itemType))
            {
                AppliedDecorations[itemType].Value = string.Empty;
            }
            else
            {
                AppliedDecorations.Add(itemType, new ReactiveProperty<string>(string.Empty));
            }
        }

        /// <summary>
        /// An existing entry is updated through Value, not replaced, which keeps current
        /// subscribers attached.
        /// </summary>
        public void Apply(ItemDecorationType itemType, string ID)
        {
            if (AppliedDecorations.ContainsKey(itemType))
            {
                AppliedDecorations[itemType].Value = ID;
            }
            else
            {
                AppliedDecorations.Add(itemType, new ReactiveProperty<string>(ID));
            }
        }

        /// <summary>
        /// Returns the first state with a matching ID when there are duplicates. An unknown ID
        /// creates a new state and adds it to the saved list.
        /// </summary>
        public ItemState GetItemState2(string ID)
        {

            if (ItemStates.Where(x => x.ItemID == ID).Count() > 0)
            {
                return ItemStates.Where(x => x.ItemID == ID).FirstOrDefault();
            }
            else
            {
                var NewState = new ItemState()
                {
                    ItemID = ID
                };
                ItemStates.Add(NewState);
                return NewState;
            }
        }

        /// <summary>
        /// Null entries are skipped. Passing an empty string matches any type that is using its
        /// default.
        /// </summary>
        public bool IsEquipped(string ID)
        {
            return AppliedDecorations.Where(x => x.Value != null && x.Value.Value == ID).Count() > 0;
        }

        /// <summary>
        /// A missing slot is filled with a placeholder: booster None, effect 1, no item ID. Because
        /// of this, the result is never null.
        /// </summary>
        public ItemDecorationBoostState GetBoostState(ItemDecorationBoostTypes BoostType)
        {
            if (!ItemsBoosts.ContainsKey(BoostType))
            {
                ItemsBoosts.Add(BoostType, new ItemDecorationBoostState(MelleVel.State.Elements.BoostTypes.ItemDecoration, new MelleVel.Settings.Elements.Booster() { BoosterType = MelleVel.Settings.Elements.BoosterTypes.None, BoosterEffect = 1f }));
            }

            return ItemsBoosts[BoostType];
        }

        public bool IsBoostActiveForItem(ItemDecorationSetting Item)
        {
            // One slot serves every item with the same boost type. If item A holds the slot, this
            // returns false for item B even while the slot is active.
            var B = GetBoostState(Item.BoostType);
            if (B != null && B.ItemID == Item.ItemID)
            {
                return B.IsActive;
            }
            return false;
        }
    }
}
