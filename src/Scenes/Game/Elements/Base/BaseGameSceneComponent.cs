/*
 * Abstract base for game-scene components that adds nothing to BaseComponent.
 */
using MelleVel.Common.Base;

namespace MelleVel.Scenes.Game.Elements.Base {
	public abstract class BaseGameSceneComponent : BaseComponent {
	}
}
