using DG.Tweening;
using MelleVel.Common;
using MelleVel.State;
using MelleVel.State.Elements;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;
using MelleVel.Settings;
using MelleVel.Common.Elements.UI.Inventory;
using MelleVel.Scenes.Game.Elements.Watering;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Extensions;

namespace MelleVel.Scenes.Game.Elements
{
    /// <summary>
    /// Describes one watering mode: Type chooses the pricing rule, Levels is used only by Times,
    /// and Caption is the localization key shown on the mode button.
    /// </summary>
    public class WateringModeStruct
    {
        public WateringModeType Type;
        public int Levels;
        public string Caption;
    }

    /// <summary>
    /// Controls the watering mode used to price plot upgrades and shows profit per second and a
    /// one-time tip. The mode index is static, so it is shared by every instance and kept across
    /// enables. GetNextLevelUpgradePrice prices one level in Times mode, or up to the next
    /// milestone in Max mode, limited by money. Changing the mode makes every plot recompute; in
    /// Max mode during Planting, so does each money change. The mode button is shown only after the
    /// tip has been shown, and the tip appears once, after a season or tutorial threshold.
    /// </summary>
    public class WateringModeSlideComponent : MonoBehaviour
    {
        public OpacityContainer WaterTipContainer;
        public TextMeshProUGUI ProfitPerSecond;

        protected LocalizedTextParameters mProfitPerSecondSlideText;

        protected PlayerStateManager PlayerStateManager;
        protected GameScene GameScene;
        protected GameSettingsManager GameSettingsManager;
        protected LocalizationManager LocalizationManager;
        /// <summary>
        /// The order of the cycle: OnWaterModeChanged steps 0 → 1 → 0.
        /// </summary>
        protected WateringModeStruct[] WaterModes = new WateringModeStruct[]
        {
            new WateringModeStruct() { Levels = 1, Type = WateringModeType.Times, Caption = "[#Interface.Watering.Modes.1]" },
            new WateringModeStruct() { Type = WateringModeType.Max, Caption = "[#Interface.Watering.Modes.Max]" }
        };

        public bool WateringTipShown
        {
            get
            {
                // Stored in PlayerPrefs, so it lasts across sessions; a missing key means the tip
                // has not been shown.
                return PlayerPrefs.GetInt("WateringTipShown", 0) == 1 ? true : false;
            }
            set
            {
                PlayerPrefs.SetInt("WateringTipShown", value ? 1 : 0);
            }
        }

        public WaterModeButton WaterModeButton { get { return GameScene.ControllerSettings.WaterModeButton; } }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameScene gameScene, GameSettingsManager gameSettingsManager,
            LocalizationManager localizationManager)
        {
            PlayerStateManager = playerStateManager;
            GameScene = gameScene;
            GameSettingsManager = gameSettingsManager;
            LocalizationManager = localizationManager;
        }

        public void OnEnable()
        {
            System.Version revisedMaxVersion = GameSettingsManager.Setting.Defaults.MaxOptionRevisedTutorial.TryParseVersion();
            bool currentFlow = false;
            UpdateProfitPerSecond();
            UpdateHudLayout(ActiveWaterModeIndex);
            CurrentLocationState.Money.TakeUntilDisable(gameObject).Subscribe(OnMoneyChanged).AddTo(this);
            // Players whose start version is at or above the revised version use the season rule;
            // all others, including a null version on either side, use the tutorial-step rule.
            if (PlayerStateManager.StartVersion != null
                && revisedMaxVersion != null &&
                PlayerStateManager.StartVersion >= revisedMaxVersion)
                currentFlow = false;
            else
            {
                currentFlow = true;
            }
            // The mode button is visible only once the tip has been shown, even before the
            // threshold check below.
            WaterModeButton.gameObject.SetActive(WateringTipShown);
            // For example, a player on the season rule needs Season ≥ MinNoOfHarvestForMaxWater,
            // and a player on the tutorial rule needs a tutorial step above 3.
            if ((PlayerStateManager.State.Season >= GameSettingsManager.Setting.Defaults.MinNoOfHarvestForMaxWater && !currentFlow) || ((int)PlayerStateManager.State.TutorialStep.Value > 3 && currentFlow))
            {
                if (!WateringTipShown)
                {
                    // The flag is written before the tip plays, so it shows at most once ever and
                    // the button appears together with it.
                    WateringTipShown = true;
                    WaterModeButton.gameObject.SetActive(WateringTipShown);

                    WaterTipContainer.Initialize();
                    WaterTipContainer.SetOpacity = 0;
                    WaterTipContainer.gameObject.SetActive(true);
                    // The tip fades in for 0.3 s, holds for 2 s and fades out for 0.3 s; the final
                    // check skips hiding if the container was destroyed in the meantime.
                    DOTween.Sequence().Append(WaterTipContainer.DOOpacity(1, 0.3f))
                        .AppendInterval(2)
                        .Append(WaterTipContainer.DOOpacity(0, 0.3f))
                        .AppendCallback(() =>
                        {
                            if (WaterTipContainer != null)
                                WaterTipContainer.gameObject.SetActive(false);
                        }).Play();
                }
            }
        }

        protected void UpdateHudLayout(int Index)
        {
            if(WaterModeButton != null)
            {
                // Index must lie within WaterModes.
                WaterModeButton.Label.SetLocalText(WaterModes[Index].Caption);
            }
        }

        public void RefreshProfitPerSecond(Currency Amount)
        {

            // Updates are ignored while inactive, because OnEnable reads the current value again
            // anyway.
            if (gameObject.activeInHierarchy)
            {
                UpdateProfitPerSecond(Amount);
            }
        }

        public LocalizedTextParameters ProfitPerSecondSlideText
        {
            get
            {
                // Built once from the key and reused, so each update only replaces the "profit"
                // parameter on the same object.
                if(mProfitPerSecondSlideText == null)
                    mProfitPerSecondSlideText = "[#Interface.Watering.Slide.ProfitPerSecond]";

                return mProfitPerSecondSlideText;
            }
        }

        protected void UpdateProfitPerSecond(Currency Amount)
        {
            ProfitPerSecondSlideText.SetParameter("profit", Amount.ToString(true));
            ProfitPerSecond.SetLocalText(ProfitPerSecondSlideText);
        }

        protected void UpdateProfitPerSecond()
        {
            UpdateProfitPerSecond(CurrentLocationState.ProfitPerSecond);
        }

        /// <summary>
        /// Static, so every instance shares one mode and the choice survives disabling the
        /// component.
        /// </summary>
        protected static int ActiveWaterModeIndex = 0;

        public void OnWaterModeChanged()
        {
            ActiveWaterModeIndex++;

            // Wraparound: with two modes, index 1 goes to 2 and is reset to 0.
            if (ActiveWaterModeIndex >= WaterModes.Length)
                ActiveWaterModeIndex = 0;

            UpdateHudLayout(ActiveWaterModeIndex);
            // Plots recompute their upgrade display under the new mode.
            RefreshPlots();
        }

        protected void RefreshPlots()
        {
            for (var PlotIndex = 0; PlotIndex < GameScene.Plots.Length; PlotIndex++)
            {
                GameScene.Plots[PlotIndex].CheckUpgradePanelDisabled();
                // Only plots that have a business get a level refresh; the others only recheck
                // their upgrade panel.
                if (GameScene.Plots[PlotIndex].PlotState.PlotBusinessState != null)
                    GameScene.Plots[PlotIndex].OnBusinessLevelChanged(GameScene.Plots[PlotIndex].PlotState.PlotBusinessState.Level.Value);
            }
        }

        public void OnMoneyChanged(Currency Money)
        {
            // Only the Max price depends on money, so plots are recomputed on money changes only
            // in Max mode and only during Planting.
            if (GameScene.GameInterface.Value == GameInterfaceType.Planting
                && WaterModes[ActiveWaterModeIndex].Type == WateringModeType.Max)
            {
                RefreshPlots();
            }
        }

        public PlotBusinessUpgradableResponse GetNextLevelUpgradePrice(PlotBusinessState plotBusinessState)
        {
            // This zero response is returned when the active type matches neither branch.
            PlotBusinessUpgradableResponse Response = new PlotBusinessUpgradableResponse()
            {
                Amount = 0,
                Levels = 0
            };

            if (WaterModes[ActiveWaterModeIndex].Type == WateringModeType.Times)
            {
                // Times mode
                Response = plotBusinessState.GetLevelsUpgradePrice(WaterModes[ActiveWaterModeIndex].Levels);
            }
            else if (WaterModes[ActiveWaterModeIndex].Type == WateringModeType.Max)
            {
                // Max mode
                var NextMilestone = plotBusinessState.GetNextMilestone();

                // With no next milestone, a max-level response with a zero amount is returned.
                if (NextMilestone == null)
                    return new PlotBusinessUpgradableResponse() { MaxLevelReached = true, Amount = 0, MaxLevelsProcessor = false, Levels = 0 };

                // For example, at level 23 with the next milestone at 25, the difference is 2. If
                // two levels cost no more than the money, the response is returned with
                // MaxLevelsProcessor set; otherwise GetMaxUpgradePrice finds how many of those 2
                // levels the money covers.
                var MilestoneLevelDifference = NextMilestone.Level - plotBusinessState.Level.Value;
                Response = plotBusinessState.GetLevelsUpgradePrice(MilestoneLevelDifference);
                if (Response.Amount <= CurrentLocationState.Money.Value)
                {
                    Response.MaxLevelsProcessor = true;
                    return Response;
                }
                Response = plotBusinessState.GetMaxUpgradePrice(CurrentLocationState.Money.Value, MilestoneLevelDifference);
            }

            return Response;
        }

        protected LocationGameSettings CurrentLocationSetting { get { return GameSettingsManager.CurrentLocationSettings; } }
        protected GrowLocationState CurrentLocationState { get { return PlayerStateManager.CurrentLocationState; } }
    }
}
