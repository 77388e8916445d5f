/*
 * Shows the coins gathered in a turntable round and closes when the confirm button is pressed.
 */
using UnityEngine;
using TMPro;
using MelleVel.DataTypes;
using MelleVel.Base;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Popups.TurntableComplete
{
    public class TurntableCompletePopup : BasePopup
    {
        public TextMeshProUGUI MoneyText;

        public Currency CoinsCollected;

        public void OnEnable()
        {
            // A missing amount is shown as zero rather than calling ToString on null.
            if (CoinsCollected == null)
            {
                CoinsCollected = 0;
            }

            MoneyText.SetLocalText( CoinsCollected.ToString(true));
        }

        public void AwesomeClicked()
        {
            ManualHide();
        }
    }
}
