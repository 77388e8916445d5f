/*
 * Shows the connection-required popup and, on click, runs whatever retry action the bootup scene
 * currently holds.
 */
using DG.Tweening;
using MelleVel.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Newtonsoft.Json;
using Zenject;
using TMPro;

namespace MelleVel.Scenes.Bootup.Popups {
	public class InternetConnectionPopup : MonoBehaviour {
		protected BootupScene BootupScene;

		[Inject]
		public void Construct(BootupScene bootupScene) {
			this.BootupScene = bootupScene;
		}

		public void Show() {
			gameObject.SetActive(true);
		}

		public void OnClicked() {
			if (this.BootupScene.InternetPopupCloseCallBack != null) {
				BootupScene.InternetPopupCloseCallBack();
			}
		}
	}
}
