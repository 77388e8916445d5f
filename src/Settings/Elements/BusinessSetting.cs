/*
 * Holds one business's configuration read from JSON through BusinessSettingConverter: pricing,
 * profit, duration, plot placement, milestones, card collections, jar chances and asset
 * references. Several getters supply fallbacks: Order uses PlotSupported, GoldJarPoolChances uses
 * JarPoolChances, PrefabName uses a default prefab, and the card collections start empty. Icons
 * come from the injected RemoteAssetsManager when RemotePrefabContainer is set, and from
 * AssetResources otherwise. GetBusinessIcon can load the remote container before reporting the
 * sprite. BusinessSettingCollection finds settings by key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mellevel.Assets;
using MelleVel.Assets;
using MelleVel.Collections;
using MelleVel.DataTypes;
using MelleVel.RemoteAssets;
using MelleVel.RemoteAssets.RemoteComponents;
using MelleVel.Settings.Elements.Cards.Business;
using MelleVel.Settings.Elements.Milestones;
using MelleVel.Settings.Elements.Pieces;
using MelleVel.Settings.Elements.Serialization;
using MelleVel.Utils;
using MelleVel.Utils.Attributes;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace MelleVel.Settings.Elements
{
    [JsonConverter(typeof(BusinessSettingConverter))]
    public class BusinessSetting
    {
        /// <summary>
        /// String values compared against BusinessType; card descriptions pick the machine-specific
        /// stack text when BusinessType equals Machine.
        /// </summary>
        public class BusinessTypes
        {
            public const string Machine = "Machine";
            public const string Plant = "Plant";
        }
        
        /// <summary>
        /// Injected by Zenject; IconSprite and GetBusinessIcon dereference it whenever IsRemote is
        /// true.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected RemoteAssetsManager RemoteAssetsManager;

        [JsonProperty("key")]
        public string Key { get; set; }
    
        [JsonProperty("location")]
        public string LocationId { get; set; }

        /// <summary>
        /// Starts at -1, which Order treats as unset and replaces with PlotSupported.
        /// </summary>
        [JsonProperty("order")]
        public int mOrder = -1;

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("initPrice")]
        public Currency InitialPrice { get; set; }

        [JsonProperty("priceMultipler")]
        public float PriceMultipler { get; set; }

        [JsonProperty("initProfit")]
        public Currency InitialProfit { get; set; }

        [JsonProperty("initDuration")]
        public float InitialDuration { get; set; }

        [JsonProperty("plotSupported")]
        public int PlotSupported { get; set; }
    
        /// <summary>
        /// Example: mOrder -1 with plotSupported 4 gives 4, while mOrder 2 gives 2 whatever
        /// PlotSupported is.
        /// </summary>
        [JsonIgnore]
        public int Order => mOrder == -1 ? PlotSupported : mOrder;

        [JsonProperty("milestoneSettingCollection")]
        public MilestoneSettingCollection MilestoneSettingCollection { get; set; }

        [JsonProperty("moneyCardSettingCollection")]
        protected BaseListCollection<BusinessMoneyCardSetting> mCoinCards { get; set; }

        /// <summary>
        /// Creates and stores an empty collection on first read when the backing collection is
        /// null, so callers never get null; CashCards and GoldBarCards follow the same pattern.
        /// </summary>
        [JsonIgnore]
        public BaseListCollection<BusinessMoneyCardSetting> CoinCards
        {
            get
            {
                if (mCoinCards == null)
                    mCoinCards = new BaseListCollection<BusinessMoneyCardSetting>();

                return mCoinCards;
            }
        }

        [JsonProperty("seedCardSettingCollection")]
        protected BaseListCollection<BusinessSeedCardSetting> mCashCards { get; set; }

        [JsonIgnore]
        public BaseListCollection<BusinessSeedCardSetting> CashCards
        {
            get
            {
                if (mCashCards == null)
                    mCashCards = new BaseListCollection<BusinessSeedCardSetting>();

                return mCashCards;
            }
        }

        [JsonProperty("goldBarCardSettingCollection")]
        protected BaseListCollection<BusinessGoldBarCardSetting> mGoldBarCards { get; set; }
        
        [JsonIgnore]
        public BaseListCollection<BusinessGoldBarCardSetting> GoldBarCards
        {
            get
            {
                if (mGoldBarCards == null)
                    mGoldBarCards = new BaseListCollection<BusinessGoldBarCardSetting>();

                return mGoldBarCards;
            }
        }

        [JsonProperty("overridePlotMoneyCards")]
        public bool OverridePlotMoneyCards { get; set; }

        [JsonProperty("overridePlotSeedCards")]
        public bool OverridePlotSeedCards { get; set; }

        [JsonProperty("ignorePlotMoneyCards")]
        public List<string> IgnorePlotMoneyCards { get; set; }
        
        [JsonProperty("ignorePlotSeedCards")]
        public List<string> IgnorePlotSeedCards { get; set; }
    
        [JsonProperty("pieces")]
        public BusinessPiecesSetting Pieces { get; set; }
        
        [JsonProperty("jarPoolChances")]
        public float JarPoolChances { get; set; }
        

        /// <summary>
        /// Nullable so that an absent value falls back to JarPoolChances: jarPoolChances 0.3 alone
        /// gives 0.3, while an explicit goldJarPoolChances 0 gives 0.
        /// </summary>
        [JsonProperty("goldJarPoolChances")]
        protected float? mGoldJarPoolChances { get; set; }
        
        [JsonIgnore]
        public float GoldJarPoolChances
        {
            get
            {
                if (mGoldJarPoolChances.HasValue)
                {
                    return mGoldJarPoolChances.Value;
                }
                else
                {
                    return JarPoolChances;
                }
            }
        }

        [JsonProperty("prefabName")]
        protected string mPrefabName { get; set; }

        /// <summary>
        /// A null or empty name is replaced by the default and written back, so later reads return
        /// that default.
        /// </summary>
        [JsonIgnore]
        public string PrefabName
        {
            get
            {
                if (string.IsNullOrEmpty(mPrefabName))
                    mPrefabName = "[Prefab] Plant1";

                return mPrefabName;
            }
        }

        [JsonProperty("businessType")]
        public string BusinessType { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("requiresUnlock")]
        public bool RequiresUnlock { get; set; }
    
        [JsonProperty("remotePrefab")]
        public string RemotePrefabContainer { get; set; }
        
        [JsonProperty("overrideRequiresUnlockVersion")]
        public string OverrideRequiresUnlockVersion { get; set; }
        
        [JsonProperty("overrideRequiresUnlockValue")]
        public bool? OverrideRequiresUnlockValue { get; set; }

        [JsonIgnore]
        public bool IsRemote => !string.IsNullOrEmpty(RemotePrefabContainer);

        [JsonIgnore]
        public Sprite IconSprite
        {
            get
            {
                if (IsRemote)
                {
                    // Null is returned when GetPrefab finds no container. A RemoteProduct supplies
                    // its own Icon and the Icon key is not used, while other containers are
                    // searched for a sprite named by Icon.
                    AssetContainer container = RemoteAssetsManager.GetPrefab<AssetContainer>(RemotePrefabContainer);
                    if (container != null)
                    {
                        if (container is RemoteProduct)
                        {
                            RemoteProduct remoteProduct = container as RemoteProduct;
                            return remoteProduct.Icon;
                        }
                        else
                        {
                            return container.FindSprite(Icon);
                        }
                    }
                    return null;
                }
                else
                {
                    return AssetResources.Instance.GetBusinessIcon(Icon);
                }
            }
        }

        /// <summary>
        /// Calls back at once when IconSprite resolves. Otherwise, for a remote business, it loads
        /// the container as an image asset and retries IconSprite on success. The callback never
        /// runs for a local business without an icon, or when the sprite is still null after
        /// loading.
        /// </summary>
        public void GetBusinessIcon(Action<Sprite> onProductIconLoaded)
        {
            if (IconSprite != null)
            {
                onProductIconLoaded?.Invoke(IconSprite);
            }
            else
            {
                if (IsRemote)
                {
                    RemoteAssetsManager.LoadPrefab(RemotePrefabContainer, AssetType.Image, x =>
                    {
                        if (IconSprite != null)
                            onProductIconLoaded?.Invoke(IconSprite);
                    }, (x, y, z) =>
                    {
                    }, null, null);
                }
            }
        }

        /// <summary>
        /// Level n scales InitialPrice by PriceMultipler to the power n - 1, so level 1 uses power
        /// 0 and level 3 uses power 2. The product is then rounded with Currency.Round.
        /// </summary>
        public Currency GetUpgradePriceForLevel(int level) =>
            (InitialPrice * Currency.Pow((Currency)(double)PriceMultipler, level - 1)).Round(200);
    }

    [ListDefination("BusinessSettingCollection", typeof(BusinessSetting))]
    public class BusinessSettingCollection : BaseListCollection<BusinessSetting>
    {
        /// <summary>
        /// Returns the first setting whose Key equals businessKey, or null when none match;
        /// duplicate keys resolve to the earliest entry.
        /// </summary>
        public BusinessSetting GetByKey(string businessKey)
        {
            return this.Where(x => x.Key == businessKey).FirstOrDefault();
        }

        /// <summary>
        /// Pairs each element with its position. First throws when nothing matches, and the catch
        /// returns -1. Example: keys A, B, B with businessKey B give 1.
        /// </summary>
        public int GetIndexByKey(string businessKey)
        {
            try
            {
                return this.Select((e, i) => new { Index = i, Element = e })
                    .Where(x => x.Element.Key == businessKey)
                    .First().Index;
            }
            catch
            {
                return -1;
            }
        }
    }
}
