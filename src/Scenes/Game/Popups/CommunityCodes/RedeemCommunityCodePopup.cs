/*
 * This is the entry popup where the player types a community code and presses claim. Empty input
 * shows the invalid-code text in this popup's own message panel without contacting the server. Any
 * other text shows the loader and is passed to the scene's RedeemCodeController. Success and
 * failure both return to CodeClaimCallBack, which hides the loader and closes this popup.
 */
using TMPro;
using UnityEngine;
using MelleVel.Base;
using MelleVel.Extensions;
using Zenject;
using MelleVel.Settings;
using MelleVel.Persisting;
using MelleVel.Server;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Popups.CommunityCodes {
    
    public class RedeemCommunityCodePopup : BasePopup {

        public GameObject           RootLoaderPopup;
        public TMP_InputField       InputCode;

        public GameObject           RootMessagePopup;
        public TextMeshProUGUI      TextMessage;


        #region DI
        protected GameSettingsManager GameSettingsManager;
        protected AnalyticsManager    AnalyticsManager;
        protected ServerManager       ServerManager;
        protected GameScene           GameScene;
        
        [Inject]
        protected void Construct(
            GameSettingsManager GameSettingsManager, 
            AnalyticsManager AnalyticsManager,
            ServerManager ServerManager,
            GameScene GameScene)
        {
            this.GameSettingsManager = GameSettingsManager;
            this.AnalyticsManager    = AnalyticsManager;
            this.ServerManager       = ServerManager;
            this.GameScene           = GameScene;
        }
        #endregion

        /// <summary>
        /// Each opening starts with both the loader and the message panel hidden, so a panel left
        /// open by an earlier use does not carry over.
        /// </summary>
        public void OnEnable() {
            RootLoaderPopup.gameObject.SetActive(false);
            RootMessagePopup.gameObject.SetActive(false);
        }

        public void OnClaimClicked() {
            string Code = InputCode.text;
            // Only null or empty text is caught here; whitespace-only text still goes to the
            // server.
            if (string.IsNullOrEmpty(Code))
            {
                var errorMessage = new RedeemCommunityCodeTransformedErrorMessage()
                {
                    ErrorCode = RedeemCommunityCodeErrorCode.INVALID_CODE
                }.ErrorMessage;
                ShowMessagePopup(errorMessage);
                return;
            }
            RootLoaderPopup.gameObject.SetActiveOptimized(true);
            // The same callback is passed for success and for failure, so this popup closes either
            // way. The outcome itself is shown by the controller's reward popup or alert.
            GameScene.LayoutReferences.RedeemCodeController.ProcessCode(Code, CodeClaimCallBack, CodeClaimCallBack);
        }

        protected void CodeClaimCallBack() {
            RootLoaderPopup.gameObject.SetActiveOptimized(false);
            ManualHide();
        }

        public void ShowMessagePopup(LocalizedTextParameters Message) {
            TextMessage.SetLocalText(Message);
            RootMessagePopup.gameObject.SetActiveOptimized(true);
        }

        public void OnMessagePopupClose() {
            RootMessagePopup.gameObject.SetActiveOptimized(false);
        }
    }
}
