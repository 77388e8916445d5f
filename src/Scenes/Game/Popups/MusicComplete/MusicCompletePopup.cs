/*
 * Popup reporting the coins collected, with a banner taken from the current skin, closed by a
 * single button.
 */
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Popups.MusicComplete
{
	public class MusicCompletePopup : BasePopup
    {
        public TextMeshProUGUI MoneyText;
        public Image BannerImage;
        public Currency CoinsCollected;

        public override bool IsAutoHideTriggerAllowed
        {
            get
            {
                return false;
            }
        }

        public override InventoryFlag HasInventory
        {
            get
            {
                return InventoryFlag.All;
            }
        }

        /// <summary>
        /// A null CoinsCollected falls back to zero before formatting; when no skin is current the
        /// banner keeps its existing sprite.
        /// </summary>
        public void OnEnable()
        {
            if(CoinsCollected == null)
            {
                CoinsCollected = 0;
            }

            MoneyText.SetLocalText(CoinsCollected.ToString(true));

            GameSkin CurrentSkin = GameSkinManager.Instance.CurrentSkin;

            if (CurrentSkin != null)
            {
                BannerImage.sprite = CurrentSkin.FindSprite("Popup-Music-BannerComplete");
            }
        }

        public void AwesomeClicked()
        {
            ManualHide();
        }
    }
}
