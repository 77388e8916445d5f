/*
 * Welcome popup that can open the Facebook connect popup and show itself again once that popup
 * hides. Its open and close sound hooks do nothing, and the game scene it reaches the popup
 * manager through is injected by Zenject.
 */
using MelleVel.Base;
using UnityEngine;
using Zenject;
using MelleVel.Scenes.Game.Popups.FacebookConnect;

namespace MelleVel.Scenes.Game.Popups.Welcome
{
    public class WelcomePopup : BasePopup
    {
        public GameObject FacebookConnectButton;

        private GameScene GameScene;

        public void ShowFacebookConnect()
        {
            // The chain releases the Facebook popup's callbacks, sets a hide callback that calls
            // Show on this popup, then shows the Facebook popup.
            GameScene.ControllerSettings.PopupManager.FacebookConnectPopup.ReleaseCallBack<FacebookConnectPopup>()
                    .SetGeneralHideCallBack<FacebookConnectPopup>(delegate (BasePopup p)
                    {
                    Show();
                     }).Show();
        }

        protected override void PlayOpenSound()
        {
        }

        protected override void PlayCloseSound()
        {
        }

        public void OnEnable()
        {
        }

        [Inject]
        public void Construct(GameScene gameScene)
        {
            GameScene = gameScene;
        }
    }
}
