/*
 * Menu button that opens the redeem-community-code popup through the injected game scene when
 * clicked.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Menu.Elements
{
    public class RedeemCodeButtonController : MonoBehaviour {
        [Inject]
        public GameScene GameScene;

        public void OnClicked() {
            GameScene.ControllerSettings.PopupManager.RedeemCommunityCodePopup.Show();
        }
    }
}
