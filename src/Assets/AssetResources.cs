/*
 * Holds asset references set on a ScriptableObject and publishes itself as the static Instance
 * once the game starts. Its lookups return reward icons, named sprites from per-category arrays,
 * popup prefabs of an exact type and prefab components. They fall back to DefaultMissingSprite, or
 * to null, when nothing matches. GetRewardTitle turns a reward type into a bracketed text key, or
 * into a decoration or business name taken from game settings. While the player visits another
 * location, it swaps the currency keys for location-specific ones.
 */
using System;
using System.Linq;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using MelleVel.Common;
using MelleVel.State;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.ItemDecoration;
using MelleVel.Location;
using MelleVel.Persisting.Base;
using MelleVel.Base;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Utils;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game;

namespace MelleVel.Assets
{
    /// <summary>
    /// Pairs a reward type with its icon for GetIcon. It is serializable so that entries can be
    /// filled in through the Unity inspector.
    /// </summary>
    [Serializable]
    public class DestinationEventRewardTypeMapping
    {
        public RewardType Type;
        public Sprite Icon;
    }

    public class AssetResources : BaseScriptableObjectSubManager
    {
        public DestinationEventRewardTypeMapping[] DestinationEventRewardTypeMapping;
        public GameObject DebugMenuPrefab;

        public TutorialResourcesData TutorialData;
        public System.Collections.Generic.List<BasePopup> PopupPrefabs;

        public Sprite[] CurrencyIcons;
        public Sprite[] BoostIcons;
        public Sprite[] BusinessIcons;
        public Sprite[] GemsIcons;
        public Sprite[] GrowGoalIcons;

        public Sprite DefaultMissingSprite;
        public Sprite DefaultProfileSprite;
        public Sprite DefaultSpecialOfferIcon;

        public Material UIDisableMaterial;
        public Material SpriteRendererDefaultMaterial;
        public Material SpriteRendererDisabledMaterial;

        public GameObject[] Prefabs;

        public StrainIcon StrainIconComponent;

        /// <summary>
        /// Assigned in OnGameStarted, so it stays null until that runs.
        /// </summary>
        public static AssetResources Instance { get; private set; }

        [Inject]
        protected GameSettingsManager GameSettingsManager;

        [Inject]
        protected PlayerStateManager PlayerStateManager;

        protected LocationManager LocationManager;

        public override void OnGameStarted()
        {
            Instance = this;
        }

        /// <summary>
        /// When SupportDestinations is set and a location is being visited, Coins and Cash use the
        /// hi-res icons of the visited skin. Every other case, including a missing skin, goes to
        /// the mapping table and then to DefaultMissingSprite.
        /// </summary>
        public Sprite GetIcon(RewardType RewardIcon, bool SupportDestinations = false)
        {
            if (SupportDestinations)
            {
                if (LocationManager.IsVisiting)
                {
                    var data = LocationManager.VisitingSkin;
                    if (data != null)
                    {
                        if (RewardIcon == RewardType.Coins)
                            return data.CoinHiResIcon;

                        if (RewardIcon == RewardType.Cash)
                            return data.CashHiResIcon;
                    }
                }
            }
            // When several entries share the same type, the first one wins.
            var mapping = DestinationEventRewardTypeMapping.Where(x => x.Type == RewardIcon).FirstOrDefault();

            if (mapping != null && mapping.Icon != null)
                return mapping.Icon;

            return DefaultMissingSprite;
        }

        public Sprite GetCurrencyIcon(string iconName)
        {
            return GetSpriteFromList(CurrencyIcons, iconName);
        }

        public Sprite GetBoostIcon(string iconName)
        {
            return GetSpriteFromList(BoostIcons, iconName);
        }

        public Sprite GetBusinessIcon(string iconName)
        {
            return GetSpriteFromList(BusinessIcons, iconName);
        }

        public Sprite GetGemIcon(string iconName)
        {
            return GetSpriteFromList(GemsIcons, iconName);
        }

        public Sprite GetGoalIcon(string iconName)
        {
            return GetSpriteFromList(GrowGoalIcons, iconName);
        }

        /// <summary>
        /// Matching uses the exact, case-sensitive sprite name and skips null entries. A null or
        /// empty name matches nothing, so it returns DefaultMissingSprite, as does an unmatched
        /// name or a null array.
        /// </summary>
        protected Sprite GetSpriteFromList(Sprite[] collectionIcons, string iconName)
        {
            if (collectionIcons != null)
            {
                return ValidateSprite(
                    collectionIcons
                    .Where(x => x != null && !string.IsNullOrEmpty(iconName) && x.name == iconName)
                    .FirstOrDefault());
            }
            else
            {
                return DefaultMissingSprite;
            }
        }

        protected Sprite ValidateSprite(Sprite mSprite)
        {
            return (mSprite != null) ? mSprite : DefaultMissingSprite;
        }

        /// <summary>
        /// The runtime type must equal T exactly, so a subclass of T is never returned. The result
        /// is null when no listed popup has that type.
        /// </summary>
        public T GetPopupPrefab<T>() where T : BasePopup
        {
            T prefab = (T)PopupPrefabs.Where(x => x.GetType() == typeof(T)).FirstOrDefault();

            if (prefab != null)
                return prefab;

            return null;
        }

        /// <summary>
        /// Only each prefab's root object is checked, not its children. The first prefab in array
        /// order that has T wins.
        /// </summary>
        public T GetPrefab<T>() where T : Component
        {
            for (int i=0; i < Prefabs.Length; i++)
            {
                T component = Prefabs[i].GetComponent<T>();

                if (component != null)
                    return component;
            }

            return null;
        }

        /// <summary>
        /// The key depends on the reward type, and unlisted types return an empty string. For
        /// ItemDecoration and Business, RewardValue is the item or business ID, and the result is
        /// the resolved name, not a key.
        /// </summary>
        public string GetRewardTitle(RewardType Reward, string RewardValue = null)
        {
            string key = string.Empty;

            switch (Reward)
            {
                case RewardType.Coins:
                    key = "[#Names.Currency.Coin.Many]";
                    break;
                case RewardType.Cash:
                    key = "[#Names.Currency.Cash.Many]";
                    break;
                case RewardType.Gems:
                    key = "[#Names.Currency.Diamond.Many]";
                    break;
                case RewardType.Jars:
                    key = "[#Names.Currency.Jar.Many]";
                    break;
                case RewardType.GoldJar:
                    key = "[#Names.Currency.GoldJar]";
                    break;
                case RewardType.Credit:
                    key = "[#Names.Currency.Credit.Many]";
                    break;
                case RewardType.WoodCrate:
                    key = "[#Crate.Wood.Title]";
                    break;
                case RewardType.BronzeCrate:
                    key = "[#Crate.Bronze.Title]";
                    break;
                case RewardType.SilverCrate:
                    key = "[#Crate.Silver.Title]";
                    break;
                case RewardType.GoldCrate:
                    key = "[#Crate.Gold.Title]";
                    break;
                case RewardType.ItemDecoration:
                    key = GetItemDecorationName(RewardValue);
                    break;
                case RewardType.Business:
                    key = GetStrainName(RewardValue);
                    break;
            }

            // While visiting, the Coins and Cash keys are rebuilt with the current location ID
            // inserted, so an ID of Foo gives "[#Names.Currency.FooCoin.Many]". This overrides the
            // key chosen above.
            if (LocationManager.IsVisiting)
            {
                if (Reward == RewardType.Coins)
                {
                    key = string.Format("[#Names.Currency.{0}Coin.Many]", PlayerStateManager.CurrentLocationID);
                }
                else if (Reward == RewardType.Cash)
                {
                    key = string.Format("[#Names.Currency.{0}Cash.Many]", PlayerStateManager.CurrentLocationID);
                }
            }

            return key;
        }

        /// <summary>
        /// Returns an empty string whenever the lookup throws, for example when no setting has this
        /// ID.
        /// </summary>
        protected string GetItemDecorationName(string ItemID)
        {
            string name = string.Empty;
            try
            {
                ItemDecorationSetting setting = GameSettingsManager.Setting.ItemDecorationsSetting.Where(x => x.ItemID == ItemID).FirstOrDefault();

                name = setting.Name;
            }
            catch
            {

            }
            return name;
        }

        /// <summary>
        /// Uses the same fallback: an empty string when the business lookup in the current
        /// location's settings throws.
        /// </summary>
        protected string GetStrainName(string StrainID)
        {
            string name = string.Empty;
            try
            {
                name = GameSettingsManager.CurrentLocationSettings.Businesses.GetByKey(StrainID).Name;
            }
            catch
            {

            }
            return name;
        }

        /// <summary>
        /// LocationManager is injected through this method, unlike the field-injected managers.
        /// GetIcon with SupportDestinations and GetRewardTitle need it to be set.
        /// </summary>
        [Inject]
        public void Construct(LocationManager locationManager)
        {
            LocationManager = locationManager;
        }
    }
}
