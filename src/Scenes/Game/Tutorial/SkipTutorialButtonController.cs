/*
 * Forwards a skip-tutorial button click to the scene's TutorialManager, doing nothing if the scene
 * was not injected or has no tutorial manager.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Tutorial
{
    public class SkipTutorialButtonController : MonoBehaviour
    {
        protected GameScene GameScene;

        public void OnClicked()
        {
            if (GameScene != null && GameScene.ControllerSettings.TutorialManager != null)
            {
                GameScene.ControllerSettings.TutorialManager.SkipTutorialClicked();
            }
        }

        [Inject]
        public void Construct(GameScene gameScene)
        {
            GameScene = gameScene;
        }
    }
}
