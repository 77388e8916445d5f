/*
 * Runs the main game screen. OnEnable builds one plot per placeholder, initializes the popup, menu
 * and tutorial managers, and applies the saved jar unlock state. It also plays the
 * return-from-prestige animation, starts the periodic friends refresh and subscribes to save
 * conflicts. Each frame, Update sends Escape to the top popup, the menu or the quit popup, and
 * otherwise passes touches to the touch controller. Interface changes go through SwitchInterface,
 * and ToggleMenu keeps a one-shot close callback and target interface in fields that are used up
 * when the menu closes. Boost start and end hide HUD objects through the shared Containers and
 * restore them.
 */
using MelleVel.Achievement;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.DailyRewards;
using MelleVel.DataTypes;
using MelleVel.Facebook;
using MelleVel.Game.Elements;
using MelleVel.GrowGoal;
using MelleVel.IAP;
using MelleVel.ItemDecoration;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Attributes;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Scenes.Game.Toast;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Scenes.Prestige;
using MelleVel.Sound;
using MelleVel.SpecialOffers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using System.Collections;
using MelleVel.Settings;
using UniRx;
using MelleVel.State;
using MelleVel.Extensions;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.State.Elements;

namespace MelleVel.Scenes.Game
{
    [Scene("Game")]
    public class GameScene : GameInterfaceController
    {
        /// <summary>
        /// Static access point for the scene. It is assigned in Awake before base.Awake runs, so it
        /// holds the most recently awakened GameScene.
        /// </summary>
        public static GameScene Instance;

        #region Properties

        /// <summary>
        /// Supplies the plot prefab and the placeholder array that CreatePlots reads.
        /// </summary>
        public GameScenePlotSettings PlotsSettings;
        /// <summary>
        /// Filled by CreatePlots. The slot at index p holds the plot parented under placeholder p,
        /// and that plot's Index is also p.
        /// </summary>
        public MelleVel.Game.Elements.PlotComponent[] Plots { get; set; }

        public GameSceneControllers ControllerSettings;

        /// <summary>
        /// Not cached: every access calls GetComponent, so GameLayoutReferences must sit on this
        /// same GameObject.
        /// </summary>
        public GameLayoutReferences LayoutReferences { get { return GetComponent<GameLayoutReferences>(); } }


        protected ReactiveBool mTouchReleased;
        /// <summary>
        /// Created lazily with the value true, so it reads as released before the first Update.
        /// Update sets it to false while the touch controller reports an acting touch.
        /// </summary>
        public ReactiveBool TouchReleased
        {
            get
            {
                if (mTouchReleased == null) mTouchReleased = new DataTypes.ReactiveBool(true);
                return mTouchReleased;
            }
        }

        /// <summary>
        /// Reference to GameSceneInstaller
        /// </summary>
        protected Zenject.DiContainer DiContainer;

        /// <summary>
        /// Shared by the DJ and turntable boost handlers. Objects added when a boost starts are
        /// restored together by Release when it ends.
        /// </summary>
        protected ComponentVisibilityContainer Containers = new ComponentVisibilityContainer();

        public override bool AllowDataSaveOnPaused
        {
            get { return true; }
        }

        #endregion


        #region Managers

        /// <summary>
        /// Reference to SaleFirstPurchaseManager
        /// </summary>
        protected Sale2xFirstPurchaseManager Sale2xFirstPurchaseManager;

        /// <summary>
        /// Reference to ItemDecorationManager
        /// </summary>
        protected ItemDecorationManager ItemDecorationManager;

        /// <summary>
        /// Reference to SpecialOffersManager
        /// </summary>
        protected SpecialOffersManager SpecialOffersManager;

        /// <summary>
        /// Reference to AchievementManager
        /// </summary>
        protected AchievementManager AchievementManager;

        /// <summary>
        /// Reference to GameEventManager
        /// </summary>
        protected GameEventManager GameEventManager;

        /// <summary>
        /// Reference to GrowGoalManager
        /// </summary>
        protected GrowGoalManager GrowGoalManager;

        /// <summary>
        /// Reference to FacebookManager
        /// </summary>
        protected FacebookManager FacebookManager;

        /// <summary>
        /// Reference to DailyRewardManager
        /// </summary>
        protected DailyRewardManager mDailyRewardManager;
        /// <summary>
        /// On first access, adds DailyRewardManager to this GameObject through the DI container so
        /// its injections are filled. This requires DiContainer to be set by Construct.
        /// </summary>
        public DailyRewardManager DailyRewardManager
        {
            get
            {
                if (mDailyRewardManager == null)
                {
                    mDailyRewardManager = DiContainer.InstantiateComponent<DailyRewardManager>(gameObject);
                }
                return mDailyRewardManager;
            }
        }

        /// <summary>
        /// Reference to IAPManager
        /// </summary>
        protected IAPManager IAPManager;

        protected PlotUpgradeModeSlideComponent mPlotUpgradeModeSlideComponent;
        /// <summary>
        /// The slide prefab is loaded from Resources and instantiated through the DI container on
        /// first access. Later calls reuse that instance.
        /// </summary>
        public PlotUpgradeModeSlideComponent PlotUpgradeModeSlideComponent
        {
            get
            {
                if (mPlotUpgradeModeSlideComponent == null)
                {
                    GameObject prefab = Resources.Load<GameObject>("Prefabs/Elements/[UI] PlotUpgrade Mode");
                    mPlotUpgradeModeSlideComponent = DiContainer.InstantiatePrefabForComponent<PlotUpgradeModeSlideComponent>(prefab);
                }
                return mPlotUpgradeModeSlideComponent;
            }
        }

        #endregion


        #region Controllers

        protected Controllers.CaptureController mCaptureController;
        /// <summary>
        /// Loaded and instantiated through the DI container on first access, the same way as the
        /// plot upgrade slide.
        /// </summary>
        public Controllers.CaptureController CaptureController
        {
            get
            {
                if (mCaptureController == null)
                {
                    GameObject prefab = Resources.Load<GameObject>("Prefabs/Elements/ScreenCaptureSetup");
                    mCaptureController = DiContainer.InstantiatePrefabForComponent<Controllers.CaptureController>(prefab);
                }
                return mCaptureController;
            }
        }

        #endregion


        #region Actions

        /// <summary>
        /// Set by the ToggleMenu overloads that take arguments. On the next menu close it is run
        /// once and then cleared.
        /// </summary>
        protected Action CloseCallBack;
        /// <summary>
        /// Interface to switch to when the menu closes. When null, closing returns to Gameplay.
        /// </summary>
        protected GameInterfaceType? CloseInterface;
   
        #endregion

        
        #region Public Methods

        /// <summary>
        /// Creates one plot per placeholder. For example, with 6 placeholders, Plots gets length 6
        /// and the plots are named "PlotComponent #0" through "#5". Each placeholder's children are
        /// removed first, so a repeated call replaces the old plots instead of stacking new ones.
        /// </summary>
        public void CreatePlots()
        {
            Plots = new MelleVel.Game.Elements.PlotComponent[PlotsSettings.PlotsPlaceHolders.Length];

            for (int p=0;p<PlotsSettings.PlotsPlaceHolders.Length;p++)
            {
                // Instantiated through the DI container so the plot's own injected dependencies
                // are resolved.
                GameObject plot = DiContainer.InstantiatePrefab(PlotsSettings.PlotPreset.gameObject);
                Transform placeholder = PlotsSettings.PlotsPlaceHolders[p].transform;
                placeholder.RemoveChildren();
                plot.transform.SetParent(placeholder);
                // SetParent keeps the world position by default, so the local position and scale
                // are reset to put the plot at the placeholder origin at unit scale.
                plot.transform.localPosition = new Vector3(0f, 0f, 0f);
                plot.transform.localScale = new Vector3(1f, 1f, 1f);

                Plots[p] = plot.GetComponent<MelleVel.Game.Elements.PlotComponent>();
                // Index is set before SetActive, so if the prefab is inactive, any enable-time
                // logic on the plot already sees its slot.
                Plots[p].Index = p;

                plot.name = "PlotComponent #"+ p;
                plot.SetActive(true);
            }
        }

        /// <summary>
        /// Order matters here: plots exist before the managers and the harvest animation run, and
        /// PopupManager is initialized before any popup is shown from it.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();

            CreatePlots();

            // Initialize Components.
            ControllerSettings.PopupManager.Initialize();
            ControllerSettings.MenuManager.Initialize();
            // Terms not accepted yet (a new install, or reset by GameSceneLoader when updated) are
            // asked first: the popup can't be auto-hidden, so the welcome popup waits behind it.
            if (!PlayerStateManager.TermsAccepted)
            {
                ControllerSettings.PopupManager.TermsOfServicePopup.Show();
            }
            // Tutorial setup runs after the terms popup may have been shown.
            ControllerSettings.TutorialManager.Initialize();

            // Initialzie Different Intefaces in Game.
            InitializeGameInterfaces();

            // Each jar feature is set to match the saved location state. OnBusinessOnUnlocked
            // later flips these flags as more plots come into use.
            if (CurrentLocationState.JarRewardUnlocked)
            {
                DOUnlockJarRewards();
            }
            else
            {
                DOLockJarRewards();
            }

            if (CurrentLocationState.JarCropsCollectionUnlocked)
            {
                DOUnlockJarsButton();
            }
            else
            {
                DOLockJarsButton();
            }

            if (CurrentLocationState.JarStoreUnlocked)
            {
                DOUnlockJarStore();
            }
            else
            {
                DOLockJarStore();
            }

            // Show PlotsTutorial
            if (PrestigeScene.DidPrestige)
            {
                // After a prestige, plays the return animation with the saved harvest information.
                // The flag is then cleared so the animation plays only once.
                ControllerSettings.HarvestController.DOGetBackFromMarketAnimation(PrestigeScene.HarvestInformation);
                PrestigeScene.DidPrestige = false;
            }

            // Hide Black Fade
            if (FadeBlackComponent.FadeInGameScene)
            {
                // The static flag is cleared first so the fade happens once. ShowInstant followed
                // by Hide makes the scene fade in from black.
                FadeBlackComponent.FadeInGameScene = false;
                ControllerSettings.FadeBlackComponent.ShowInstant()
                    .Hide(() => { });
            }

            // Show GrowGoal Button
            GrowGoalManager.CheckToShowGrowGoal();
            // This is the first access to DailyRewardManager in OnEnable, so the component is
            // created here if it does not exist yet.
            DailyRewardManager.CheckToShow(LayoutReferences.DailyRewardButton);

            // The AppOnBoard button is optional in the layout, hence the null check.
            if (LayoutReferences.ApponBoardButton != null)
            {
                LayoutReferences.ApponBoardButton.CheckToShow();
            }
            
            this.StartCoroutine(CheckFacebookConnected());

            // Initialize the daily rewards. 
            DailyRewardManager.Initialize();

            // Request for friends
            PlayerStateManager.FriendsState.Refresh(null, null, true);

            // Start Friends Sync
            if (!LocationManager.IsVisiting)
            {
                // The periodic friends refresh is skipped while visiting another location. The
                // one-off refresh above still runs.
                RefreshFriends();
            }

            PlayerStateManager.PlayerStateSaveManager.OnEvent(SaveMajorEvents.LocationOpened);

            // Re-subscribing on every enable is safe because the method disposes the previous
            // subscriptions first.
            SubscribeForConflictStates();
        }

        /// <summary>
        /// Waits for the end of the frame so the scene finishes enabling before the toast appears.
        /// The toast appears only when logged in to Facebook and nothing has been harvested this
        /// session. The two-second wait comes after the toast and nothing follows it.
        /// </summary>
        protected IEnumerator CheckFacebookConnected()
        {
            yield return new WaitForEndOfFrame();

            if (FacebookManager.IsLoggedIn && !ControllerSettings.HarvestController.HasHarvestedThisSession)
            {
                ShowLevelUpToast(null, "[#GameScene.Notification.FacebookConnected]");

                yield return new WaitForSeconds(2f);
            }
        }

        #endregion


        #region Driver Methods

        /// <summary>
        /// Escape precedence: first a closable top popup is hidden, otherwise an open menu is
        /// toggled closed, otherwise the quit popup is shown, but only when no popup is visible at
        /// all. A visible popup that cannot be closed makes Escape do nothing.
        /// </summary>
        public void Update()
        {
            // Esc Keyboard
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                BasePopup lastPopup = ControllerSettings.PopupManager.LastVisiblePopup;
                if (lastPopup != null && lastPopup.IsAllowedClose)
                {
                    lastPopup.ManualHide();
                }
                else if(ControllerSettings.MenuManager.IsVisible)
                {
                    ToggleMenu();
                }
                else if (lastPopup == null)
                {
                    ControllerSettings.PopupManager.QuitGamePopup.Show();
                }
            }

            // Touch input is ignored while a popup or the menu is visible, or while the harvest
            // controller blocks interaction. TouchReleased keeps its previous value in that case.
            if (ControllerSettings.PopupManager.IsVisible ||
                ControllerSettings.MenuManager.IsVisible || 
                ControllerSettings.HarvestController.DontAllowInteraction
                ) return;

            // The touch controller handles the touch for the current interface and returns whether
            // the touch is acting. That result drives TouchReleased.
            bool Acting = ControllerSettings.TouchController.OnTouched(GameInterface.Value);

            if (Acting)
            {
                TouchReleased.Value = false;
            }
            else 
            {
                TouchReleased.Value = true;
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Toggle Planting Inteface And Scrolling ScrollWeeds
        /// </summary>
        public void TogglePlanting()
        {
            // Opens planting only from Gameplay. From any other interface it returns to Gameplay
            // and hides the milestone indicator on every plot.
            if (GameInterface.Value == GameInterfaceType.Gameplay)
            {
                SoundManager.TriggerEvent("OnPopupOpen");
                SwitchInterface(GameInterfaceType.Planting);
            }
            else
            {
                SoundManager.TriggerEvent("OnPopupClose");
                SwitchInterface(GameInterfaceType.Gameplay);
                foreach (var plot in Plots)
                {
                    plot.HideMilestoneIndicator();
                }
            }
        }

        /// <summary>
        /// The slide component is created on its first use here. Closing deactivates the slide's
        /// GameObject directly instead of calling a hide method.
        /// </summary>
        public void TogglePlotUpgrades()
        {
            if (GameInterface.Value == GameInterfaceType.Gameplay)
            {
                SoundManager.TriggerEvent("OnPopupOpen");
                SwitchInterface(GameInterfaceType.PlotUpgrades);
                PlotUpgradeModeSlideComponent.Slide.Show();
            }
            else
            {
                SoundManager.TriggerEvent("OnPopupClose");
                SwitchInterface(GameInterfaceType.Gameplay);
				PlotUpgradeModeSlideComponent.Slide.gameObject.SetActive(false);
            }
        }

        public void ToggleFriends()
        {
            // Opens the friends popup only in Gameplay and only while the sofa accepts
            // interaction. Otherwise it does nothing.
            if (ControllerSettings.SofaComponent.CanInteract && GameInterface.Value == GameInterfaceType.Gameplay)
            {
                ControllerSettings.PopupManager.ShowFriendsPopup();
            }
        }

        /// <summary>
        /// Stores both values before toggling. Passing null therefore clears any callback or
        /// interface stored by an earlier call.
        /// </summary>
        public void ToggleMenu(Action CloseCallBack = null, GameInterfaceType? CloseInterface = null)
        {
            this.CloseCallBack = CloseCallBack;
            this.CloseInterface = CloseInterface;
            ToggleMenu();
        }

        public void ToggleMenu()
        {
            // The menu stays locked until the tutorial reaches Automate_FirstPlot. The check
            // compares the step values, so any later step passes.
            if (PlayerStateManager.State.TutorialStep.Value < TutorialSteps.Automate_FirstPlot)
            {
                return;
            }

            // Opens the menu from any interface other than Menu itself.
            if (GameInterface.Value != GameInterfaceType.Menu)
            {
                SoundManager.TriggerEvent("OnPopupOpen");

                SwitchInterface(GameInterfaceType.Menu);
            }
            else
            {
                SoundManager.TriggerEvent("OnPopupClose");

                // Example: after ToggleIAPMenu(cb, GameInterfaceType.PlotUpgrades), closing the
                // menu switches to PlotUpgrades, runs cb once, and resets both fields so the next
                // close returns to Gameplay.
                GameInterfaceType ChangeTo = GameInterfaceType.Gameplay;
                 
                if (CloseInterface != null)
                {
                    ChangeTo = CloseInterface.Value;
                }


                SwitchInterface(ChangeTo);

                // Executing close callback.
                CloseCallBack.Trigger();
                CloseCallBack = null;

                CloseInterface = null;
            }   
        }

        /// <summary>
        /// The tab is switched before toggling so the menu opens on it. If the menu is already
        /// open, the call closes it, but the tab still changes.
        /// </summary>
        public void ToggleMenu(MenuTabs Tab, Action CloseCallBack = null, GameInterfaceType? CloseInterface = null)
        {
            ControllerSettings.MenuManager.SwitchTab(Tab);
            ToggleMenu(CloseCallBack, CloseInterface);
        }

        public void ToggleIAPMenu(Action CloseCallBack = null, GameInterfaceType? CloseInterface = null)
        {
            ToggleMenu(MenuTabs.IAP, CloseCallBack, CloseInterface);
        }

        public void ToggleIAPMenu()
        {
            // Because both arguments are given, the call resolves to the two-parameter overload
            // instead of calling itself.
            ToggleIAPMenu(CloseCallBack: null, CloseInterface: null);
        }

        public void ToggleGeneralMenu()
        {
            // Passes the currently stored callback and interface, so an earlier stored close
            // action is kept rather than cleared.
            ToggleMenu(MenuTabs.General, CloseCallBack, CloseInterface);
        }

        public void ToggleGemOffersMenu()
        {
            ToggleMenu(MenuTabs.Gems);
        }

        public void ToggleCashMenu()
        {
            ToggleMenu(MenuTabs.Cash);
        }

        /// <summary>
        /// Runs when a plot is unlocked. It marks the upgrade cards dirty and refreshes them, and
        /// passes the in-use plot count to the sofa and special offers. It then applies the jar and
        /// free-crate thresholds and re-checks the optional buttons. Example: with
        /// JarsButtonShowAfterPlot = 3, the third plot in use gives 3 &lt;= 3, which sets the flag
        /// and shows the button. Because the flag stays true, the unlock is never repeated.
        /// </summary>
        public void OnBusinessOnUnlocked(int PlotIndex)
        {
            ControllerSettings.MenuManager.MoneyUpgradeDirty = true;
            ControllerSettings.MenuManager.SeedUpgradeDirty = true;
            ControllerSettings.MenuManager.GoldBarUpgradeDirty = true;

            ControllerSettings.MenuManager.RefreshCards();

            int ActivePlotsCount = CurrentLocationState.PlotsInUseCount;

            // SofaComponent may be absent, so it is checked before use.
            if (ControllerSettings.SofaComponent != null)
            {
                ControllerSettings.SofaComponent.OnPlotUnlocked(ActivePlotsCount);
            }

            SpecialOffersManager.OnPlotUnlocked(ActivePlotsCount);

            // Jar thresholds are applied only when jars are enabled for the location. Each unlock
            // is one-way: a flag that is already true skips its step.
            if (CurrentLocationSetting.Defaults.JarStoreEnable)
            {
                if (!CurrentLocationState.JarCropsCollectionUnlocked && CurrentLocationSetting.Defaults.JarsButtonShowAfterPlot <= ActivePlotsCount)
                {
                    CurrentLocationState.JarCropsCollectionUnlocked = true;
                    DOUnlockJarsButton();
                }

                if (!CurrentLocationState.JarRewardUnlocked && CurrentLocationSetting.Defaults.JarsRewardGiveAfterPlot <= ActivePlotsCount)
                {
                    CurrentLocationState.JarRewardUnlocked = true;
                    DOUnlockJarRewards();
                }

                if (!CurrentLocationState.JarStoreUnlocked && CurrentLocationSetting.Defaults.JarsStoreEnableAfterPlot <= ActivePlotsCount)
                {
                    CurrentLocationState.JarStoreUnlocked = true;
                    DOUnlockJarStore();
                }
            }

            // The free crate unlocks only in the player's own location, at most once, once enough
            // plots are in use.
            if (!LocationManager.IsVisiting && PlayerStateManager.State.FreeCrateUnlocked==false && GameSettingsManager.Setting.Defaults.PlotsInUseForFreeCrate <= ActivePlotsCount)
            {
                PlayerStateManager.State.FreeCrateUnlocked = true;
            }

            GrowGoalManager.CheckToShowGrowGoal();
            DailyRewardManager.CheckToShow(LayoutReferences.DailyRewardButton);
            
            if (LayoutReferences.ApponBoardButton != null)
            {
                LayoutReferences.ApponBoardButton.CheckToShow();
            }
        }


        /// <summary>
        /// Locking and unlocking the jars button only toggles whether the CropsButton GameObject is
        /// active.
        /// </summary>
        protected void DOLockJarsButton()
        {
            LayoutReferences.CropsButton.gameObject.SetActive(false);
        }

        protected void DOUnlockJarsButton()
        {
            LayoutReferences.CropsButton.gameObject.SetActive(true);
        }

        protected void DOLockJarStore()
        {

        }

        protected void DOUnlockJarStore()
        {

        }

        protected void DOLockJarRewards()
        {

        }

        protected void DOUnlockJarRewards()
        {

        }

        /// <summary>
        /// Forwards to the ToastManager singleton. CheckFacebookConnected passes a null icon.
        /// </summary>
        public void ShowLevelUpToast(Sprite icon, LocalizedTextParameters message)
        {
            ToastManager.Instance.CreateToast(icon, message);
        }

        /// <summary>
        /// The shine changes only when its active state differs from the request. Its scale is
        /// reset to 1 each time it is shown.
        /// </summary>
        public void ShowPlantingButtonShine(bool v)
        {
            if (v)
            {
                if (!LayoutReferences.PlantingButtonShine.gameObject.activeSelf)
                {
                    LayoutReferences.PlantingButtonShine.localScale = new Vector3(1f, 1f, 1f);
                    LayoutReferences.PlantingButtonShine.gameObject.SetActive(true);
                }
            }
            else
            {
                if (LayoutReferences.PlantingButtonShine.gameObject.activeSelf)
                {
                    LayoutReferences.PlantingButtonShine.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// When the DJ boost starts, the HUD buttons and deal containers are hidden through
        /// Containers and the coin counter is reset. When it ends, all hidden objects are released,
        /// and a completion popup is shown only if coins were collected during the boost.
        /// </summary>
        public void DJBoostStatusChanged(bool status)
        {
            if (status)
            {
                // Main Page Buttons
                Containers.Add(
                    LayoutReferences.HudBottom.gameObject,
                    LayoutReferences.FriendsButton.gameObject,
                    LayoutReferences.GrowGoalsButton.ParentContainer,
                    LayoutReferences.CropsButton.gameObject, // Work around for the jars button.
                    LayoutReferences.MusicBoostTrigger,
                    LayoutReferences.DailyRewardButton.gameObject,
                    LayoutReferences.TournamentButton.transform.parent.gameObject,
                    LayoutReferences.DestinationEventButton.transform.parent.gameObject,
                    LayoutReferences.DestinationEventDealsButton.transform.parent.gameObject); 

                // Deals
                Containers.Add(LayoutReferences.HarvestTrigger);
                Containers.Add(
                    LayoutReferences.GemsInventory.Container,
                    LayoutReferences.CashInventory.Container,
                    LayoutReferences.GoldBarsInventory.Container,
                    LayoutReferences.FirstPurchase2xSaleContainer,
                    LayoutReferences.SpecialOfferContainer,
                    LayoutReferences.FreeGemsButtonController.GameInterfaceComponent,
                    LayoutReferences.SubscriptionContainer.GameInterfaceComponent,
                    LayoutReferences.IdleIncomeController.GameInterfaceComponent,
                    LayoutReferences.AdminGiftController.GameInterfaceComponent,
                    LayoutReferences.NewsletterController.GameInterfaceComponent);

                if (LayoutReferences.GiftingTrigger != null) Containers.Add(LayoutReferences.GiftingTrigger);

                // If the lights boost is active, its trigger is hidden. Otherwise the light boost
                // component's object is hidden instead.
                if (CurrentLocationState.GetBoost(BoostTypes.Lights).IsActive)
                {
                    Containers.Add(LayoutReferences.LightBoostTrigger);
                }
                else
                {
                    Containers.Add(ControllerSettings.LightBoostComponent.gameObject);
                }

                // The counter is reset at the start so the end-of-boost check counts only coins
                // from this boost.
                PlayerStateManager.CoinsCollectedInLastMusicBoost = 0;
            }
            else
            {
                // Release restores every object added to Containers when the boost started.
                Containers.Release();

                if (PlayerStateManager.CoinsCollectedInLastMusicBoost > 0)
                {
                    AchievementManager.Processor.OnCollectCoinsInDj();

                    ControllerSettings.PopupManager.MusicCompletePopup.CoinsCollected = PlayerStateManager.CoinsCollectedInLastMusicBoost;
                    ControllerSettings.PopupManager.MusicCompletePopup.Show(new PopupTrigger()
                    { Priority = PopupTrigger.Priorities.MusicBoostComplete, HidePreviousPopupOnShow = true, DelayedExecution = true });
                }
            }
        }

        /// <summary>
        /// Works like the DJ handler but hides a wider set of buttons, including plot upgrades,
        /// decorations, the menu and the AppOnBoard button. On end, the completion popup is shown
        /// even when zero coins were collected, and it reuses the MusicBoostComplete priority.
        /// </summary>
        public void TurntableBoostStatusChanged(bool status)
        {
            if (status)
            {
                // Main Page Buttons
                Containers.Add(
                    LayoutReferences.PlotUpgradesButton.ContainerPlotUpgrade,
                    LayoutReferences.ItemDecorationButton.ParentContainer,
                    LayoutReferences.GrowGoalsButton.ParentContainer,
                    LayoutReferences.MenuButton.gameObject,
                    LayoutReferences.FriendsButton.gameObject,
                    LayoutReferences.CropsButton.gameObject, // Work around for the jars button.
                    LayoutReferences.DailyRewardButton.gameObject,
                    LayoutReferences.TournamentButton.transform.parent.gameObject,
                    LayoutReferences.DestinationEventButton.transform.parent.gameObject,
                    LayoutReferences.DestinationEventDealsButton.transform.parent.gameObject);

                // Deals
                Containers.Add(LayoutReferences.HarvestTrigger);
                Containers.Add(
                    LayoutReferences.GemsInventory.Container,
                    LayoutReferences.CashInventory.Container,
                    LayoutReferences.GoldBarsInventory.Container,
                    LayoutReferences.FirstPurchase2xSaleContainer,
                    LayoutReferences.SpecialOfferContainer,
                    LayoutReferences.FreeGemsButtonController.GameInterfaceComponent,
                    LayoutReferences.SubscriptionContainer.GameInterfaceComponent,
                    LayoutReferences.IdleIncomeController.GameInterfaceComponent,
                    LayoutReferences.AdminGiftController.GameInterfaceComponent,
                    LayoutReferences.NewsletterController.GameInterfaceComponent);

                if (LayoutReferences.ApponBoardButton != null) Containers.Add(LayoutReferences.ApponBoardButton.gameObject);

                if (LayoutReferences.GiftingTrigger != null) Containers.Add(LayoutReferences.GiftingTrigger);

                if (CurrentLocationState.GetBoost(BoostTypes.Lights).IsActive)
                {
                    Containers.Add(LayoutReferences.LightBoostTrigger);
                }
                else
                {
                    Containers.Add(ControllerSettings.LightBoostComponent.gameObject);
                }

                PlayerStateManager.CoinsCollectedInLastTurntableBoost = 0;
            }
            else
            {
                Containers.Release();

                ControllerSettings.PopupManager.TurntableCompletePopup.CoinsCollected = PlayerStateManager.CoinsCollectedInLastTurntableBoost;
                ControllerSettings.PopupManager.TurntableCompletePopup.Show(new PopupTrigger()
                { Priority = PopupTrigger.Priorities.MusicBoostComplete, HidePreviousPopupOnShow = true, DelayedExecution = true });
            }
        }

        /// <summary>
        /// On resume (pauseStatus false), daily rewards are re-initialized.
        /// </summary>
        public void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == false)
            {
                DailyRewardManager.Initialize();
            }
        }

        protected void RefreshFriends()
        {
            StartCoroutine(RefreshFriendsAsync());
        }

        /// <summary>
        /// Loops for as long as the coroutine lives. The delay is read from settings on each pass,
        /// so a changed FriendsSyncDelay applies from the next cycle.
        /// </summary>
        protected IEnumerator RefreshFriendsAsync()
        {
            while (true)
            {
                yield return new WaitForSeconds(GameSettingsManager.CurrentLocationDefaults.FriendsSyncDelay);
                
                // Checks for null references so coroutine will live until object is destroyed.
                if (LocationManager != null && !LocationManager.IsVisiting && PlayerStateManager != null && PlayerStateManager.FriendsState != null)
                {
                    PlayerStateManager.FriendsState.Refresh(null, null, false);
                }
            }
        }

        /// <summary>
        /// Subscription to save conflicts. The second field holds the pending wait for the Gameplay
        /// interface.
        /// </summary>
        protected IDisposable ConflictPrimaryDisposable;
        protected IDisposable ConflictSecondDisposable;
        /// <summary>
        /// Each non-null conflict cancels any earlier pending wait and then waits for the first
        /// Gameplay value from GameInterface. That value shows the conflict popup for the latest
        /// conflict. FirstOrDefault ends that inner stream after the first match, and
        /// TakeUntilDisable ends both streams when the GameObject is disabled.
        /// </summary>
        protected void SubscribeForConflictStates()
        {
            ConflictPrimaryDisposable.SafeDispose();
            ConflictSecondDisposable.SafeDispose();

            ConflictPrimaryDisposable = PlayerStateManager.PlayerStateSaveManager.Conflict
                .TakeUntilDisable(gameObject)
                .Where(x => x != null)
                .Subscribe(State =>
                {
                    ConflictSecondDisposable.SafeDispose();

                    ConflictSecondDisposable = GameInterface
                        .TakeUntilDisable(gameObject)
                        .FirstOrDefault(x => x == GameInterfaceType.Gameplay)
                        .Subscribe(_ =>
                        {
                            ControllerSettings.PopupManager.CloudConflictPopup.Show(State);

                        }).AddTo(this);

                }).AddTo(this);
        }

        #endregion


        #region Injection

        /// <summary>
        /// Called by Zenject. The DiContainer stored here backs every lazily created component in
        /// this class, so those properties work only after injection.
        /// </summary>
        [Inject]
        public void Construct(
            Sale2xFirstPurchaseManager sale2xManager,
            ItemDecorationManager itemDecorationManager, 
            SpecialOffersManager specialOffersManager, 
            AchievementManager achievementManager, 
            GameEventManager gameEventManager,
            GrowGoalManager growGoalManager, 
            FacebookManager facebookManager, 
            SoundManager soundManager,
            DiContainer diContainer, 
            IAPManager iapManager)
        {
            this.DiContainer = diContainer;

            FacebookManager = facebookManager;
               
            SoundManager = soundManager;

            IAPManager = iapManager;

            SpecialOffersManager = specialOffersManager;
            Sale2xFirstPurchaseManager = sale2xManager;

            GameEventManager = gameEventManager;
            AchievementManager = achievementManager;

            ItemDecorationManager = itemDecorationManager;

            GrowGoalManager = growGoalManager;
        }

        public override void Awake()
        {
            GameScene.Instance = this;
            base.Awake();
        }

        void Start()
        {
            // Raises the game-scene-loaded event once Start runs, which Unity calls after Awake
            // and the first OnEnable.
            GameEventManager.Trigger_GameSceneLoaded();
        }

        #endregion
    }
}
