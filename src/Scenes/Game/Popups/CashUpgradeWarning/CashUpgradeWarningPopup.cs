using System;
using MelleVel.Base;
using MelleVel.Localization;
using MelleVel.Settings;
using TMPro;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CashUpgradeWarning
{
    /// <summary>
    /// Warns that a cash upgrade would not raise income (spending the cash loses more per-cash
    /// bonus than the card adds); the callback runs only when the player continues.
    /// </summary>
    public class CashUpgradeWarningPopup : BasePopup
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

        protected Action ContinueCallBack;
        protected GameSettingsManager GameSettingsManager;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager)
        {
            this.GameSettingsManager = gameSettingsManager;
        }

        public void OnEnable()
        {
            // Rebuilt on every enable so the location's cash name and the language are current.
            var CashManyName = GameSettingsManager.CurrentLocationSettings.CashManyName;
            var Header =
                LocalizationManager.Resolve("[#Popups.CashUpgradeWarning.Title]")
                    .Replace("{cash.many}", CashManyName);
            var Message =
                LocalizationManager.Resolve("[#Popups.CashUpgradeWarning.Message]")
                    .Replace("{cash.many}", CashManyName);

            if (HeaderText != null)
                HeaderText.SetLocalText(Header);
            if (MessageText != null)
                MessageText.SetLocalText(Message);
        }

        /// <summary>
        /// A new Show replaces any earlier pending continue action.
        /// </summary>
        public void Show(Action CallBack, bool force = false)
        {
            ContinueCallBack = CallBack;
            base.Show(force);
        }

        public void OnContinueClicked()
        {
            // Hidden before the callback, so a popup the callback opens is not hidden with it.
            ManualHide();
            var CallBack = ContinueCallBack;
            ContinueCallBack = null;
            if (CallBack != null)
            {
                CallBack();
            }
        }

        public void OnCancelClicked()
        {
            ContinueCallBack = null;
            ManualHide();
        }
    }
}
