/*
 * Click target for the briefcase animation. With priority 100 and skipping of other interactables,
 * an interaction forwards to the parent's OnComplete, which opens the reward popup. Clicked does
 * nothing.
 */
using MelleVel.Scenes.Game.Elements.Doopers.Settings;
using MelleVel.Common.Interfaces;
using MelleVel.Scenes.Game;
using UnityEngine;

namespace Mellevel.Scenes.Game.Elements {
	public class BriefcaseDropAnimationComponentTrigger : MonoBehaviour, IInteractable, IInteractablePriority {
		public BriefcaseDropAnimationComponent Parent;


		public bool DisableUIWhenClicked => true;
		public int Priority => 100;
		public bool DoesSkipOtherInteractable => true;

		public void Clicked(GameInterfaceType GameMode) {
		}

		public void Interact(InputStates InputState, GameInterfaceType GameMode) {
			Parent.OnComplete();
		}
	}
}
