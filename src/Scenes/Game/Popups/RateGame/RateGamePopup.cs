/*
 * Decides when to ask the player to rate the game and records each prompt in PlayerPrefs.
 * ShowIfAvailable runs a chain of guards covering visiting, interface mode, prior rating, time
 * since the last prompt, prompt count, touch idle time, other open popups, plots in use and the
 * music boost. Only if every guard passes does it store the time and count and then show. The two
 * buttons hide the popup and open URLs taken from the global settings. The popup manager and touch
 * controller are reached through the injected GameScene, so Construct must run before any check.
 */
using MelleVel.Base;
using MelleVel.GameTime;
using MelleVel.Location;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.RateGame
{
    public class RateGamePopup : MelleVel.Base.BasePopup
    {
        #region Fields

        public bool Verbose = false;

        protected GameSettingsManager GameSettingsManager;
        protected GameScene GameScene;
        protected PlayerStateManager PlayerStateManager;
        protected LocationManager LocationManager;
        private GamePopupManager GamePopupManager => this.GameScene.ControllerSettings.PopupManager;
        private TouchController TouchController => this.GameScene.ControllerSettings.TouchController;

        #endregion Fields

        #region PlayerPrefs

        /// <summary>
        /// Stored as the string "yes" or "no"; any other stored value reads as false.
        /// </summary>
        public bool HasRatedGame
        {
            get => PlayerPrefs.GetString("HasRatedGame", "no") == "yes";
            set => PlayerPrefs.SetString("HasRatedGame", value ? "yes" : "no");
        }

        public int RateGamePromptsCount
        {
            get => PlayerPrefs.GetInt("RateGamePrompts", 0);
            set => PlayerPrefs.SetInt("RateGamePrompts", value);
        }

        /// <summary>
        /// Stored through a float and read back with a cast to long, which drops any fractional
        /// part.
        /// </summary>
        public long TimeLastRatePrompt
        {
            get => (long)PlayerPrefs.GetFloat("TimeLastRatePrompt", 0);
            set => PlayerPrefs.SetFloat("TimeLastRatePrompt", value);
        }

        #endregion PlayerPrefs

        #region Settings

        /// <summary>
        /// All four thresholds are read from the global game defaults on each access.
        /// </summary>
        public int RateGamePromptsLimit => this.GameSettingsManager.Setting.Defaults.RateGamePromptsLimit;

        public int RateGamePromptInterval => this.GameSettingsManager.Setting.Defaults.RateGamePromptInterval;

        public int RateGamePromptAfterPlot => this.GameSettingsManager.Setting.Defaults.RateGamePromptAfterPlot;

        public int RateGamePromptIdleTime => this.GameSettingsManager.Setting.Defaults.RateGamePromptIdleTime;

        #endregion Settings

        #region Public Methods

        /// <summary>
        /// Each failed guard returns without touching the stored time or count, so a blocked
        /// attempt does not use up a prompt.
        /// </summary>
        public void ShowIfAvailable()
        {
            if (this.Verbose) { }

            // No prompt while the player is visiting another location.
            if (this.LocationManager.IsVisiting)
            {
                if (this.Verbose) { }

                return;
            }

            // GameInterface is nullable; null or any mode other than Gameplay blocks the prompt.
            if (this.GameScene.GameInterface == null || this.GameScene.GameInterface.Value != GameInterfaceType.Gameplay)
            {
                if (this.Verbose) { }

                return;
            }

            if (this.HasRatedGame)
            {
                if (this.Verbose) { }

                return;
            }

            // Elapsed time since the last prompt, in whatever units TimeManager uses, compared
            // against the configured interval.
            var oTimeSinceRatePrompt = TimeManager.TimeSince(this.TimeLastRatePrompt);

            if (oTimeSinceRatePrompt < this.RateGamePromptInterval)
            {
                if (this.Verbose) { }

                return;
            }

            // With a limit of 3, the third prompt raises the count to 3, and every later call
            // stops here.
            if (this.RateGamePromptsCount >= this.RateGamePromptsLimit)
            {
                if (this.Verbose) { }

                return;
            }

            // The player must have been idle for at least the configured time since their last
            // touch.
            if (this.TouchController.TimeSinceLastInteraction < this.RateGamePromptIdleTime)
            {
                if (this.Verbose) { }

                return;
            }

            // Never stacks on top of another visible popup.
            if (this.GamePopupManager.IsVisible)
            {
                if (this.Verbose) { }

                return;
            }

            // Waits until the player has at least the configured number of plots in use.
            if (this.PlayerStateManager.State.PlotsInUseCount < this.RateGamePromptAfterPlot)
            {
                if (this.Verbose) { }

                return;
            }

            // Skipped while the music boost is active in the current location.
            if (this.PlayerStateManager.CurrentLocationState.GetBoost(BoostTypes.Music).IsActive)
            {
                if (this.Verbose) { }

                return;
            }

            // Recorded before Show, so the interval and limit count this prompt from now on.
            this.TimeLastRatePrompt = TimeManager.Time;
            this.RateGamePromptsCount += 1;

            this.Show();
        }

        /// <summary>
        /// Hides first, then opens the bug report URL from the settings.
        /// </summary>
        public void Bugs_Button_Click()
        {
            this.ManualHide();

            this.GameSettingsManager.OpenURL(this.GameSettingsManager.Setting.Defaults.RateGameBugsUrl);
        }

        /// <summary>
        /// Opens the rating URL held under the Android key in the settings.
        /// </summary>
        public void Rate_Game_Button_Click()
        {
            this.ManualHide();

            this.GameSettingsManager.OpenURL(this.GameSettingsManager.Setting.Defaults.RateGameAndroidUrl);
        }

        #endregion Public Methods

        #region Zenject

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameScene gameScene, GameSettingsManager gameSettingsManager, LocationManager locationManager)
        {
            this.PlayerStateManager = playerStateManager;
            this.GameScene = gameScene;
            this.GameSettingsManager = gameSettingsManager;
            this.LocationManager = locationManager;
        }

        #endregion Zenject
    }
}
