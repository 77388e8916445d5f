/*
 * Plain serializable classes that group scene references for a plot's display states, nesting
 * locked and unlocked groups under a root GameObject. They hold no logic; every field is public
 * and is only assigned, never read, here.
 */
using System;
using UnityEngine;
using TMPro;

namespace MelleVel.Game.Elements
{
	/// <summary>
	/// [Serializable] lets Unity show and save these plain classes as nested fields inside a
	/// serialized component.
	/// </summary>
	[Serializable]
	public class PlotFriendsData
	{
		public GameObject Container;
		public PlotFriendsDataUnlocked Unlocked;
	}

	[Serializable]
	public class PlotPlantingData
	{
		public GameObject Container;
		public PlotPlantingDataUnlocked Unlocked;

		public TextMeshPro MaxLevelText;
		public TextMeshPro LevelDisabledText;
		public GameObject PinkDrop;
		public GameObject BlueDrop;
	}

	[Serializable]
	public class PlotPlantingDataUnlocked
	{
		public MelleVel.Scenes.Game.Elements.PlantingComponent Container;
		public Transform LevelProgress;
		/// <summary>
		/// Nothing here ties these arrays' lengths to each other, so any pairing by index is not
		/// enforced.
		/// </summary>
		public TextMeshPro[] UpgradePrice;
		public TextMeshPro[] Level;
		public SpriteRenderer[] DisableSpriteRenderers;
		public GameObject[] DisableObjects;
		public GameObject[] EnableObjects;
	}
	
	[Serializable]
	public class PlotGameplayData
	{
		public GameObject Container;
		public PlotGameplayDataLocked Locked;
		public PlotGameplayDataUnlocked Unlocked;
	}
	
	[Serializable]
	public class PlotGameplayDataLocked
	{
		public GameObject Container;
		public GameObject Unlockable;
		public TextMeshPro UnlockPrice;
	}
	
	[Serializable]
	public class PlotGameplayDataUnlocked
	{
		public GameObject Container;
		public Transform UIContainer;
		public GameObject ProfitProgressContainer;
		public Transform ProfitProgress;
		public TextMeshPro ProfitText;
		public MelleVel.Scenes.Game.Elements.CollectibleCoinComponent ProfitCoin;
		public Transform UpgradeContainer;
		public TextMeshPro PlotUpgradeMultiplierText;
		public TextMeshPro UpgradeButtonText;
	}
}
