/*
 * Places the object at a main-camera viewport anchor, (0,0) bottom-left to (1,1) top-right, with z
 * forced to 0. It does so on enable and each frame when PositionOnUpdate is set, including in edit
 * mode.
 */
using UnityEngine;

namespace MelleVel.Common
{
	[ExecuteInEditMode]
	public class AttachTransformToAnchor : MonoBehaviour
	{
		public Vector2 Anchor;
		public bool PositionOnUpdate;

		public void OnEnable () 
		{
			RefreshPosition ();
		}

		void Update ()
		{
			if (PositionOnUpdate) {
				RefreshPosition ();
			}
		}

		void RefreshPosition() 
		{
			Vector3 vec = Camera.main.ViewportToWorldPoint (Anchor);
			this.transform.position = new Vector3 (vec.x, vec.y, 0);	
		}
	}
}
