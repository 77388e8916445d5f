/*
 * Forwards an animation's completion call to its owning briefcase popup.
 */
using UnityEngine;

namespace MelleVel.Scenes.Game.Popups.BriefcaseOpen {
	public class BriefcaseOpenComponent : MonoBehaviour {
		public BriefcaseOpenPopup Popup;
		public Animator Animator;
		public void OnComplete(){
			Popup.OnComplete();
		}
	}
}
