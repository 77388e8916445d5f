using MelleVel.Extensions;
using MelleVel.Scenes.Game;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.DailyRewards {
    /// <summary>
    /// HUD button of the daily rewards. DailyRewardManager.CheckToShow shows or hides its object;
    /// the badge follows the manager's notification status, and a tap opens the daily reward popup.
    /// </summary>
    public class DailyRewardButtonController : MonoBehaviour {
        public GameObject NotificationBadge;

        protected GameScene GameScene;

        [Inject]
        public void Construct(GameScene gameScene) {
            GameScene = gameScene;
        }

        public void OnEnable() {
            // The subscription ends on disable, so each enable keeps exactly one.
            GameScene.DailyRewardManager.NotificationStatus.TakeUntilDisable(gameObject).Subscribe(OnNotificationStatusChanged).AddTo(this);
        }

        protected void OnNotificationStatusChanged(bool Status) {
            NotificationBadge.SetActiveOptimized(Status);
        }

        /// <summary>
        /// The popup manager checks the online state and picks the event's popup while visiting an
        /// event.
        /// </summary>
        public void OnButtonClicked() {
            GameScene.ControllerSettings.PopupManager.ShowDailyRewardPopup();
        }
    }
}
