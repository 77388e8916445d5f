/*
 * Collects a tournament nickname from the player. ShowPrompt and ShowError store the success and
 * cancel callbacks, switch between the prompt panel and the error panel, and show the popup if it
 * is not already active. Accept validates the text against emptiness and the configured maximum
 * length, stores it in player state, invokes the success callback and hides the popup. Close
 * invokes the cancel callback and hides.
 */
using System;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings;
using MelleVel.State;
using TMPro;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.NicknamePrompt
{
    public class NicknamePromptPopup : BasePopup
    {
        public GameObject NicknamePromptRoot;
        public TMP_InputField NicknamePrompt;
        
        public GameObject NicknameRandomLoadingRoot;
        
        public GameObject ErrorDisplayRoot;
        public GameObject ErrorDisplayOverlay;
        public TextMeshProUGUI ErrorLabel;

        protected Action SuccessCallBack;
        protected Action CancelCallBack;
        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;

        /// <summary>
        /// The previous popup stays visible underneath this one.
        /// </summary>
        public override bool HidePreviousPopupOnShow
        {
            get { return false; }
        }

        public override bool SwitchInterface
        {
            get { return false; }
        }

        public void ShowPrompt(Action pSuccessCallBack, Action pCancelCallBack)
        {
            // A null argument keeps the callback from an earlier call, so callbacks carry over
            // between showings.
            if (pSuccessCallBack != null)
            {
                this.SuccessCallBack = pSuccessCallBack;
            }
            if (pCancelCallBack != null)
            {
                this.CancelCallBack = pCancelCallBack;
            }
            // Clears the input field each time the prompt is shown.
            ShowPromptContainer();

            // When the popup is already open, only the visible panel changes.
            if (!this.gameObject.activeSelf)
            {
                this.Show(true);
            }
        }

        public void ShowError(String error, Action pSuccessCallBack, Action pCancelCallBack)
        {
            if (pSuccessCallBack != null)
            {
                this.SuccessCallBack = pSuccessCallBack;
            }
            if (pCancelCallBack != null)
            {
                this.CancelCallBack = pCancelCallBack;
            }
            ShowErrorContainer(error);

            if (!this.gameObject.activeSelf)
            {
                this.Show(true);
            }
        }
        
        public void OnAcceptClicked()
        {
            String nickname = NicknamePrompt.text;
            if (String.IsNullOrEmpty(nickname))
            {
                ShowErrorContainer(LocalizationManager.Resolve("[#Tournament.EmptyNickname]"));
                return;
            }
            // Example: with a maximum of 12, a 13-character name shows the too-long error and
            // nothing is stored.
            if (nickname.Length > GameSettingsManager.Instance.Setting.Defaults.TournamentNicknameMaxLen)
            {
                ShowErrorContainer(LocalizationManager.Resolve("[#Tournament.NicknameTooLong]"));
                return;
            }

            PlayerStateManager.State.Nickname = nickname;

            if (this.SuccessCallBack != null)
            {
                this.SuccessCallBack();
            }
            // The nickname and success callback are applied before hiding. A failed check returns
            // earlier and leaves the popup open on the error panel.
            this.ManualHide();
        }
        
        protected void ShowErrorContainer(String error)
        {
            ErrorLabel.SetLocalText(error);
            ShowContainer(this.ErrorDisplayRoot);
        }

        protected void ShowPromptContainer(String defaultNickname = "")
        {
            NicknamePrompt.text = defaultNickname;
            ShowContainer(this.NicknamePromptRoot);
        }

        protected void ShowContainer(GameObject root)
        {
            // Exactly one of the two roots is enabled when a known root is passed. Any other
            // object disables both.
            bool errorDisplay = (root == this.ErrorDisplayRoot);
            bool nicknamePrompt = (root == this.NicknamePromptRoot);

            // SetActive is called only when the state actually changes.
            if (ErrorDisplayRoot.gameObject.activeSelf != errorDisplay)
            {
                ErrorDisplayRoot.gameObject.SetActive(errorDisplay);
            }
            if (NicknamePromptRoot.gameObject.activeSelf != nicknamePrompt)
            {
                NicknamePromptRoot.gameObject.SetActive(nicknamePrompt);
            }
        }

        public void OnCloseErrorClicked()
        {
            // Returns to the prompt without clearing the text, so the player can correct the typed
            // name.
            ShowContainer(this.NicknamePromptRoot);
        }
        
        public void OnCloseClicked()
        {
            if (this.CancelCallBack != null)
            {
                this.CancelCallBack.Invoke();
            }
            this.ManualHide();
        }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager)
        {
            this.PlayerStateManager = playerStateManager;
            this.GameSettingsManager = gameSettingsManager;
        }
    }
}
