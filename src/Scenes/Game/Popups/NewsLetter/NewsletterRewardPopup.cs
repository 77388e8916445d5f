/*
 * Presents the configured newsletter subscription reward and grants it when the claim button is
 * pressed. OnEnable reads reward type, value and location from settings and activates the icon
 * that matches the type. OnClaimClicked pauses player-state saving and starts ClaimRewardAsync.
 * That coroutine grants the reward, waits while a crate popup is open, sends analytics, marks the
 * reward as awarded, releases the save pause and hides the popup. ParsedCurrency and LocationState
 * turn the string settings into an amount and a location state.
 */
using System.Collections;
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.NewsLetter
{
    public class NewsletterRewardPopup : BasePopup
    {
        public Image IconCoin;
        public Image IconGem;
        public Image IconCash;
        public Image IconJar;
        public Image IconCredit;
        public Image IconGoldJar;
        public Image IconBusiness;
        public GameObject WoodenCrate;
        public GameObject BronzeCrate;
        public GameObject SilverCrate;
        public GameObject GoldCrate;
        
        public TextMeshProUGUI IconText;
        
        protected RewardType RewardType;
        protected string RewardValue;
        protected string RewardLocation;
        
        protected GrowLocationState mLocationState;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected AssetResources AssetResources;
        protected DiContainer DiContainer;
        protected GameScene GameScene;
        
        public void OnEnable()
        {
            // Cleared on every show, so the popup opens with manual hiding disallowed.
            // ClaimRewardAsync closes it through ManualHide.
            IsManualHideTriggerAllowed.Value = false;
            
            RewardType = GameSettingsManager.Setting.Defaults.NewsletterSubscriptionReward;
            RewardValue = GameSettingsManager.Setting.Defaults.NewsletterSubscriptionRewardValue;
            RewardLocation = GameSettingsManager.Setting.Defaults.NewsletterSubscriptionRewardLocation;

            // Each icon is active only when its type matches, so at most one shows. ItemDecoration
            // matches none of them.
            IconCoin.SetActiveOptimized(RewardType == RewardType.Coins);
            IconGem.SetActiveOptimized(RewardType == RewardType.Gems);
            IconCash.SetActiveOptimized(RewardType == RewardType.Cash);
            IconJar.SetActiveOptimized(RewardType == RewardType.Jars);
            IconGoldJar.SetActiveOptimized(RewardType == RewardType.GoldJar);
            IconCredit.SetActiveOptimized(RewardType == RewardType.Credit);
            IconBusiness.SetActiveOptimized(RewardType == RewardType.Business);
            WoodenCrate.SetActiveOptimized(RewardType == RewardType.WoodCrate);
            BronzeCrate.SetActiveOptimized(RewardType == RewardType.BronzeCrate);
            SilverCrate.SetActiveOptimized(RewardType == RewardType.SilverCrate);
            GoldCrate.SetActiveOptimized(RewardType == RewardType.GoldCrate);
            
            if (RewardType == RewardType.Business)
            {
                // For a Business reward, RewardValue is a business key inside RewardLocation's
                // settings, not an amount.
                var business = GameSettingsManager.GetLocationSetting(RewardLocation).Businesses.GetByKey(RewardValue);
                StrainIcon.Create(DiContainer, AssetResources, IconBusiness).LoadIcon(business);
                IconText.SetLocalText(business.Name);
            }
            else
            {
                IconText.SetLocalText(ParsedCurrency.ToString(true));
            }
        }
        
        public void OnClaimClicked()
        {
            // Saving stays paused from here until the coroutine's callback disposes the lock. By
            // then the reward and the awarded flag have both been written.
            var SaveLock = PlayerStateManager.PlayerStateSaveManager.Pause();

            StartCoroutine(ClaimRewardAsync(() =>
            {
                // Save
                SaveLock.SafeDispose();
            }));
        }
        
        public IEnumerator ClaimRewardAsync(System.Action CallBack)
        {
            GiveReward();
            // Waiting a frame lets a crate popup opened by GiveReward become active before the
            // loop below checks it.
            yield return new WaitForEndOfFrame();

            // Wait for crate open popup
            while (GameScene.ControllerSettings.PopupManager.CrateOpenPopup.IsActiveInHierarchy)
            {
                yield return true;
            }
            
            SendEvent();
            // The flag is set before the callback runs, so it is in state when the save pause is
            // released.
            PlayerStateManager.State.NewsletterRewardAwarded = true;
            CallBack.Trigger();
            ManualHide();
        }
        
        private void GiveReward()
        {
            var CrateCollection = GameSettingsManager.Setting.Crates;
            var DooperParameters = new DooperParameters()
            {
                StartPosition = GameScene.LayoutReferences.CenterScreenPosition,
                ShowBefore = true
            };

            // Every amount-based reward uses this value, rounded by Currency.Round(200). Jar
            // rewards convert it to an integer.
            var Amount = ParsedCurrency.Round(200);
            switch (RewardType)
            {
                case RewardType.Business:
                    // The business is unlocked in the reward location's state, with the newsletter
                    // subscription recorded as its source.
                    LocationState.UnlockBusiness(RewardValue, UnlockedBusinessFrom.NewsletterSubscription);
                    break;
                case RewardType.Coins:
                    PlayerStateManager.AddMoney(Amount, LocationState);
                    // Currency rewards also play a flying animation from the screen centre, drawn
                    // before the popup is hidden.
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(DooperParameters);
                    break;
                case RewardType.Cash:
                    PlayerStateManager.AddSeeds(Amount, LocationState, false);
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(DooperParameters);
                    break;
                case RewardType.Gems:
                    PlayerStateManager.AddGems(Amount, false, false);
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(DooperParameters);
                    break;
                case RewardType.Jars:
                    PlayerStateManager.AddJar(Amount.ToInt(), LocationState);
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(DooperParameters);
                    break;
                case RewardType.GoldJar:
                    PlayerStateManager.AddGoldJar(Amount.ToInt(), LocationState);
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(DooperParameters);
                    break;
                case RewardType.Credit:
                    PlayerStateManager.AddMetacurrency(Amount);
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldBar(DooperParameters);
                    break;

                case RewardType.WoodCrate:
                    // Crate rewards open the crate popup with the crate of the matching skin.
                    // ClaimRewardAsync then waits until that popup closes.
                    GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(CrateCollection.FindByType(CrateSkinType.Wood), true, false, LocationState);
                    break;
                case RewardType.BronzeCrate:
                    GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(CrateCollection.FindByType(CrateSkinType.Bronze), true, false, LocationState);
                    break;
                case RewardType.SilverCrate:
                    GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(CrateCollection.FindByType(CrateSkinType.Silver), true, false, LocationState);
                    break;
                case RewardType.GoldCrate:
                    GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(CrateCollection.FindByType(CrateSkinType.Gold), true, false, LocationState);
                    break;
            }
        }
        
        private void SendEvent()
        {
            AnalyticsManager.SendEvent("Newsletter Reward Received", new Dictionary<string, object>
            {
                { "RewardType", RewardType.ToString() },
                { "RewardValue", ParsedCurrency == 1 ? RewardValue : ParsedCurrency.ToString(true) }
            });
        }
        
        /// <summary>
        /// Recomputed on every access from RewardType and RewardValue, which OnEnable sets. A
        /// non-numeric value for an amount-based type throws.
        /// </summary>
        public Currency ParsedCurrency
        {
            get
            {
                if (RewardType == RewardType.Business ||
                    RewardType == RewardType.ItemDecoration)
                {
                    return 1;
                }
                return double.Parse(RewardValue, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        public GrowLocationState LocationState
        {
            get
            {
                // Looked up once and cached for the component's lifetime, using RewardLocation as
                // it stood at the first access.
                if (mLocationState == null)
                {
                    mLocationState = PlayerStateManager.GetLocationState(RewardLocation);
                }
                return mLocationState;
            }
        }

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, AssetResources assetResources, DiContainer diContainer, GameScene gameScene)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            AnalyticsManager = analyticsManager;
            AssetResources = assetResources;
            DiContainer = diContainer;
            GameScene = gameScene;
        }
    }
}
