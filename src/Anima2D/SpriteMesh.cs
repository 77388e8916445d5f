/*
 * Asset pairing a sprite with a shared mesh and materials, exposed through read-only properties.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Anima2D
{
	public class SpriteMesh : ScriptableObject
	{
		/// <summary>
		/// Current format version; the serialized m_ApiVersion records the version an asset was
		/// saved with.
		/// </summary>
		public const int api_version = 3;

		[SerializeField]
		[HideInInspector]
		private int m_ApiVersion;

		/// <summary>
		/// Data saved under the old field name "sprite" still loads into this field.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("sprite")]
		public Sprite m_Sprite;

		[SerializeField]
		private Mesh m_SharedMesh;

		[SerializeField]
		private Material[] m_SharedMaterials;

		public Sprite sprite
		{
			get
			{
				return this.m_Sprite;
			}
		}

		public Mesh sharedMesh
		{
			get
			{
				return this.m_SharedMesh;
			}
		}

		public Material[] sharedMaterials
		{
			get
			{
				return this.m_SharedMaterials;
			}
		}
	}
}
