/*
 * Shows or hides a menu button that opens an ad-based bonus popup. The decision uses location
 * settings, the player's harvest progress, the remaining boost time, the ad provider's daily cap
 * and periodic ad checks. OnEnable reads the injected managers, so Construct must have run first.
 * OnEnable either deactivates the whole object or subscribes to the cap and boost-timer streams
 * and starts the polling coroutines. Every path ends in ControlButtonVisibility, which also plays
 * a one-time tip animation that is remembered in PlayerPrefs.
 */
using DG.Tweening;
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Monetization;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Sound;
using MelleVel.Location;
using System;
using System.Collections;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.State.Elements;

namespace MelleVel.Scenes.Game.Menu
{
    /// <summary>
    /// This class should not be extending BaseScene
    /// </summary>
    public class AppOnboardButtonController : MonoBehaviour
    {
        public Button AppOnboardButton;
        public TextMeshProUGUI CurrentTimerText;
        public OpacityContainer TipContainer;

        /// <summary>
        /// Holds the result of the last adapter poll. It stays false until the first CheckForAd and
        /// is not refreshed while the daily cap is reached.
        /// </summary>
        protected bool AdAvailable;

        protected const float StartupDelay = 30f;    // Do not ask the network for an ad for 30 seconds.
        protected const float TimeRepeated = 15; // then, ask for an ad every 15 seconds.

        /// <summary>
        /// Defaults to false, so the button stays hidden until CheckToShow has been called.
        /// </summary>
        protected bool BaseVisibility;  // Control visibility based on location level and no of harvests

        protected GameScene GameScene;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected AdsManager AdsManager;
        protected SoundManager SoundManager;
        protected LocationManager LocationManager;

        public bool TipShown
        {
            // Stored as 1 or 0 in PlayerPrefs, so the flag persists across sessions; a missing key
            // reads as false.
            get => PlayerPrefs.GetInt("AppOnboard_TipShown", 0) == 1;
            set => PlayerPrefs.SetInt("AppOnboard_TipShown", value ? 1 : 0);
        }

        public void OnEnable()
        {
            if (!GameSettingsManager.CurrentLocationDefaults.AppOnboardEnabled || AdsManager.ApponBoardAdapter == null || LocationManager.IsVisiting || !AdsManager.ApponBoardAdapter.SupportedPlacements.Contains(AdPlacement.IAP))
            {
                gameObject.SetActive(false);
                return;
            }

            // TakeUntilDisable ends both subscriptions on disable, so re-enabling subscribes fresh
            // instead of stacking handlers.
            AdsManager.ApponBoardAdapter.DailyLimitReached.TakeUntilDisable(gameObject).Subscribe(OnDailyLimitStatusChanged).AddTo(this);
            CurrentLocationState.GetBoost(BoostTypes.AppOnboard).TimeLeftReactive.TakeUntilDisable(gameObject).SampleAsTimer().Subscribe(OnSecondsLeftChanged).AddTo(this);

            StartCoroutine(OnEnableAsync());
        }

        protected IEnumerator OnEnableAsync()
        {
            // Check for ad availability 30 seconds from when we started.
            var CallAfterTime = StartupDelay - Time.realtimeSinceStartup;
            yield return new WaitForSeconds(CallAfterTime > 0 ? CallAfterTime : 0);

            // After 30 seconds, check for ad availability every 15 seconds.
            CheckForAd();
            // The polling loop never exits on its own; Unity stops it when this object is
            // deactivated.
            StartCoroutine(CheckForAdAsync());
        }

        protected IEnumerator CheckForAdAsync()
        {
            // Check for ad availability every `TimeRepeated` seconds.
            while (true)
            {
                yield return new WaitForSeconds(TimeRepeated);
                CheckForAd();
            }
        }

        protected void CheckForAd()
        {
            // While capped, the adapter is not queried and the old AdAvailable is kept; the ad
            // branch in ControlButtonVisibility is blocked by the cap anyway.
            var Capped = AdsManager.ApponBoardAdapter.DailyLimitReached.Value;
            if (!Capped)
            {
                AdAvailable = AdsManager.ApponBoardAdapter.AdAvailable(AdPlacement.IAP);
                ControlButtonVisibility();
            }
        }

        public void OnClick()
        {
            // Show the popup to get the bonus
            GameScene.ControllerSettings.PopupManager.AppOnboardMultiplier.Show();
        }

        /// <summary>
        /// The new value is ignored; any emission just re-evaluates visibility.
        /// </summary>
        protected void OnDailyLimitStatusChanged(bool changed)
        {
            ControlButtonVisibility();
        }

        protected void OnSecondsLeftChanged(double SecondsLeft)
        {
            CurrentTimerText.SetLocalText(TimeSpan.FromSeconds(SecondsLeft).ToReadableHoursMaxString());
            ControlButtonVisibility();
        }

        protected void ControlButtonVisibility()
        {
            var TimeLeft = CurrentLocationState.GetBoost(BoostTypes.AppOnboard).TimeLeft();
            var Capped = AdsManager.ApponBoardAdapter.DailyLimitReached.Value;
            // Example: BaseVisibility true, TimeLeft 0, AdAvailable true, not capped gives shown;
            // once capped it stays visible only while boost time remains. BaseVisibility false
            // hides it regardless.
            var ShowButton = BaseVisibility && (TimeLeft > 0 || AdAvailable && !Capped);
            AppOnboardButton.gameObject.SetActive(ShowButton);

            if (ShowButton && !TipShown && TipContainer != null)
            {
                // The flag is set before the animation starts, so the tip plays only once ever,
                // even if the animation is cut short.
                TipShown = true;
                TipContainer.Initialize();
                TipContainer.SetOpacity = 0f;
                TipContainer.gameObject.SetActive(true);

                // Fades in over 0.3 s, holds for 2 s, fades out over 0.3 s, then deactivates: 2.6
                // s in total.
                DOTween.Sequence().Append(TipContainer.DOOpacity(1.0f, 0.3f)).AppendInterval(2f).Append(TipContainer.DOOpacity(0,0.3f)).AppendCallback(() =>
                {
                    // AppOnBoardButton once tried turned null at this point and could not highlight this when entered appOnboard popup - like this condition in attemped fixing that
                    if(TipContainer != null) { TipContainer.gameObject.SetActive(false); }
                }).Play();
            }
        }

        public void CheckToShow()
        {
            // Harvest count > than setting OR (harvest count == setting AND PLot in use count >= setting) -> cause there's a delay in harvest count state
            BaseVisibility = (PlayerStateManager.State.Season > GameSettingsManager.CurrentLocationDefaults.MinNoOfHarvestForApponBoard) ||
                                     (PlayerStateManager.State.Season == GameSettingsManager.CurrentLocationDefaults.MinNoOfHarvestForApponBoard &&
                                     !(PlayerStateManager.State.PlotsInUseCount < GameSettingsManager.Setting.Defaults.PlotsInUseForApponBoard));
            ControlButtonVisibility();
        }

        /// <summary>
        /// Looked up on every access, so it follows the player's current location.
        /// </summary>
        protected GrowLocationState CurrentLocationState => PlayerStateManager.CurrentLocationState;

        [Inject]
        public void Construct(GameScene gameScene, GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AdsManager adsManager, SoundManager soundManager, LocationManager locationManager)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            AdsManager = adsManager;
            SoundManager = soundManager;
            GameScene = gameScene;
            LocationManager = locationManager;
        }
    }
}
