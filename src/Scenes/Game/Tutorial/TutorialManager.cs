using System.Linq;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Popups.Welcome;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Tutorial
{
    /// <summary>
    /// Drives the first-session tutorial. The current step lives in the player state
    /// (PlayerState.TutorialStep); each step is a goal on the home location that, once reached,
    /// moves the tutorial to the next step, until Completed. Skipping, after confirmation, jumps
    /// straight to Completed. The goals' amounts come from the settings' defaults (tutorialWater,
    /// tutorialCoins1-4).
    /// </summary>
    public class TutorialManager : MonoBehaviour
    {
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected AssetResources AssetResources;
        protected GameScene GameScene;

        protected bool IsInitialized;

        protected PlayerState State => PlayerStateManager.State;

        protected DefaultSettings Defaults => GameSettingsManager.DefaultLocationDefaults;

        public TutorialSteps CurrentStep => State.TutorialStep.Value;

        /// <summary>
        /// The tutorial runs only on the home location; PlayerState is the only location state
        /// that reports an active tutorial.
        /// </summary>
        public bool IsRunning => IsInitialized && PlayerStateManager.IsStateLoaded && PlayerStateManager.CurrentLocationState.IsTutorialActive && CurrentStep < TutorialSteps.Completed;

        public void Initialize()
        {
            IsInitialized = true;

            if (!IsRunning)
                return;

            if (CurrentStep == TutorialSteps.Show_WelcomePopup)
            {
                AnalyticsManager.OnTutorialStarted();
                ShowWelcomePopup();
            }
        }

        public void Update()
        {
            if (!IsRunning)
                return;

            var Step = CurrentStep;
            if (IsStepReached(Step))
            {
                CompleteStep(Step);
            }
        }

        /// <summary>
        /// Asks first when the skip popup is available; without it the tutorial is skipped at once.
        /// </summary>
        public void SkipTutorialClicked()
        {
            if (!IsRunning)
                return;

            var SkipTutorialPopup = GameScene.ControllerSettings.PopupManager.SkipTutorialPopup;
            if (SkipTutorialPopup != null)
                SkipTutorialPopup.Show(SkipTutorial);
            else
                SkipTutorial();
        }

        protected void SkipTutorial()
        {
            if (!IsRunning)
                return;

            AnalyticsManager.OnTutorialStep(CurrentStep, "Skipped");
            SetStep(TutorialSteps.Completed);
        }

        /// <summary>
        /// The welcome step ends when the player closes the welcome popup; the popup hiding itself
        /// for the sign-in popup does not count.
        /// </summary>
        protected void ShowWelcomePopup()
        {
            var WelcomePopup = GameScene.ControllerSettings.PopupManager.WelcomePopup;
            if (WelcomePopup == null)
            {
                CompleteStep(TutorialSteps.Show_WelcomePopup);
                return;
            }

            WelcomePopup.SetManualHideCallBack<WelcomePopup>(Popup =>
            {
                Popup.ManualHideCallBack = null;
                CompleteStep(TutorialSteps.Show_WelcomePopup);
            }).Show(true);
        }

        /// <summary>
        /// Whether the goal of the step is met in the home location's state.
        /// </summary>
        protected bool IsStepReached(TutorialSteps Step)
        {
            switch (Step)
            {
                case TutorialSteps.Unlock_FirstPlot:
                    return IsPlotInUse(0);
                case TutorialSteps.Collect_16Coins:
                    return State.Money.Value >= Defaults.tutorialCoins1;
                case TutorialSteps.Water_FirstPlot_5Times:
                    return FirstPlotLevelsGained() >= Defaults.tutorialWater;
                case TutorialSteps.Unlock_SecondPlot:
                    return IsPlotInUse(1);
                case TutorialSteps.Collect_1200_Coins:
                    return State.Money.Value >= Defaults.tutorialCoins2;
                case TutorialSteps.Automate_FirstPlot:
                    return IsPlotInUse(0) && State.Plots.GetByIndex(0).AutoProduce;
                case TutorialSteps.Turn_On_Lights:
                    return State.GetBoost(BoostTypes.Lights).IsActive;
                case TutorialSteps.Collect_100K_Coins:
                    return State.Money.Value >= Defaults.tutorialCoins3;
                case TutorialSteps.Turn_On_Music:
                    return State.GetBoost(BoostTypes.Music).IsActive;
                case TutorialSteps.Collect_21M_Coins:
                    return State.Money.Value >= Defaults.tutorialCoins4;
                case TutorialSteps.Show_Harvest_Toast:
                    // The toast itself is the step: it points the player to the harvest.
                    GameScene.ShowLevelUpToast(AssetResources.GetIcon(RewardType.Cash, false), (LocalizedTextParameters)"[#Tutorial.HarvestToast]");
                    return true;
                default:
                    // Show_WelcomePopup waits for the popup to close.
                    return false;
            }
        }

        protected bool IsPlotInUse(int Index)
        {
            var Plot = State.Plots.GetByIndex(Index);
            return Plot != null && Plot.IsUnlockedAndAssigned();
        }

        protected int FirstPlotLevelsGained()
        {
            if (!IsPlotInUse(0))
                return 0;

            var Business = State.Plots.GetByIndex(0).PlotBusinessState;
            return Business.Level.Value - Business.MilestoneSettingCollection.First().Level;
        }

        /// <summary>
        /// Moves on only from the step the player is on, so a late callback can't skip ahead.
        /// </summary>
        protected void CompleteStep(TutorialSteps Step)
        {
            if (CurrentStep != Step || Step >= TutorialSteps.Completed)
                return;

            AnalyticsManager.OnTutorialStep(Step, "Completed");
            SetStep((TutorialSteps)((int)Step + 1));
        }

        protected void SetStep(TutorialSteps Step)
        {
            State.TutorialStep.Value = Step;

            if (Step == TutorialSteps.Completed)
            {
                AnalyticsManager.OnTutorialFinished();
            }
        }

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, AssetResources assetResources, GameScene gameScene)
        {
            this.GameSettingsManager = gameSettingsManager;
            this.PlayerStateManager = playerStateManager;
            this.AnalyticsManager = analyticsManager;
            this.AssetResources = assetResources;
            this.GameScene = gameScene;
        }
    }
}
