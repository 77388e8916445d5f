/*
 * Empty abstract MonoBehaviour base that BasePopup derives from.
 */
using UnityEngine;

namespace MelleVel.Common.Base
{
	public abstract class BaseComponent : MonoBehaviour {

	}
}
