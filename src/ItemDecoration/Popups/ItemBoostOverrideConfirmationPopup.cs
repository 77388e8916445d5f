/*
 * Confirmation popup about replacing an active boost. The caller stores an accept callback with
 * SetAcceptCallBack, then Show fills the {boostMultiplier} and {boostDuration} placeholders of the
 * localized message and opens it. Confirm hides the popup and then runs the stored callback; Close
 * only hides it, so the callback does not run.
 */
using MelleVel.Base;
using MelleVel.Localization;
using MelleVel.Settings.Elements;
using System;
using TMPro;
namespace MelleVel.ItemDecoration.Popups
{
	public class ItemBoostOverrideConfirmationPopup : BasePopup
	{
		public TextMeshProUGUI MessageText;
		public override bool HidePreviousPopupOnShow => false;
		public override bool SwitchInterface => false;
		protected Action AcceptCallBack { get; set; }
		public ItemBoostOverrideConfirmationPopup SetAcceptCallBack(Action CallBack)
		{
			AcceptCallBack = CallBack;
			return this;
		}
		public void Show(string BoostMultipler, string BoostTimeLeft)
		{
			string LocalizedMessage = LocalizationManager.Resolve("[#Popups.ItemDecoration.Confirmation.Message]");
			LocalizedMessage = LocalizedMessage.Replace("{boostMultiplier}", BoostMultipler);
			LocalizedMessage = LocalizedMessage.Replace("{boostDuration}", BoostTimeLeft);
			MessageText.SetLocalText(LocalizedMessage);
			Show();
		}
		public void Confirm_Clicked()
		{
			ManualHide();
			AcceptCallBack?.Invoke();
		}
		public void Close_Clicked()
		{
			ManualHide();
		}
	}
}
