/*
 * Keeps a UI Image at its sprite's native size. It calls SetNativeSize whenever the sibling
 * SkinnedGameSprite reports a new Image sprite, subscribing while enabled and unsubscribing on
 * disable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Elements
{
	[RequireComponent(typeof(SkinnedGameSprite))]
	public class SkinnedGameSpriteAutoResizer : MonoBehaviour
	{
		public SkinnedGameSprite Component { get { return GetComponent<SkinnedGameSprite>(); } }

		public void OnEnable()
		{
			if(Component != null)
			{
				Component.OnImageChanged += Component_OnImageChanged;
			}
		}
		public void OnDisable()
		{
			if(Component != null)
			{
				Component.OnImageChanged -= Component_OnImageChanged;
			}
		}

		protected void Component_OnImageChanged(Image Object)
		{
			if(Object != null)
			{
				Object.SetNativeSize();
			}
		}
	}
}
