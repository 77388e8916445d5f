/*
 * Maps one decoration item's JSON settings: identity, type, prices in three currencies, cooldown,
 * boost and harvest bonuses, display text, sort order and visibility. Price getters turn a missing
 * currency into zero. The injected PlayerStateManager and ItemDecorationManager must be set before
 * ItemState or SkinBundle is read. Those give the player's cached per-item state and the item's
 * skin loader.
 */
using MelleVel.DataTypes;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.State;
using MelleVel.Settings.Elements;
using MelleVel.State;
using Newtonsoft.Json;
using System;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.ItemDecoration.Settings
{
    public class ItemDecorationSetting
    {
        #region PUBLIC ATTRIBUTE
        [JsonProperty("itemID")]
        public string ItemID { get; set; }
        [JsonProperty("itemType")]
        public ItemDecorationType ItemType { get; set; }
        [JsonProperty("cost")]
        protected Currency mCost { get; set; }
        /// <summary>
        /// GoldBars reads the JSON "cost" value, and a missing price reads as 0.
        /// </summary>
        [JsonIgnore]
        public Currency GoldBars => Currency.IsNull(mCost) ? 0 : mCost;
        [JsonProperty("gems")]
        protected Currency mGems { get; set; }
        [JsonIgnore]
        public Currency Gems => Currency.IsNull(mGems) ? 0 : mGems;

        [JsonProperty("coins")]
        protected Currency mCoins { get; set; }
        [JsonIgnore]
        public Currency Coins => Currency.IsNull(mCoins) ? 0 : mCoins;

        [JsonProperty("cooldownTimer")]
        public long CooldownTimer { get; set; }

        [JsonProperty("boostType")]
        public ItemDecorationBoostTypes BoostType { get; set; }
        [JsonProperty("boostTime")]
        public long BoostTime { get; set; }
        [JsonProperty("boostEffect")]
        public float BoostEffect { get; set; }
        [JsonProperty("harvestBonus")]
        public double HarvestBonus { get; set; }
        [JsonProperty("permanentHarvestBonus")]
        public double PermanentHarvestBonus { get; set; }
        [JsonProperty("rarity")]
        public ItemDecorationRarity Rarity { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("desc-short")]
        public string DescriptionShort { get; set; }
        [JsonProperty("desc-long")]
        public string DescriptionLong { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("prefab")]
        public string PrefabName { get; set; }
        [JsonProperty("hidden")]
        public bool Hidden { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonIgnore]
        public CurrencyTypes CurrencyType
        {
            // Checks in priority order: coins, then gems, then metacurrency. For example, coins 0
            // and gems 5 give Gem. All prices at zero give Metacurrency.
            get
            {
                if (Coins > 0) return CurrencyTypes.Money;
                if (Gems > 0) return CurrencyTypes.Gem;
                return CurrencyTypes.Metacurrency;

            }
        }
        #endregion

        #region PROTECTED ATTRIBUTES
        [JsonIgnore]
        protected ItemState mItemState;
        #endregion

        #region INJECTED ATTRIBUTES
        [NonSerialized]
        [Inject, JsonIgnore]
        protected PlayerStateManager PlayerStateManager;
        #endregion

        #region PROPERTIES
        [JsonIgnore]
        public ItemState ItemState
        {
            get
            {
                // The first read gets the state from the player's list, and GetItemState2 adds a
                // new entry if none exists. The result stays cached until ClearStateCache, even if
                // the player's state is later replaced.
                if (mItemState == null)
                {
                    mItemState = PlayerStateManager.State.ItemDecorationState.GetItemState2(ItemID);
                }
                return mItemState;
            }
        }
        #endregion

        #region PUBLIC METHODS
        public void ClearStateCache()
        {
            mItemState = null;
        }
        /// <summary>
        /// The booster type is always Profit, whatever BoostType holds. Only BoostEffect is carried
        /// over.
        /// </summary>
        public Booster BoosterTransformed()
        {
            return new Booster()
            {
                BoosterType = BoosterTypes.Profit,
                BoosterEffect = BoostEffect
            };
        }
        #endregion

        #region INJECTED
        [NonSerialized]
        [Inject, JsonIgnore]
        protected ItemDecorationManager ItemDecorationManager;

        [JsonIgnore]
        public ItemSkinLoader SkinBundle
        {
            // A new loader is requested on each read. For hidden items, override is switched on,
            // while for other items the flag is left as the loader had it.
            get
            {
                var Loader = ItemDecorationManager
                    .GetItemSkinLoader(this);
                if (Hidden)
                {
                    Loader.HasOverrideAllowed = true;
                }
                return Loader;
            }
        }

        #endregion
    }
}
