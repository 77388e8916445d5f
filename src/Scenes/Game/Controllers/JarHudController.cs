using MelleVel.DestinationEvent;
using MelleVel.Localization;
using MelleVel.State;
using UnityEngine;
using Zenject;
using UniRx;
using UnityEngine.UI;
using TMPro;

namespace MelleVel.Scenes.Game.Controllers
{
    /// <summary>
    /// Every frame, shows badges counting stored jars, but only once the jar store is unlocked.
    /// </summary>
    public class JarHudController : MonoBehaviour
    {
        public Image NotificationBadge;
        public TextMeshProUGUI NotificationBadgeText;

        public Image GoldNotificationBadge;
        public TextMeshProUGUI GoldNotificationBadgeText;

        protected PlayerStateManager PlayerStateManager;
        protected GameScene GameScene;

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameScene gameScene)
        {
            PlayerStateManager = playerStateManager;
            GameScene = gameScene;
        }

        public void Update()
        {
            //Set notification badge
            if (NotificationBadge != null)
            {
                //Show notification badge only if the store is unlocked & if we have some jars
                var showBadge = PlayerStateManager.CurrentLocationState.TotalJars > 0 && PlayerStateManager.CurrentLocationState.JarStoreUnlocked;
                // The badge hides whenever there are no jars, even if the store is open.
                NotificationBadge.gameObject.SetActive(showBadge);
                if (showBadge && NotificationBadgeText != null)
                {
                    //Just update the text if it's different
                    if (NotificationBadgeText.text != PlayerStateManager.CurrentLocationState.TotalJars.ToString())
                        NotificationBadgeText.SetLocalText(PlayerStateManager.CurrentLocationState.TotalJars.ToString());
                }
            }

            //Set notification badge
            if (GoldNotificationBadge != null)
            {
                //Show notification badge only if the store is unlocked & if we have some gold jars
                var showBadge = PlayerStateManager.CurrentLocationState.GoldJars.Value > 0 && PlayerStateManager.CurrentLocationState.JarStoreUnlocked;
                // The gold badge only appears when there are gold jars, but its number counts gold
                // jars and normal jars together: 2 gold and 3 normal shows "5".
                GoldNotificationBadge.gameObject.SetActive(showBadge);

                var count = PlayerStateManager.CurrentLocationState.GoldJars.Value + PlayerStateManager.CurrentLocationState.Jars.Value;
                if (showBadge && GoldNotificationBadgeText != null)
                {
                    //Just update the text if it's different
                    if (GoldNotificationBadgeText.text != count.ToString())
                        GoldNotificationBadgeText.SetLocalText(count.ToString());
                }
            }
        }
        
        /// <summary>
        /// Event called when clicked on the On Screen Jar Hud
        /// </summary>
        public void OnJarHudClicked()
        {
            // The jar popup opens only while an interface is set and it is not the harvest screen.
            if (GameScene.GameInterface.HasValue && GameScene.GameInterface.Value != GameInterfaceType.Harvesting)
            {
                GameScene.ControllerSettings.PopupManager.ShowCropCollectionJars();
            }
        }
    }
}
