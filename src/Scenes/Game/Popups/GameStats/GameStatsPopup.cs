/*
 * Rebuilds the game stats list each time the popup is enabled. OnEnable collects stat keys and
 * display values into a dictionary, adding time played only when a setting allows it and
 * per-location time only while visiting. It then writes each entry into a row. Rows are cloned on
 * demand and kept in ItemsCollection, so later openings reuse them.
 */
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.Settings;
using MelleVel.State;
using System;
using System.Collections.Generic;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.GameStats
{
	public class GameStatsPopup : BasePopup
	{
		/// <summary>
		/// Serves as the template for new rows. OnEnable also reassigns it to the row being filled,
		/// so later clones copy the last filled row.
		/// </summary>
		public GameStatsItem PresetItem;

		protected GameSettingsManager GameSettingsManager;
		protected PlayerStateManager PlayerStateManager;
		protected LocationManager LocationManager;
		protected GameScene GameScene;

		protected List<GameStatsItem> ItemsCollection = new List<GameStatsItem>();

		public void OnEnable()
		{
			var keyValues = new Dictionary<string, object>
			{
				// Profile Section
				{ "TotalHarvest", PlayerStateManager.CurrentLocationState.Season },
				{ "TotalTaps", PlayerStateManager.State.TotalTaps.ToString(true) },
				{ "GrowGoalsCompleted", PlayerStateManager.State.TotalGrowGoalsCleared.ToString() },
				{ "HighestProfitPerSecond", PlayerStateManager.State.HighestProfitPerSecond.ToString(true) },
				{ "HighestCropLevel", PlayerStateManager.State.HighestCropLevel.ToString() },

			};

			if (GameSettingsManager.Setting.Defaults.ShowTimePlayedInGameStats)
			{
				keyValues.Add("TimePlayed", TimeSpan.FromSeconds(PlayerStateManager.State.TimeSpendInGame).ToReadableString(false));
				if (LocationManager.IsVisiting)
				{
					keyValues.Add("TimePlayedLocation", TimeSpan.FromSeconds(PlayerStateManager.CurrentLocationState.TimeSpendInGame).ToReadableString(false));
				}
			}

			// The level shows as at least 1. For example, a PlayerLevel of 0 displays 1.
			keyValues.Add("Level", PlayerStateManager.State.PlayerLevel > 1 ? PlayerStateManager.State.PlayerLevel : 1);
			// A rank of 0 or below means no tournament rank yet, and in that case the row is left
			// out.
			if (PlayerStateManager.State.HighestRankInTournament >= 1)
			{
				keyValues.Add("HighestRankInTournament", PlayerStateManager.State.HighestRankInTournament.ToString());
			}

			//Populate Items
			int iIndex = 0;
			// Rows beyond the current entry count are deactivated after filling, so rows left
			// from an earlier opening with more entries are hidden.
			foreach (var Item in keyValues)
			{
				//Create more items
				if (ItemsCollection.Count <= iIndex)
				{
					// A row is cloned only when the pool is short, so the pool grows to the
					// largest entry count seen and is never shrunk.
					CreateItem();
				}
				//Get item
				PresetItem = ItemsCollection[iIndex];

				//Set Item contents
				PresetItem.SetText("[#Popups.GameStats." + Item.Key + "]", Item.Value.ToString());
				// The row was just given a token built from the key, so Level becomes
				// [#Popups.GameStats.Level]. Reactivating it undoes a hide from an earlier opening
				// with fewer entries.
				PresetItem.gameObject.SetActive(true);

				iIndex++;
			}

			for (int i = iIndex; i < ItemsCollection.Count; i++)
			{
				ItemsCollection[i].gameObject.SetActive(false);
			}
		}

		protected void CreateItem()
		{

			// Passing false for worldPositionStays places the clone under the same parent with its
			// local layout, next to the other rows.
			var GO = Instantiate(PresetItem.gameObject, PresetItem.transform.parent, false);
			ItemsCollection.Add(GO.GetComponent<GameStatsItem>());
		}

		[Inject]
		public void Construct(
			GameSettingsManager gameSettingsManager,
			PlayerStateManager playerStateManager,
			LocationManager LocationManager,
			GameScene gameScene
		)
		{
			this.GameSettingsManager = gameSettingsManager;
			this.PlayerStateManager = playerStateManager;
			this.LocationManager = LocationManager;
			this.GameScene = gameScene;
		}
	}
}
