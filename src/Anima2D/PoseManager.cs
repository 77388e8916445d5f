/*
 * Component that serializes a hidden list of Pose assets.
 */
using UnityEngine;

namespace Anima2D {
	public class PoseManager : MonoBehaviour
	{
		[SerializeField]
		[HideInInspector]
		private System.Collections.Generic.List<Pose> m_Poses;
	}
}
