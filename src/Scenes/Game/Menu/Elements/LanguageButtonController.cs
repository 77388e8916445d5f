/*
 * Menu button that opens the change-language popup through the game scene's popup manager when
 * clicked; its references come from Zenject injection.
 */
using MelleVel.Localization;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Menu.Elements
{
    public class LanguageButtonController : MonoBehaviour {
        protected GameScene GameScene;

        protected LocalizationManager LocalizationManager;

        public void OnClicked() {
            GameScene.ControllerSettings.PopupManager.ChangeLanguagePopup.Show();
        }

        /// <summary>
        /// Zenject calls this when the component is injected, so OnClicked depends on it having run
        /// first; otherwise GameScene is null.
        /// </summary>
        [Inject]
        public void Construct(LocalizationManager localizationManager, GameScene gameScene) {
            LocalizationManager = localizationManager;
            GameScene = gameScene;
        }
    }
}
