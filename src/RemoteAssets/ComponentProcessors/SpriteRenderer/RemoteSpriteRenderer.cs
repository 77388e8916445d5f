/*
 * In Awake, asks RemoteAssetsManager for the sprite named by Key and assigns it to the sibling
 * SpriteRenderer when the callback fires. The manager must be injected before Awake runs.
 */
using System;
using MelleVel.RemoteAssets.ComponentProcessors;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace MelleVel.RemoteAssets.ComponentProcessors.SpriteRenderer
{
	public class RemoteSpriteRenderer : GenericRemoteComponent<UnityEngine.SpriteRenderer>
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
				delegate(Sprite mSprite)
				{
					BaseComponent.sprite = mSprite;
				}
			);
		}
	}
}
