/*
 * Sets an item's icon sprite and localized name, then opens through the base Show. It overrides
 * HidePreviousPopupOnShow and SwitchInterface to false.
 */
using MelleVel.Base;
using MelleVel.Localization;
using TMPro;
using UnityEngine.UI;
namespace MelleVel.ItemDecoration.Popups
{
	public class ItemDecorationPurchasePopup : BasePopup
	{
		public Image ImageItemIcon;
		public TextMeshProUGUI TextItemName;
		public override bool HidePreviousPopupOnShow => false;
		public override bool SwitchInterface => false;
		public void Show(UnityEngine.Sprite pImage, string pName)
		{
			ImageItemIcon.sprite = pImage;
			TextItemName.SetLocalText(pName);
			Show();
		}
	}
}
