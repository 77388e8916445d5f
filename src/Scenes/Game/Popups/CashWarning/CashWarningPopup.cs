/*
 * Shows a warning popup whose title and message are localized templates with {cash.many} replaced
 * by the current location's CashManyName. The caller passes a continue action through Show.
 * Continue hides the popup and then runs that action. Cancel only hides the popup. The texts are
 * rebuilt on every enable, so they reflect whichever location is current when the popup opens.
 */
using System;
using MelleVel.Base;
using MelleVel.Localization;
using MelleVel.Settings;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CashWarning
{
    public class CashWarningPopup : BasePopup
    {
        public override InventoryFlag HasInventory
        {
            get { return InventoryFlag.All; }
        }

        public override bool SwitchInterface
        {
            get { return false; }
        }

        public TextMeshProUGUI HeaderText;
        public TextMeshProUGUI MessageText;

        /// <summary>
        /// Replaced on each Show and not cleared on hide, so it stays held until the next Show
        /// overwrites it.
        /// </summary>
        protected Action ContinueCallBack;
        protected GameSettingsManager GameSettingsManager;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager)
        {
            this.GameSettingsManager = gameSettingsManager;
        }

        public void OnEnable()
        {
            // Read fresh on every enable rather than cached, so switching locations between
            // openings changes the wording.
            var CashManyName = GameSettingsManager.CurrentLocationSettings.CashManyName;
            var Message =
                LocalizationManager.Resolve("[#Popups.CashWarning.Message]")
                    .Replace("{cash.many}", CashManyName);
            var Header =
                LocalizationManager.Resolve("[#Popups.CashWarning.Title]")
                    .Replace("{cash.many}", CashManyName);

            HeaderText.SetLocalText(Header);
            MessageText.SetLocalText(Message);
        }

        public void Show(Action CallBack, bool force = false)
        {
            ContinueCallBack = CallBack;
            base.Show(force);
        }

        public void OnContinueClicked()
        {
            // Hiding comes before the callback, so anything the callback opens appears after this
            // popup is already hidden; a null callback just hides.
            ManualHide();
            if (ContinueCallBack != null)
            {
                ContinueCallBack();
            }
        }

        public void OnCancelClicked()
        {
            ManualHide();
        }
    }
}
