/*
 * Drives one numbered plot on the game field: it shows the locked or unlocked state, builds the
 * plant or machine object that grows on it, and turns taps and swipes into coin collection,
 * harvesting, watering upgrades, friend invites or the plot-multiplier popup, depending on the
 * current game interface. Zenject injects the managers through Construct, and OnEnable then
 * subscribes to the plot's reactive state, money, boosts, interface mode and touch release. Each
 * subscription ends when the object is disabled and is made again on the next enable. Settings and
 * state are looked up by Index on every access, so Index must be assigned before the object is
 * enabled. The plot also acts as an item-decoration controller that swaps its background sprite.
 */
using DG.Tweening;
using Fabric;
using MelleVel.Achievement;
using MelleVel.Assets;
using MelleVel.Common.Interfaces;
using MelleVel.DataTypes;
using MelleVel.Facebook;
using MelleVel.GoalTournament;
using MelleVel.GrowGoal;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Sound;
using MelleVel.State;
using MelleVel.State.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using MelleVel.RemoteAssets;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Elements;
using MelleVel.RemoteAssets.RemoteComponents;

namespace MelleVel.Game.Elements
{
    public class PlotComponent : BaseGameSceneComponent, IInteractable, IItemDecorationController
    {
        #region Public Fields

        /// <summary>
        /// Position of this plot in the location's settings and state lists; -1 means unassigned,
        /// and OnEnable then deactivates the object. It is not serialized, so it has to be set in
        /// code.
        /// </summary>
        [NonSerialized]
        [HideInInspector]
        public int Index = -1;
        /// <summary>
        /// Objects switched off when the interface enters Harvesting mode.
        /// </summary>
        public GameObject[] HideWhenHarvest;
        public PlotGameplayData GameplayData;
        public PlotPlantingData PlantingData;
        public PlotFriendsData FriendsData;

        #endregion

        #region Protected Fields


        protected List<Sprite> PlotBackgroundCached = new List<Sprite>();
        protected GameScene GameScene;
        protected BusinessComponent Business;
        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;
        protected FacebookManager FacebookManager;
        protected SoundManager SoundManager;
        protected GrowGoalManager GrowGoalManager;
        protected RemoteAssetsManager RemoteAssetsManager;
        protected GoalTournamentManager GoalTournamentManager;
        protected AchievementManager AchievementManager;
        protected ItemDecorationManager ItemDecorationManager;
        protected LocationManager LocationManager;
        public SpriteRenderer DefaultPlotBackground;
        protected Sprite DefaultPlotBackgroundSprite;
        protected float LastUpgradeTime = 0;
        /// <summary>
        /// Backing value for HarvestTapLeft; null until first read, when it is filled from the
        /// default harvest swipe count.
        /// </summary>
        protected int? mHarvestTapLeft;
        /// <summary>
        /// Position in PlantingTimeDifferenceSteps; it goes up by one on each accepted
        /// planting-mode upgrade and drops back to 0 when the touch is released.
        /// </summary>
        protected int PlantingTimeDifferenceIndex = 0;
        /// <summary>
        /// Set after an accepted planting upgrade so that only a release following such an upgrade
        /// resets the step index.
        /// </summary>
        protected bool CheckReleased = false;
        /// <summary>
        /// Extra gate, set through SetIsUnlockable, that Interact checks before opening the
        /// business selection popup.
        /// </summary>
        protected bool mCanBeUnlocked = true;
        /// <summary>
        /// Cached result of DooperParameter; filled once from the profit coin's position.
        /// </summary>
        protected DooperParameters? mDooperParameter;
        public bool HarvestComplete = false;
        /// <summary>
        /// Counts star-roll attempts since the last roll; see DOGenerateStar.
        /// </summary>
        protected int GenerateStarCalled;
        /// <summary>
        /// Minimum seconds between two planting-mode upgrades, indexed by
        /// PlantingTimeDifferenceIndex. Each step is shorter than the last, so a longer hold
        /// upgrades faster, and the final 0.022 is used for every index past the end.
        /// </summary>
        protected float[] PlantingTimeDifferenceSteps = { 0f, 0.4f, 0.12f, 0.108f, 0.097f, 0.087f, 0.079f, 0.071f, 0.064f, 0.057f, 0.052f, 0.046f, 0.042f, 0.038f, 0.034f, 0.031f, 0.027f, 0.025f, 0.022f };
        #endregion

        #region Properties

        public bool DisableUIWhenClicked { get { return false; } }

        /// <summary>
        /// Get current plot setting
        /// </summary>
        public PlotSetting PlotSetting { get { return GameSettingsManager.CurrentLocationSettings.Plots.GetByIndex(Index); } }

        /// <summary>
        /// Get current plot state
        /// </summary>
        public PlotState PlotState { get { return PlayerStateManager.CurrentLocationState.Plots.GetByIndex(Index); } }

        /// <summary>
        /// Get current plot upgrade setting
        /// </summary>
        public PlotUpgradeSetting PlotUpgradeSetting { get { return GameSettingsManager.CurrentLocationSettings.PlotUpgrades.Where(x => x.Key == PlotState.PlotUpgradeKey).FirstOrDefault(); } }

        /// <summary>
        /// Get current location plots setting
        /// </summary>
        protected List<PlotUpgradeSetting> PlotUpgrades { get { return GameSettingsManager.CurrentLocationSettings.PlotUpgrades.Where(x => x.Plot == Index).ToList(); } }


        /// <summary>
        /// Current plot is unlocked or not
        /// </summary>
        public bool IsUnlocked { get { return PlotState.IsUnlocked.Value; } }


        /// <summary>
        /// Current plot can be unlocked
        /// </summary>
        public bool IsUnlockable
        {
            // False while the Music or the Turntable boost is active, whatever the money.
            // Otherwise true once location money reaches the plot's unlock price; for example,
            // money 500 with an UnlockPrice of 500 counts as unlockable.
            get
            {
                var IsReverseOsmosisMachineLocked = CurrentLocationState.GetBoost(BoostTypes.Music).IsActive;
                var IsTurntableMachineLocked = CurrentLocationState.GetBoost(BoostTypes.Turntable).IsActive;

                if (IsReverseOsmosisMachineLocked || IsTurntableMachineLocked) return false;
                return PlayerStateManager.CurrentLocationState.Money.Value >= PlotSetting.UnlockPrice;
            }
        }

        #endregion

        #region Unity Monobehaviours

        public void OnEnable()
        {
            // Unassigned plots hide themselves and skip every subscription.
            if (Index == -1)
            {
                gameObject.SetActive(false);
                return;
            }

            GameplayData.Locked.UnlockPrice.SetLocalText(PlotSetting.UnlockPrice.ToString(true));

            // Profit coin, text and upgrade container start hidden; later production and interface
            // events turn them back on.
            GameplayData.Unlocked.ProfitCoin.gameObject.SetActive(false);
            GameplayData.Unlocked.ProfitText.gameObject.SetActive(false);
            GameplayData.Unlocked.UpgradeContainer.gameObject.SetActive(false);

            // Each subscription is bound to this object's disable, so a disable/enable cycle
            // subscribes again without doubling up.
            PlotState.IsUnlocked.TakeUntilDisable(gameObject).Subscribe(UnlockStatusChanged).AddTo(this);
            PlotState.ProductionAmount.TakeUntilDisable(gameObject).Subscribe(OnProductionAmountChanged).AddTo(this);
            PlotState.TimePassedPercent.TakeUntilDisable(gameObject).Subscribe(OnHavestTimePassChanged).AddTo(this);
            PlayerStateManager.CurrentLocationState.Money.TakeUntilDisable(gameObject).Subscribe(OnMoneyChanged).AddTo(this);
            CurrentLocationState.GetBoost(BoostTypes.Music).IsActiveReactive.TakeUntilDisable(gameObject).Subscribe(OnBoostStatusChanged).AddTo(this);
            CurrentLocationState.GetBoost(BoostTypes.Turntable).IsActiveReactive.TakeUntilDisable(gameObject).Subscribe(OnBoostStatusChanged).AddTo(this);
            GameScene.GameInterface.TakeUntilDisable(gameObject).Subscribe(OnGameInterfaceChanged).AddTo(this);
            GameScene.TouchReleased.TakeUntilDisable(gameObject).Subscribe(OnTouchReleased).AddTo(this);

            // The sprite is captured before any decoration is applied, so RestoreDefault returns
            // to it.
            DefaultPlotBackgroundSprite = DefaultPlotBackground.sprite;
            // The player's own location takes part in item decoration. A visited location instead
            // shows the plot-upgrade skin through RefreshForLocation.
            if(!LocationManager.IsVisiting)
            {
                DefaultPlotBackground.GetComponent<SkinnedGameSprite>().enabled = false;
                ItemDecorationManager.RegisterController(this);
            }else{
                RefreshForLocation();
            }
        }

        public void RefreshForLocation()
        {
            // True when every upgrade for this plot is already in PlotUpgradeCardPurchases, and
            // also when the plot has no upgrades at all; the button then reads Change instead of
            // Upgrade.
            var IsInitialUpgraded = true;
            foreach (var Upgrade in PlotUpgrades)
            {
                if(!PlotState.PlotUpgradeCardPurchases.Contains(Upgrade.Key)){
                    IsInitialUpgraded = false;
                }
            }

            var ButtonText = IsInitialUpgraded ? "[#Interface.PlotMultiplier.Change]" : "[#Interface.PlotMultiplier.Upgrade]";
            GameplayData.Unlocked.UpgradeButtonText.SetLocalText(ButtonText);
            GameplayData.Unlocked.PlotUpgradeMultiplierText.SetLocalText(PlotState.UpgradeMultiplier + "x");

            // The property is read once into a local, which saves running the settings query a
            // second time.
            var PlotUpgradeSetting = this.PlotUpgradeSetting;
            if (PlotUpgradeSetting != null)
            {
                // SkinnedGameSprite is turned off while a sprite from the upgrade's skin is shown
                // and turned back on when the plot has no upgrade setting. If the skin has no
                // sprite by that name, the current sprite is kept.
                DefaultPlotBackground.GetComponent<SkinnedGameSprite>().enabled = false;

                var BackgroundSprite = GameSkinManager.Instance.CurrentSkin.FindSprite(PlotUpgradeSetting.Skin);

                if (BackgroundSprite != null)
                    DefaultPlotBackground.sprite = BackgroundSprite;
            }else{
                DefaultPlotBackground.GetComponent<SkinnedGameSprite>().enabled = true;
            }
        }
        /// <summary>
        /// Unregisters whether or not OnEnable registered this plot, since visited locations skip
        /// registration.
        /// </summary>
        public void OnDisable() {
            ItemDecorationManager.UnregisterController(this);
        }

        /// <summary>
        /// This method will fire when plot telling to change production amount.
        /// </summary>
        /// <param name="currency">Production amount</param>
        protected void OnProductionAmountChanged(Currency currency)
        {
            // The coin animation restarts only when the coin goes from hidden to shown, so a
            // stream of positive amounts does not restart it each time. Zero or less hides the
            // text and coin and stops the animation.
            if (currency > 0)
            {
                GameplayData.Unlocked.ProfitText.SetLocalText(currency.ToString(true));

                if (!GameplayData.Unlocked.ProfitText.gameObject.activeInHierarchy)
                { GameplayData.Unlocked.ProfitText.gameObject.SetActive(true); }

                if (!GameplayData.Unlocked.ProfitCoin.gameObject.activeInHierarchy)
                {
                    GameplayData.Unlocked.ProfitCoin.gameObject.SetActive(true);
                    GameplayData.Unlocked.ProfitCoin.DORestart_Animation();
                }
            }
            else
            {
                if (GameplayData.Unlocked.ProfitText.gameObject.activeInHierarchy)
                { GameplayData.Unlocked.ProfitText.gameObject.SetActive(false); }

                if (GameplayData.Unlocked.ProfitCoin.gameObject.activeInHierarchy)
                {
                    GameplayData.Unlocked.ProfitCoin.gameObject.SetActive(false);
                    GameplayData.Unlocked.ProfitCoin.DOStop_Animation();
                }
            }
        }

        /// <summary>
        /// Whenever Business telling that business level has changed this method will occur.
        /// </summary>
        /// <param name="level">Level of business</param>
        public void OnBusinessLevelChanged(int level)
        {
            // The response holds the price (Amount), the number of levels one purchase adds
            // (Levels), whether the top level is reached, and whether the multi-level mode
            // (MaxLevelsProcessor) is on.
            var UpgradeResponse = GameScene.ControllerSettings.WateringModeSlideComponent.GetNextLevelUpgradePrice(PlotState.PlotBusinessState);

            // Records the highest level seen on any plot for the player.
            if (level > PlayerStateManager.State.HighestCropLevel)
            {
                PlayerStateManager.State.HighestCropLevel = level;
            }
            // In multi-level mode the number of levels one purchase adds is shown. The milestone
            // pulse starts when that purchase would reach the next milestone; for example, level
            // 23 with Levels 2 and a milestone at 25 gives 25 >= 25, so it pulses.
            if (UpgradeResponse.MaxLevelsProcessor)
            {
                PlantingData.MaxLevelText.gameObject.SetActive(true);
                PlantingData.MaxLevelText.SetLocalText(UpgradeResponse.Levels.ToString());
                if(UpgradeResponse.Levels + level >= PlotState.PlotBusinessState.GetNextMilestone().Level)
                {
                    // No new pulse starts while one of this plot's pulse tweens is running or
                    // while the level-disabled text is up.
                    if (!DOTween.IsTweening(name + "MilestoneIndicatorText") && !DOTween.IsTweening(name + "MilestoneIndicatorPinkDrop") && !PlantingData.LevelDisabledText.gameObject.activeSelf)
                        ShowMilestoneIndicator();
                }
                else
                {
                    HideMilestoneIndicator();
                }
            }
            else
            {
                HideMilestoneIndicator();
                PlantingData.MaxLevelText.gameObject.SetActive(false);
            }
            // Every level label and every price label gets the same text.
            for (int i = 0; i < PlantingData.Unlocked.Level.Length; i++)
            {
                var mText = PlantingData.Unlocked.Level[i];
                mText.SetLocalText(level.ToString());
            }
            var upgradePrice = string.Empty;
            if (UpgradeResponse.MaxLevelReached)
            {
                // A maxed business shows a fixed English label in place of a price.
                upgradePrice = "Maxed Out";
            }
            else
            {
                upgradePrice = UpgradeResponse.Amount.ToString(true);
            }
            for (int i = 0; i < PlantingData.Unlocked.UpgradePrice.Length; i++)
            {
                var mText = PlantingData.Unlocked.UpgradePrice[i];
                mText.SetLocalText(upgradePrice);
            }
            // The level bar scales along x only, by the progress fraction toward the next level.
            PlantingData.Unlocked.LevelProgress.localScale = new Vector3(PlotState.PlotBusinessState.GetNextLevelUpgradeProgress(), 1f, 1f);

            // The notification controller only hears about prices it can still buy. At max level
            // the panel is greyed out and the pulse is stopped.
            if (!UpgradeResponse.MaxLevelReached)
                GameScene.ControllerSettings.PurchasableNotificationController.OnPlantingPriceChanged(Index, UpgradeResponse.Amount);
            else
            {
                DisablePanelStatus(true);
                HideMilestoneIndicator();
            }

        }
        /// <summary>
        /// Will show indicator when level is close to milestone rewards
        /// </summary>
        protected void ShowMilestoneIndicator()
        {
            PlantingData.PinkDrop.SetActive(true);
            PlantingData.BlueDrop.SetActive(false);
            // Text and pink drop each grow to 1.3 and shrink back over 0.3 s per half. The outer
            // sequence loops forever in yoyo, and the inner drop sequence is inserted at time 0
            // with a 0.05 s tail. Both IDs are built from the GameObject name, so plots need
            // distinct names to keep their tweens apart.
            DOTween.Sequence().SetId(name + "MilestoneIndicatorText").SetLoops(-1, LoopType.Yoyo).Append(PlantingData.MaxLevelText.transform.DOScale(1.3f, 0.3f)).Append(PlantingData.MaxLevelText.transform.DOScale(1f, 0.3f))
                .Insert(0f, DOTween.Sequence().SetId(name + "MilestoneIndicatorPinkDrop").Append(PlantingData.PinkDrop.transform.DOScale(1.3f, 0.3f)).Append(PlantingData.PinkDrop.transform.DOScale(1f, 0.3f)).AppendInterval(0.05f))
                .Play();
        }
        /// <summary>
        /// Will hide indicator when level is not close to milestone rewards or has milestone overbudget
        /// </summary>
        public void HideMilestoneIndicator()
        {
            // The tweens are killed with completion and then the scale and colour are reset
            // explicitly, so a pulse cut off mid-scale leaves nothing enlarged.
            if (DOTween.IsTweening(name + "MilestoneIndicatorText"))
                DOTween.Kill(name + "MilestoneIndicatorText", true);
            if (DOTween.IsTweening(name + "MilestoneIndicatorPinkDrop"))
                DOTween.Kill(name + "MilestoneIndicatorPinkDrop", true);

            PlantingData.PinkDrop.SetActive(false);
            PlantingData.BlueDrop.SetActive(true);
            PlantingData.MaxLevelText.color = Color.white;
            PlantingData.PinkDrop.transform.localScale = Vector3.one;
            PlantingData.MaxLevelText.transform.localScale = Vector3.one;
        }

        protected void OnHavestTimePassChanged(float percentage)
        {
            // The harvest progress bar scales along x by the fraction of time passed.
            GameplayData.Unlocked.ProfitProgress.localScale = new Vector3(percentage, 1f, 1f);
        }

        protected void OnFriendsCountChanged(int Count)
        {
            FriendsData.Unlocked.FriendsCount.SetLocalText(Count.ToString());
        }

        protected void CreateBusinessFromPrefab(GameObject Prefab)
        {
            // Any existing business object is destroyed first, so the plot holds at most one.
            if (Business != null) Destroy(Business.gameObject);

            var businessIndex = GameSettingsManager.CurrentLocationSettings.Businesses.GetIndexByKey(PlotState.PlotBusinessState.BusinessSetting.Key);

            // The copy is kept inactive while a BusinessComponent is added and wired, so the new
            // component is only awakened by the SetActive(true) at the end, after GameScene and
            // PlayerStateManager are set.
            var Product = Instantiate(Prefab);

            Product.gameObject.SetActive(false);

            var businessComponent = Product.AddComponent<BusinessComponent>();

            // The name holds the business's index in the location settings, and it doubles as the
            // component's tween ID.
            businessComponent.gameObject.name = "Business#"+businessIndex;
            businessComponent.TweenID = businessComponent.gameObject.name;
            businessComponent.GameScene = GameScene;
            businessComponent.PlayerStateManager = PlayerStateManager;
            // Parented under the unlocked container with unit scale and zero local position, so it
            // sits at the plot's origin.
            businessComponent.transform.SetParent(GameplayData.Unlocked.Container.transform);
            businessComponent.transform.localScale = new Vector3(1f, 1f, 1f);
            businessComponent.transform.localPosition = new Vector3(0f, 0f, 0f);
            businessComponent.gameObject.SetActive(true);
            Business = businessComponent;
        }

        /// <summary>
        /// When plot has been unlocked this method will occur.
        /// </summary>
        /// <param name="isUnlocked">Is current unlocked or not</param>
        protected void UnlockStatusChanged(bool isUnlocked)
        {
            // Locked and unlocked visuals are mutually exclusive.
            GameplayData.Locked.Container.SetActive(!isUnlocked);
            GameplayData.Unlocked.Container.SetActive(isUnlocked);
            PlantingData.Unlocked.Container.gameObject.SetActive(isUnlocked);
            FriendsData.Unlocked.Container.gameObject.SetActive(isUnlocked);

            // Create Business
            if (isUnlocked && Business == null && PlotState.PlotBusinessState != null)
            {
                var BusinessSetting = PlotState.PlotBusinessState.BusinessSetting;

                if (BusinessSetting.IsRemote)
                {
                    RefreshRemoteAssets();
                }
                else
                {
                    // Create from local assets
                    var prefabName = BusinessSetting.PrefabName;

                    // Local prefabs are loaded from Resources by the name in the business setting.
                    var prefab =  Resources.Load<GameObject>("Prefabs/Products/"+prefabName);

                    CreateBusinessFromPrefab(prefab);
                }
                PlotState.PlotBusinessState.Level.Subscribe(OnBusinessLevelChanged).AddTo(this);
                PlotState.PlotBusinessState.ProfitProgressVisibility.Subscribe(OnProfitProgressVisibilityChanged).AddTo(this);
                PlotState.PlotBusinessState.BusinessState.FriendsCount.Subscribe(OnFriendsCountChanged).AddTo(this);
                CheckUpgradePanelDisabled();
            }
        }

        protected void RefreshRemoteAssets()
        {

            // Same guard as the caller, so the method does nothing for locked or empty plots.
            if (IsUnlocked && PlotState.PlotBusinessState != null)
            {
                var BusinessSetting = PlotState.PlotBusinessState.BusinessSetting;

                // Create the first time as preview Loader
                var prefab = Resources.Load<GameObject>("Prefabs/Products/[Prefab] PlantLoading");

                // A loading placeholder is shown straight away and is replaced when the remote
                // container arrives. If the load fails, the placeholder stays.
                CreateBusinessFromPrefab(prefab);

                RemoteAssetsManager.LoadPrefab<Mellevel.Assets.AssetContainer>(BusinessSetting.RemotePrefabContainer, RemoteAssetsManager.Priorities.Strains, (assetContainer) =>
                {
                    // Unity's overloaded null check is true once this component has been
                    // destroyed, which stops the callback from touching a dead plot.
                    if (this == null) return;
                    if (assetContainer == null) return;

                    // A RemoteProduct carries its prefab directly; any other container is searched
                    // by the setting's PrefabName, and nothing changes if no match is found.
                    if (assetContainer is RemoteProduct)
                    {
                        var product = assetContainer as RemoteProduct;

                        CreateBusinessFromPrefab(product.Prefab);
                    }
                    else
                    {
                        var remotePrefab = assetContainer.FindPrefab(BusinessSetting.PrefabName);

                        if (remotePrefab != null)
                        {
                            CreateBusinessFromPrefab(remotePrefab);
                        }
                    }
                }, (prefabName, errCode, errMessage) =>
                {
                });
            }
        }

        protected void OnProfitProgressVisibilityChanged(bool v)
        {
            GameplayData.Unlocked.ProfitProgressContainer.SetActive(v);

            if (v)
            {
                // The container is reset to double scale each time it is shown.
                GameplayData.Unlocked.ProfitProgressContainer.transform.localScale = new Vector3(2f, 2f, 2f);
            }
        }

        protected void OnMoneyChanged(Currency mMoney)
        {
            RefreshUnlockableStatus();
        }

        protected void OnBoostStatusChanged(bool status)
        {
            RefreshUnlockableStatus();
        }

        protected void RefreshUnlockableStatus()
        {
            // The unlockable marker only matters while the plot is locked. The upgrade-panel check
            // runs in every case.
            if (!IsUnlocked)
            {
                if (IsUnlockable)
                {
                    GameplayData.Locked.Unlockable.SetActive(true);
                }
                else
                {
                    GameplayData.Locked.Unlockable.SetActive(false);
                }
            }

            CheckUpgradePanelDisabled();
        }

        protected void DisablePanelStatus(bool panelDisabled)
        {
            // Renderers swap to the disabled or default material; null entries in any of the three
            // arrays are skipped.
            for (int i = 0; i < PlantingData.Unlocked.DisableSpriteRenderers.Length; i++)
            {
                if (PlantingData.Unlocked.DisableSpriteRenderers[i] != null)
                {
                    PlantingData.Unlocked.DisableSpriteRenderers[i].material = panelDisabled ?
                    AssetResources.Instance.SpriteRendererDisabledMaterial :
                                  AssetResources.Instance.SpriteRendererDefaultMaterial;
                }
            }

            for (int i = 0; i < PlantingData.Unlocked.DisableObjects.Length; i++)
            {
                if (PlantingData.Unlocked.DisableObjects[i] != null)
                {
                    // DisableObjects appear only while the panel is disabled, and EnableObjects
                    // only while it is enabled.
                    PlantingData.Unlocked.DisableObjects[i].SetActive(panelDisabled);
                }
            }
            for (int i = 0; i < PlantingData.Unlocked.EnableObjects.Length; i++)
            {
                if (PlantingData.Unlocked.EnableObjects[i] != null)
                {
                    PlantingData.Unlocked.EnableObjects[i].SetActive(!panelDisabled);
                }
            }
        }

        public void CheckUpgradePanelDisabled()
        {
            // The panel is enabled only when a business exists, it is not at max level, and money
            // covers the next upgrade price. Every other case greys it out and stops the milestone
            // pulse.
            if (PlotState.PlotBusinessState != null)
            {

                var UpgradeAmount = GameScene.ControllerSettings.WateringModeSlideComponent.GetNextLevelUpgradePrice(PlotState.PlotBusinessState);
                if (UpgradeAmount.MaxLevelReached)
                {
                    DisablePanelStatus(true);
                    HideMilestoneIndicator();
                }
                else
                {
                    if (PlayerStateManager.CurrentLocationState.Money.Value >= UpgradeAmount.Amount)
                        DisablePanelStatus(false);
                    else
                    {
                        DisablePanelStatus(true);
                        HideMilestoneIndicator();
                    }
                }
            }
            else
            {
                DisablePanelStatus(true);
                HideMilestoneIndicator();
            }
        }

        public void SetIsUnlockable(bool v)
        {
            mCanBeUnlocked = v;
        }

        protected void OnGameInterfaceChanged(GameInterfaceType InterfaceType)
        {
            // The gameplay layer stays visible in Gameplay, Harvesting, InstantHarvest and
            // PlotUpgrades. The planting and friends layers each belong to one mode only.
            GameplayData.Container.SetActive(InterfaceType == GameInterfaceType.Gameplay || InterfaceType == GameInterfaceType.Harvesting || InterfaceType == GameInterfaceType.InstantHarvest || InterfaceType == GameInterfaceType.PlotUpgrades);
            PlantingData.Container.SetActive(InterfaceType == GameInterfaceType.Planting);
            FriendsData.Container.SetActive(InterfaceType == GameInterfaceType.Friends);

            GameplayData.Unlocked.UIContainer.gameObject.SetActive(InterfaceType == GameInterfaceType.Gameplay);

            GameplayData.Unlocked.UpgradeContainer.gameObject.SetActive(InterfaceType == GameInterfaceType.PlotUpgrades);

            if (InterfaceType == GameInterfaceType.Harvesting) {
                // Harvesting only hides these objects; nothing in this method shows them again.
                for (int i = 0; i < HideWhenHarvest.Length; i++)
                {
                    HideWhenHarvest[i].gameObject.SetActive(false);
                }
            }
            else if (InterfaceType == GameInterfaceType.Gameplay)
            {
                // The business object is hidden in PlotUpgrades mode and shown again in Gameplay.
                EnableStrains(true);
            }
            else if (InterfaceType == GameInterfaceType.PlotUpgrades)
            {
                EnableStrains(false);
            }
        }

        protected void EnableStrains(bool State)
        {   
            // Searches inactive children as well, so a strain hidden earlier can still be found
            // and shown again.
            var Strain = GetComponentInChildren<BusinessComponent>(true);

            if (Strain != null)
            {
                Strain.gameObject.SetActive(State);
            }
        }

        #endregion

        #region Actions

        public void DoUpgrade()
        {
            // The purchase goes through only with a business, below max level, and with enough
            // money for the quoted price. Otherwise the call does nothing.
            if (PlotState.PlotBusinessState != null)
            {

                var UpgradeAmount = GameScene.ControllerSettings.WateringModeSlideComponent.GetNextLevelUpgradePrice(PlotState.PlotBusinessState);
                if (!PlotState.PlotBusinessState.MaxLevelReached() && PlayerStateManager.CurrentLocationState.Money.Value >= UpgradeAmount.Amount)
                {


                    // The sound depends on the result: the upgrade sound when AddLevels returns
                    // true, otherwise a per-type sound for "Plant" or "Machine". Any other type
                    // plays nothing.
                    var IsLevelIncrease = PlotState.PlotBusinessState.AddLevels(UpgradeAmount.Levels);
                    if (IsLevelIncrease)
                        SoundManager.TriggerEvent("OnWateringStrainUpgrade", EventAction.PlaySound);
                    else
                    {
                        var BusinessType = PlotState.PlotBusinessState.BusinessSetting.BusinessType;
                        if (BusinessType == "Plant")
                        {
                            SoundManager.TriggerEvent("OnWateringStrain", EventAction.PlaySound);
                        }
                        else if (BusinessType == "Machine")
                        {
                            SoundManager.TriggerEvent("Wrench", EventAction.PlaySound);
                        }
                    }

                    // Money is deducted after the levels are added, using the price quoted before
                    // the purchase.
                    PlayerStateManager.DeductMoney(UpgradeAmount.Amount);
                    PlantingData.Unlocked.Container.DOPlay_Animation();

                    // Keeps the highest business level reached per plot index in the location
                    // statistics.
                    if(!CurrentLocationState.PlotWaterLevelStats.ContainsKey(Index) || CurrentLocationState.PlotWaterLevelStats[Index] < PlotState.PlotBusinessState.Level.Value)
                    {
                        CurrentLocationState.PlotWaterLevelStats[Index] = PlotState.PlotBusinessState.Level.Value;
                    }

                    // Goal and achievement trackers both receive the number of levels added by
                    // this purchase.
                    GrowGoalManager.OnPlotWatered(PlotState.PlotBusinessState, UpgradeAmount.Levels);
                    AchievementManager.Processor.OnPlotWatered(PlotState.PlotBusinessState, UpgradeAmount.Levels);

                    // Recalculate profit per second
                    var mTotalProfitPerSecond = CurrentLocationState.ProfitPerSecond;
                    if (GameScene.ControllerSettings.WateringModeSlideComponent != null)
                    {
                        GameScene.ControllerSettings.WateringModeSlideComponent.RefreshProfitPerSecond(mTotalProfitPerSecond);
                    }
                }
            }
        }

        protected int HarvestTapLeft
        {
            get
            {
                // Lazily read from the default harvest swipe count, so the setting is only read
                // when first needed.
                if (!mHarvestTapLeft.HasValue)
                {
                    mHarvestTapLeft = GameSettingsManager.Setting.Defaults.HarvestSwipeCount;
                }

                return mHarvestTapLeft.Value;
            }
            set
            {
                mHarvestTapLeft = value;
            }
        }

        public void Clicked(GameInterfaceType gameplayMode)
        {

        }


        /// <summary>
        /// Calls when user tap or swipe onto plants
        /// </summary>
        /// <param name="inputState">Whether Down or Up</param>
        /// <param name="gameplayMode">Gameinterface mode whether gameplay, harvesting or planting mode</param>
        public void Interact(InputStates inputState, GameInterfaceType gameplayMode)
        {
            // All input is ignored while the scene reports itself unstable.
            if (GameScene.IsUnstable) return;
            // Gameplay Mode
            if (GameScene.GameInterface.Value == GameInterfaceType.Gameplay)
            {
                // Check plot is unlocked or not.
                if (!PlotState.IsUnlocked.Value && IsUnlockable && inputState == InputStates.Down)
                {
                    if(mCanBeUnlocked && IsUnlockable)
                        GameScene.ControllerSettings.PopupManager.BusinessSelection.Show(Index, true);
                }
                else if (PlotState.ProductionAmount.HasValue && PlotState.ProductionAmount.Value > 0)
                {
                    var BusinessType = PlotState.PlotBusinessState.BusinessSetting.BusinessType;
                    // Tap or swipe sound
                    if (BusinessType == "Plant")
                    {
                        if (inputState == InputStates.Down)
                        {
                            SoundManager.TriggerEvent("OnPlot" + Index + "Tap", EventAction.PlaySound);
                        }
                        else
                        {
                            SoundManager.TriggerEvent("OnPlot" + Index + "Swipe", EventAction.PlaySound);
                        }
                    }
                    else if (BusinessType == "Machine")
                    {
                        SoundManager.TriggerEvent("OnMachineTapOrSwipe", EventAction.PlaySound);
                    }
                    

                    // Star rolls are skipped during event visits.
                    if (!LocationManager.IsVisitingEvent) {
                        DOGenerateStar();
                    }

                    // The jar roll runs before CollectProductionAmount, and the coin and business
                    // animations run after it.
                    PlayerStateManager.CurrentLocationState.TotalCropTaps += 1;
                    DOGenerateJar(false);
                    PlotState.CollectProductionAmount(PlayerStateManager);
                    DOAnimateCoin();
                    DOAnimateBusiness();
                }
            }
            // Harvest mode
            else if (GameScene.GameInterface.Value == GameInterfaceType.Harvesting)
            {
                // Each tap while more than one tap is left counts down and may drop a harvest jar.
                // For example, with a count of 3, the first two taps bring it to 2 and then 1, and
                // the third tap takes the collect-in-truck branch.
                if (HarvestTapLeft > 1)
                {
                    // Tap or swipe sound
                    if (inputState == InputStates.Down)
                    {
                        SoundManager.TriggerEvent("OnPlot" + Index + "Tap", EventAction.PlaySound);
                    }
                    else
                    {
                        SoundManager.TriggerEvent("OnPlot" + Index + "Swipe", EventAction.PlaySound);
                    }

                    PlayerStateManager.CurrentLocationState.TotalCropTaps += 1;
                    HarvestTapLeft--;
                    DOGenerateJar(true);
                    DOAnimateBusiness();
                }
                else  if(!HarvestComplete)
                {
                    // Tap or swipe sound
                    if (inputState == InputStates.Down)
                    {
                        SoundManager.TriggerEvent("OnPlot" + Index + "TapCollectInTruck", EventAction.PlaySound);
                    }
                    else
                    {
                        SoundManager.TriggerEvent("OnPlot" + Index + "SwipeCollectInTruck", EventAction.PlaySound);
                    }

                    DOAnimateBusinessHide();
                    GameScene.ControllerSettings.HarvestController.CheckHarvest();
                }
            }
            // Planting Mode
            else if(GameScene.GameInterface.Value == GameInterfaceType.Planting)
            {
                // Rate limit for held input. The first upgrade ever (LastUpgradeTime 0) passes,
                // and after that the gap must exceed the current step. For example, the first
                // accepted call moves the index to 1, so the next needs more than 0.4 s, then 0.12
                // s, and so on down to 0.022 s.
                var Difference = Time.realtimeSinceStartup - LastUpgradeTime;
                if (LastUpgradeTime == 0 || Difference > PlantingTimeDifference)
                {
                    PlantingTimeDifferenceIndex++;

                    DoUpgrade();

                    LastUpgradeTime = Time.realtimeSinceStartup;
                    CheckReleased = true;
                }
            }
            else if (GameScene.GameInterface.Value == GameInterfaceType.Friends)
            {
                // Inviting needs a connection; offline input shows the must-be-online popup.
                if (PlayerStateManager.IsConnectedToInternet)
                {
                    if (PlotState.PlotBusinessState != null && PlotState.PlotBusinessState.BusinessState != null)
                    {
                        // The invite result list is added to the business's friends.
                        FacebookManager.Invite(null, To =>
                        {
                            PlotState.PlotBusinessState.BusinessState.AddFriends(To.ToArray());
                        }, null);
                    }
                }
                else
                {
                    GameScene.ControllerSettings.PopupManager.MustBeOnlinePopup.Show();
                }
            }

            else if (GameScene.GameInterface.Value == GameInterfaceType.PlotUpgrades)
            {
                // Uses the index stored on the plot state, not this component's Index.
                GameScene.ControllerSettings.PopupManager.PlotMultiplierPopup.Show(PlotState.Index);
            }
        }
        /// <summary>
        /// Calculate planting time difference based on index
        /// </summary>
        protected float PlantingTimeDifference { get {
                // Clamps to the last step, so from index 18 on the gap is always 0.022 s.
                var Index = PlantingTimeDifferenceSteps.Length - 1;
                if (PlantingTimeDifferenceIndex >= Index)
                {
                    return PlantingTimeDifferenceSteps[Index];
                }else{
                    return PlantingTimeDifferenceSteps[PlantingTimeDifferenceIndex];
                }
            }
        }
        /// <summary>
        /// Will reset planting timing reset index whenever user release finger
        /// This will accelerate value changes on long time user hold
        /// </summary>
        /// <param name="released"></param>
        protected void OnTouchReleased(bool released)
        {
            // After a release the index is 0, whose step is 0 s, so the next press upgrades at
            // once and the slow-to-fast ramp starts over.
            if (CheckReleased && released)
            {
                PlantingTimeDifferenceIndex = 0;
                CheckReleased = false;
            }
        }

        protected DooperParameters DooperParameter
        {
            get
            {
                // The start position is read from the profit coin once and then reused, so later
                // moves of the coin are not picked up.
                if (!mDooperParameter.HasValue)
                {
                    mDooperParameter = new DooperParameters()
                    {
                        StartPosition = GameplayData.Unlocked.ProfitCoin.transform.position,
                    };
                }

                return mDooperParameter.Value;
            }
        }
        private void DOAnimateCoin()
        {
            GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(DooperParameter);
        }

        private void DOAnimateBusiness()
        {
            if (Business != null)
            {
                Business.DoCollectAnimation();
            }
        }

        private void DOAnimateBusinessHide()
        {
            // HarvestComplete is set even when no business object exists.
            HarvestComplete = true;
            if (Business != null)
            {
                Business.DoHideAnimation(); 
            }
        }

        private void DOGenerateStar()
        {
            // Rolls only once the counter goes past XPSwipeCount, and each roll resets it. With
            // XPSwipeCount 5, calls 1 to 5 do nothing and call 6 rolls, win or lose.
            GenerateStarCalled++;

            if (GenerateStarCalled > GameSettingsManager.CurrentLocationDefaults.XPSwipeCount)
            {
                GenerateStarCalled = 0;

                var Random = UnityEngine.Random.Range(0f, 1f);

                // A uniform draw in [0, 1] at or below XPSwipeChances wins; for example, a chance
                // of 0.25 wins about one roll in four.
                if (Random <= GameSettingsManager.CurrentLocationDefaults.XPSwipeChances)
                {
                    // Get Random XP
                    var StarCount = UnityEngine.Random.Range(
                        GameSettingsManager.CurrentLocationDefaults.XPAwardAmountMin,
                        GameSettingsManager.CurrentLocationDefaults.XPAwardAmountMax + 1
                    );

                    // The animation always shows 3 stars, whatever StarCount is.
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateStar(new DooperParameters()
                    {
                        StartPosition = DooperParameter.StartPosition,
                        Count = 3,
                        ShowBefore = true
                    });

                    PlayerStateManager.CurrentLocationState.TotalXpDropCount++;
                    AchievementManager.Processor.OnXPDropped();

                    if (!LocationManager.IsVisitingEvent)
                    {
                        // An active tournament XP multiplier scales the award, except during event
                        // visits.
                        var XPMutliplier = GoalTournamentManager.ActiveXPMultiplier;

                        if (XPMutliplier.HasValue)
                        {
                            StarCount *= XPMutliplier.Value;
                        }
                    }

                    PlayerStateManager.AddStar(StarCount); // Add point
                }
            }

        }

        private void DOGenerateJar(bool isHarvesting)
        {
            // Jars drop only after jar rewards are unlocked and never while visiting. Harvest taps
            // and coin taps use separate chance settings.
            if (PlayerStateManager.CurrentLocationState.JarRewardUnlocked && !LocationManager.IsVisiting)
            {
                var mRandomJarChances = 0.0f;
                if (isHarvesting)
                {
                    mRandomJarChances = GameSettingsManager.CurrentLocationDefaults.jarDropFromHarvestChances;
                }
                else
                {
                    mRandomJarChances = GameSettingsManager.CurrentLocationDefaults.jarDropFromCoinChances;
                }

                var RandomForJar = UnityEngine.Random.Range(0f, 1f);

                if (RandomForJar <= mRandomJarChances)
                {
                    if(isHarvesting)
                    {
                        // Harvest jars are added to the location's harvest jar count, while
                        // coin-tap jars go through DropJar. Both play the same flying jar
                        // animation.
                        PlayerStateManager.CurrentLocationState.TotalJarsFromHarvesting ++;
                        AchievementManager.Processor.OnJarsCollectedFromHarvesting();
                        PlayerStateManager.CurrentLocationState.HarvestJarCount += 1;
                    }else
                    {
                        PlayerStateManager.DropJar();
                    }
                    // Give reward
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(DooperParameter);
                }
            }
        }

        #endregion

        #region IntemDecorationController

        public ItemDecorationType[] SupportedTypes { get {
                // Only the Base decoration type is handled; Apply and RestoreDefault ignore every
                // other type.
                return new ItemDecorationType[] { ItemDecorationType.Base };
            }
        }

        /// <summary>
        /// Explicit interface member that hands the decoration manager this component's own
        /// GameObject.
        /// </summary>
        GameObject IItemDecorationController.gameObject => base.gameObject;

        public void Apply(RemoteDecorationItem prefabGameObject, ItemDecorationType key)
        {

            if(key == ItemDecorationType.Base)
            {
                // Only the background sprite is taken from the item, and only when the item has
                // the base decoration component and a sprite.
                var gameObject = prefabGameObject.GetComponent<global::Assets.MelleVel.ItemDecoration.Elements.RemoteBaseDecorationItem>();
                
                if(gameObject != null)
                {
                    if(gameObject.PlotBackground != null)
                    {
                        DefaultPlotBackground.sprite = gameObject.PlotBackground;
                    }
                }

            }

        }

        public void RestoreDefault(ItemDecorationType itemType)
        {
            if(itemType == ItemDecorationType.Base)
            {
                // Restores the sprite captured in OnEnable before any decoration was applied.
                DefaultPlotBackground.sprite = DefaultPlotBackgroundSprite;
            }
        }

        #endregion

        #region Property
        protected LocationGameSettings CurrentLocationSetting {
            get { return GameSettingsManager.CurrentLocationSettings; }
        }
        protected GrowLocationState CurrentLocationState {
            get
            {
               return PlayerStateManager.CurrentLocationState;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Construct method to inject dependency injection
        /// </summary>
        /// <param name="playerStateManager">Injected player state manager</param>
        /// <param name="gameSettingsManager">Injected game settings manager</param>
        /// <param name="gameScene">Injected game scene</param>
        /// <param name="facebookManager">Injected facebook manager</param>
        /// <param name="soundManager">Sound Manager</param>
        [Inject]
        public void Construct(
            PlayerStateManager playerStateManager, 
            GameSettingsManager gameSettingsManager,
            GameScene gameScene, 
            FacebookManager facebookManager, 
            SoundManager soundManager, 
            GrowGoalManager growGoalManager,
            RemoteAssetsManager remoteAssetsManager,
            GoalTournamentManager goalTournamentManager,
            AchievementManager achievementManager,
            ItemDecorationManager itemDecorationManager,
            LocationManager locationManager
        )
        {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            GameScene = gameScene;
            FacebookManager = facebookManager;
            SoundManager = soundManager;
            GrowGoalManager = growGoalManager;
            RemoteAssetsManager = remoteAssetsManager;
            GoalTournamentManager = goalTournamentManager;
            AchievementManager = achievementManager;
            ItemDecorationManager = itemDecorationManager;
            LocationManager = locationManager;
        }

        #endregion
    }
}
