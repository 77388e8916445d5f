/*
 * Shows the admin restore data received at session start and lets the player either keep the local
 * save or load the restored game data. Either button hides the popup and calls the stored
 * callback, saying whether local state should still be loaded.
 */
using DG.Tweening;
using MelleVel.Extensions;
using MelleVel.Localization;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using MelleVel.Persisting;
using MelleVel.State;
using Zenject;
using TMPro;

namespace MelleVel.Scenes.Bootup.Popups {
	public class AdminRestoreProgressPopup : MonoBehaviour {
		[Inject]
		public void Construct(PlayerStateManager playerStateManager) {
			PlayerStateManager = playerStateManager;
		}

		public RestoreProgressCancelCallBack CancelCallBack;
		public TextMeshProUGUI Title;
		public TextMeshProUGUI Message;
		PlayerStateManager PlayerStateManager;

		public MelleVel.State.Elements.AdminRestoreProgress AdminRestoreProgress { get; set; }

		public void ShowRestoreProgress(RestoreProgressCancelCallBack callBack) {
			CancelCallBack = callBack;
			Title.SetLocalText(AdminRestoreProgress.Title);
			Message.SetLocalText(AdminRestoreProgress.Message);
			gameObject.SetActive(true);
		}

		public void CancelClicked() {
			gameObject.SetActive(false);
			if (CancelCallBack != null) {
				CancelCallBack(true);
			}
		}

		public void LoadClicked() {
			// The external data is loaded before the callback runs, and the callback receives
			// false so the caller skips loading local state over it.
			PlayerStateManager.PlayerStateSaveManager.LoadExternal(AdminRestoreProgress.GameData);
			
			gameObject.SetActive(false);
			if (CancelCallBack != null) {
				CancelCallBack(false);
			}
		}
	}
}
