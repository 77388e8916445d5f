/*
 * In Awake, asks RemoteAssetsManager for the sprite named by Key and sets it as m_Sprite on the
 * sprite mesh of the sibling Anima2D SpriteMeshInstance. Injection must happen before Awake runs.
 */
using System;
using Anima2D;
using MelleVel.RemoteAssets.ComponentProcessors;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace MelleVel.RemoteAssets.ComponentProcessors.SpriteMeshInstance
{
	public class RemoteSpriteMeshInstance : GenericRemoteComponent<Anima2D.SpriteMeshInstance>
	{
		public string Key;

		[NonSerialized]
		[Inject]
		[JsonIgnore]
		protected RemoteAssetsManager RemoteAssetsManager;

		public void Awake()
		{
			RemoteAssetsManager.GetAsset<Sprite>(
				Key,
				delegate (Sprite mSprite)
				{
					BaseComponent.spriteMesh.m_Sprite = mSprite;
				}
			);
		}
	}
}
