/*
 * Popup that starts a Facebook login. When offline it closes and lets player state prompt about
 * the missing connection. When online it disables its buttons, closes on login success and
 * restores the buttons on failure. It also restores them after two seconds plus a frame, so they
 * come back even if no login result has arrived by then.
 */
using MelleVel.Base;
using MelleVel.Facebook;
using MelleVel.State;
using System.Collections;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.FacebookConnect
{
    public class FacebookConnectPopup : BasePopup
    {
        private FacebookManager FacebookManager;

        private PlayerStateManager PlayerStateManager;

        public void Connect_Clicked()
        {
            if (!PlayerStateManager.IsConnectedToInternet)
            {
                ManualHide();
                PlayerStateManager.PromptIfOffline();
                return;
            }
            // Buttons are disabled before login starts, so repeated taps cannot start overlapping
            // logins while one is pending.
            DisableButtons();
            FacebookManager.AddLoginSuccess(() => { ManualHide(); }, true);
            FacebookManager.AddLoginFailed(() => { RestoreButtons(); });
            StartCoroutine(RestoreButtonsAfterDelay());
            FacebookManager.Login();
        }

        public IEnumerator RestoreButtonsAfterDelay()
        {
            yield return new WaitForSeconds(2f);
            yield return new WaitForEndOfFrame();
            RestoreButtons();
        }

        [Inject]
        public void Construct(FacebookManager facebookManager, PlayerStateManager playerStateManager)
        {
            PlayerStateManager = playerStateManager;
            FacebookManager = facebookManager;
        }
    }
}
