/*
 * Shows the level-up slide. It sets the gem reward text and the level name, plays a sound, grants
 * the level-up gems and animates three gems flying from the gem icon. When the slide finishes,
 * CompleteCallBack runs once and is cleared. Dependencies arrive through Construct.
 */
using MelleVel.Localization;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.Sound;
using MelleVel.State;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.Settings;
using MelleVel.Settings.Elements;

namespace MelleVel.Scenes.Game.LevelUpToast
{
    public class LevelUpToastManager : BaseGameSceneComponent
    {
        #region Settings
        /// <summary>
        /// Set by the caller before ShowXP. It is cleared after running, so each callback fires at
        /// most once.
        /// </summary>
        public Action CompleteCallBack;

        public SlideComponent Slide;

        public TextMeshProUGUI LevelText;

        public RectTransform BackgroundGlow;

        public RectTransform GemIcon;
        public TextMeshProUGUI GemCountText;

        #endregion

        #region Dependency Injection 

        private GameSettingsManager GameSettingsManager { get; set; }
        private PlayerStateManager PlayerStateManager { get; set; }
        private GameScene GameScene { get; set; }
        private SoundManager SoundManager { get; set; }

        #endregion

        #region Public Methods 

        /// <summary>
        /// Gems are granted as the slide starts, not when it completes. The level text uses a key
        /// built from the level number, so level 5 gives "[#Names.XP.5]".
        /// </summary>
        public void ShowXP(ExperienceSetting currentLevel)
        {
            GemCountText.SetLocalText(GameSettingsManager.Setting.Defaults.LevelUpGems.ToString());
            SoundManager.TriggerEvent("OnPlayerLevelUpSlide");

            Slide.Show(SlideCompleted);

            LevelText.SetLocalText("[#Names.XP." + currentLevel.Level.ToString() + "]");

            PlayerStateManager.AddGems(GameSettingsManager.Setting.Defaults.LevelUpGems,false,true);

            GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(new DooperParameters()
            {
                StartPosition = GemIcon.transform.position,
                ShowBefore = true,
                Count = 3
            });
        }

        /// <summary>
        /// Passed to Slide.Show as the completion handler. It does nothing when no callback is set.
        /// </summary>
        public void SlideCompleted()
        {
            if (CompleteCallBack != null)
            {
                CompleteCallBack();
                CompleteCallBack = null;
            }
        }

        #endregion


        #region Injection

        [Inject]
        public void Construct(GameScene gameScene, PlayerStateManager playerStateManager, SoundManager soundManager, GameSettingsManager gameSettingsManager)
        {
            this.GameScene = gameScene;
            PlayerStateManager = playerStateManager;
            SoundManager = soundManager;
            GameSettingsManager = gameSettingsManager;
        }
        #endregion
    }
}
