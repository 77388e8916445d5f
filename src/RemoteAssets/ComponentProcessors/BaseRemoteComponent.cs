/*
 * Gives remote-asset components a common base and a typed accessor that finds the sibling
 * component once and then reuses it.
 */
namespace MelleVel.RemoteAssets.ComponentProcessors
{
	public abstract class BaseRemoteComponent : UnityEngine.MonoBehaviour
	{
	}

	public class GenericRemoteComponent<TComponent> : BaseRemoteComponent where TComponent : UnityEngine.Component
	{
		protected TComponent _BaseComponent;
		public TComponent BaseComponent
		{
			get
			{
				// Unity's null check also matches destroyed components, so a destroyed one is
				// looked up again.
				if (_BaseComponent == null)
				{
					_BaseComponent = GetComponent<TComponent>();
				}
				return _BaseComponent;
			}
		}
	}
}
