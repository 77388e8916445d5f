/*
 * Holds a currency's animation prefab, its target rects and its end scale for the flying-currency
 * effects.
 */
using MelleVel.Assets;
using MelleVel.Extensions;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.Settings
{
	[System.Serializable]
	public class CurrencySettings
	{
		public GameObject Preset;
		public RectTransform Placeholder;
		public RectTransform Pulsate;
		public float EndScale = 0.8f;

		[System.NonSerialized, JsonIgnore, HideInInspector]
		public ComponentPooler Pooler;

		/// <summary>
		/// Filled on the first read of StartScale with the prefab's local scale, then reused.
		/// </summary>
		protected Vector3? _mStartScale;
		public Vector3 StartScale
		{
			get
			{
				if (!_mStartScale.HasValue)
				{
					_mStartScale = Preset.transform.localScale;
				}
				return _mStartScale.Value;
			}
		}
	}
}
