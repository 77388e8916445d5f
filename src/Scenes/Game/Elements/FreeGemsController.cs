/*
 * Shows or hides a free-gems button and opens the ads offer wall when it is clicked. The button
 * needs the main feature switch, a per-profile unlock flag and an available offer. It is checked
 * on enable and then every 10 seconds while enabled.
 */
using MelleVel.Extensions;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.State;
using System;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Elements
{
    public class FreeGemsController : MonoBehaviour
    {
        public GameObject FreeGemsButton;

        public GameInterfaceBasedVisibility GameInterfaceComponent;

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected AdsManager AdsManager;
        protected GameScene GameScene;

        /// <summary>
        /// Has the current profile unlocked the Free Gems Button.
        /// </summary>
        protected bool FreeGemsStatus
        {
            get
            {
                if (!GameSettingsManager.Setting.Defaults.FreeGemsEnableMain)
                {
                    return false;
                }

                // The unlock flag is set once PlotsInUseCount reaches FreeGemsEnablePlot (for
                // example, 3 plots in use with a threshold of 3) and is never cleared here, so it
                // stays set even if plots are freed later. The main switch still overrides it.
                if (!PlayerStateManager.State.FreeGemsButtonStatus)
                {
                    PlayerStateManager.State.FreeGemsButtonStatus = 
                        GameSettingsManager.Setting.Defaults.FreeGemsEnablePlot <= 
                            PlayerStateManager.State.PlotsInUseCount;
                }

                return PlayerStateManager.State.FreeGemsButtonStatus;
            }
        }

        public void OnEnable()
        {
            Refresh();
            // Checks every 10 seconds while enabled; the repeat ends when this object is disabled.
            Observable.Repeat(Observable.Timer(TimeSpan.FromSeconds(10))).TakeUntilDisable(gameObject).Subscribe(_ =>
            {
                Refresh();
            }).AddTo(this);
        }

        protected void Refresh()
        {
            FreeGemsButton.SetActiveOptimized(FreeGemsStatus && AdsManager.OfferAvailable());
        }

        /// <summary>
        /// If PromptIfOffline returns true, the click ends without opening anything. If the offer
        /// wall cannot be shown, the video error popup appears instead.
        /// </summary>
        public void FreeGemsClicked()
        {
            if (PlayerStateManager.PromptIfOffline()) {
                return;
            }

            var Result = AdsManager.ShowOfferWall();
            if (!Result)
            {
                GameScene.ControllerSettings.PopupManager.ShowVideoError(true);
            }
        }

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AdsManager adsManager, GameScene gameScene)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            AdsManager = adsManager;
            GameScene = gameScene;
        }
    }
}
