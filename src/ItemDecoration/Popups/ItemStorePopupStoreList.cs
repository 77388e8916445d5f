/*
 * Serializable pairing of a decoration type with a container Transform.
 */
using System;
using UnityEngine;
namespace MelleVel.ItemDecoration.Popups
{
	[Serializable]
	public class ItemStorePopupStoreList
	{
		public ItemDecorationType ItemType;
		public Transform Container;
	}
}
