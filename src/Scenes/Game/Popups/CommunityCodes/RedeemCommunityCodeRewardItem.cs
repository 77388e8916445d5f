/*
 * Displays one reward card inside the reward popup and computes the amount that card grants. Setup
 * chooses the background, title, icon and value text by reward type. Business and ItemDecoration
 * rewards use the special background and take their icon from settings; every other type uses a
 * stock icon and, for currency-like types, a value string. The popup also calls GetRewardQuantity
 * when claiming, so shown and granted coin and cash amounts come from one formula.
 */
using System.Linq;
using MelleVel.Assets;
using MelleVel.Common;
using MelleVel.DataTypes;
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Elements;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CommunityCodes {
    
    public class RedeemCommunityCodeRewardItem : MonoBehaviour {

        public GameObject ImageBackgroundNormal;
        public GameObject ImageBackgroundSpecial;

        public Image      ImageIcon;

        public TextMeshProUGUI TextRewardValue;
        public TextMeshProUGUI TextRewardTitle;

        /// <summary>
        /// Set by Setup; the reward popup reads it when the reward is claimed.
        /// </summary>
        public CodeClaimReward RewardItem { get; private set; }



        #region DI
        protected AssetResources              AssetResources;
        protected PlayerStateManager          PlayerStateManager;
        protected ItemDecorationManager       ItemDecorationManager;
        protected GameSettingsManager         GameSettingsManager;
        protected DestinationEventManager     DestinationEventManager;
        protected LocationManager             LocationManager;
        protected DiContainer                 DiContainer;
        
        [Inject]
        public void Construct(
            AssetResources assetResources, 
            PlayerStateManager playerStateManager, 
            ItemDecorationManager itemDecorationManager, 
            GameSettingsManager gameSettingsManager, 
            DestinationEventManager destinationEventManager, 
            LocationManager locationManager,
            DiContainer diContainer)
        {
            AssetResources              = assetResources;
            PlayerStateManager          = playerStateManager;
            ItemDecorationManager       = itemDecorationManager;
            GameSettingsManager         = gameSettingsManager;
            DestinationEventManager     = destinationEventManager;
            LocationManager             = locationManager;
            DiContainer                 = diContainer;
        }
        #endregion

        public void Setup(CodeClaimReward pRewardItem) {
            RewardItem = pRewardItem;
            
            // The two conditions are complements, so exactly one background is active for any
            // reward type.
            ImageBackgroundSpecial.gameObject.SetActiveOptimized(RewardItem.RewardType == RewardType.Business 
                                                                 || RewardItem.RewardType == RewardType.ItemDecoration);
            ImageBackgroundNormal.gameObject.SetActiveOptimized(RewardItem.RewardType != RewardType.Business 
                                                                && RewardItem.RewardType != RewardType.ItemDecoration);

            TextRewardTitle.SetLocalText(AssetResources.GetRewardTitle(RewardItem.RewardType));

            if (RewardItem.RewardType != RewardType.Business && RewardItem.RewardType != RewardType.ItemDecoration) 
            {
                ImageIcon.sprite = AssetResources.GetIcon(RewardItem.RewardType, true);
                TextRewardValue.SetLocalText(GetRewardValueStr());
            }
            else if (RewardItem.RewardType == RewardType.ItemDecoration) 
            {
                // The icon is hidden until the decoration's skin observable delivers a non-null
                // item. If no setting has this ItemID, the icon stays hidden.
                ItemDecorationSetting ItemDecorationSetting = GameSettingsManager.Setting.ItemDecorationsSetting
                    .Where(x => x.ItemID == RewardItem.RewardValue)
                    .FirstOrDefault();
                ImageIcon.gameObject.SetActive(false);
                if (ItemDecorationSetting != null)
                {
                    // The subscription ends on disable and is made only in Setup, so the icon
                    // follows skin changes only while this card stays enabled after Setup.
                    ItemDecorationSetting
                        .SkinBundle
                        .Skin.TakeUntilDisable(gameObject)
                        .Subscribe(OnItemDecorationChanged)
                        .AddTo(gameObject);
                }
            }
            else if (RewardItem.RewardType == RewardType.Business) 
            {
                // This lookup needs the key to exist in the current location; the controller's
                // FilterRewards drops rewards whose key is missing before this popup gets them.
                BusinessSetting Item = CurrentLocationSetting.Businesses.GetByKey(RewardItem.RewardValue);
                StrainIcon.Create(DiContainer, AssetResources, ImageIcon)
                    .LoadIcon(Item);
            }
        }

        protected void OnItemDecorationChanged(RemoteDecorationItem Item)
        {
            if (Item != null && ImageIcon != null)
            {
                ImageIcon.sprite = Item.Icon;
                ImageIcon.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Returns text only for the six currency-like types; every other type gets an empty
        /// string. GoldJar and Jars have no case in GetRewardQuantity, so they show its starting
        /// value of 1.
        /// </summary>
        protected string GetRewardValueStr()
        {
            Currency RewardValue = GetRewardQuantity();
            if (RewardItem.RewardType == RewardType.Coins ||
                RewardItem.RewardType == RewardType.Cash  || 
                RewardItem.RewardType == RewardType.Gems  ||
                RewardItem.RewardType == RewardType.Credit ||
                RewardItem.RewardType == RewardType.GoldJar ||
                RewardItem.RewardType == RewardType.Jars)
            {
                return RewardValue.ToString(true);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Types without a case keep the starting value of 1. Coins and Cash multiply a live
        /// location figure by RewardQuantity and are raised to MinimumValue when below it. For
        /// example, with ProfitPerSecond 50, RewardQuantity 60 and MinimumValue 5000, the result
        /// 3000 is raised to 5000. The figures are read at call time, so the amount shown at Setup
        /// and the amount granted at claim can differ.
        /// </summary>
        public Currency GetRewardQuantity() {
            Currency Quantity = 1L;
            switch (RewardItem.RewardType) {
                case RewardType.Coins:
                    Quantity = CurrentLocationState.ProfitPerSecond * RewardItem.RewardQuantity;
                    if (Quantity < RewardItem.MinimumValue)
                    {
                        Quantity = RewardItem.MinimumValue;
                    }
                break;
                case RewardType.Cash:
                    Quantity = CurrentLocationState.CashFromLastHarvest * RewardItem.RewardQuantity;
                    if (Quantity < RewardItem.MinimumValue)
                    {
                        Quantity = RewardItem.MinimumValue;
                    }
                break;
                case RewardType.Gems:
                    Quantity = RewardItem.RewardQuantity;
                break;
                case RewardType.Credit:
                    Quantity = RewardItem.RewardQuantity;
                break;
            }
            return Quantity;
        }

        protected LocationGameSettings CurrentLocationSetting => GameSettingsManager.CurrentLocationSettings;
        protected GrowLocationState CurrentLocationState      => PlayerStateManager.CurrentLocationState;
    }
}
