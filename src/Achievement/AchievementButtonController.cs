using MelleVel.Scenes.Game;
using UnityEngine;
using Zenject;

namespace MelleVel.Achievement
{
    /// <summary>
    /// Menu button that opens the achievements popup; the menu creates it and shows it only while
    /// achievements are unlocked.
    /// </summary>
    public class AchievementButtonController : MonoBehaviour
    {
        protected GameScene GameScene;

        [Inject]
        public void Construct(GameScene gameScene)
        {
            GameScene = gameScene;
        }

        public void OnClick()
        {
            GameScene.ControllerSettings.PopupManager.AchievementsPopup.Show();
        }
    }
}
