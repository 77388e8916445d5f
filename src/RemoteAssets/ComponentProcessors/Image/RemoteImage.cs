/*
 * In Awake, asks RemoteAssetsManager for the sprite named by Key and puts it on the sibling UI
 * Image once the callback delivers it. The manager is used in Awake, so it must be injected before
 * then.
 */
using System;
using MelleVel.RemoteAssets.ComponentProcessors;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.RemoteAssets.ComponentProcessors.Image
{
	public class RemoteImage : GenericRemoteComponent<UnityEngine.UI.Image>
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
					BaseComponent.sprite = mSprite;
				}
			);
		}
	}
}
