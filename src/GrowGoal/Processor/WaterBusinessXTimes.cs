/*
 * Tracks watering one chosen business a number of levels. CustomDataForState picks a random key
 * among businesses at Common rarity or above and stores it as GoalState.Custom. OnPlotWatered then
 * adds the watered levels to the counter when the plot's business key matches. The title and icon
 * come from that business's setting, with machine or crop wording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class WaterBusinessXTimes : BaseGrowGoalProcessor
	{
		public override double CurrentValue => GoalState != null ? GoalState.Counter : 0;

		public override void OnPlotWatered (PlotBusinessState businessState, int levels)
		{
			var businessKey = businessState.BusinessKey;
			// Waterings of other businesses, or before a goal is bound, are ignored; e.g. watering
			// the target 3 levels raises the counter by 3.
			if (GoalState != null && businessKey == GoalState.Custom)
				GoalState.Counter += levels;
		}

		public override string CustomDataForState (GrowGoalState goalState)
		{
			var target = EligibleBusinessKeys.ToArray ().Random ();
			return target.ToString ();
		}

		public override string CustomTitle {
			get {
				// TargetValue is truncated to int before rounding, so 12.7 shows as 12.
				var value = Mathf.RoundToInt ((int) GoalState.TargetValue).ToString ();
				var businessName = LocalizationManager.Resolve (TargetBusinessSetting.Name);
				if (TargetBusinessSetting.BusinessType == "Machine")
					return LocalizationManager.Resolve ("[#GrowGoal.UpgradeMachine]")
											  .Replace ("{machine}", businessName)
											  .Replace ("{count}", value);
				else
    				return LocalizationManager.Resolve ("[#GrowGoal.WaterCrop]")
											  .Replace ("{crop.name}", businessName)
											  .Replace ("{count}", value);
			}
		}

		protected List<string> EligibleBusinessKeys => CurrentLocationState.UnlockedBusinessState
																													.Where (x => x.BusinessTreeState.CurrentRarity >= BusinessTreeTypes.Common)
																													.Select (x => x.Key)
																													.ToList ();

		protected string TargetBusinessKey {
			get {
				// Before a key is stored, falls back to the first business at Common rarity or
				// above.
				if (GoalState == null || string.IsNullOrEmpty (GoalState.Custom))
					return CurrentLocationState.UnlockedBusinessState
						.Where (x => x.BusinessTreeState.CurrentRarity >= BusinessTreeTypes.Common)
						.FirstOrDefault ().Key;
				else
					return GoalState.Custom;
			}
		}

		protected BusinessSetting TargetBusinessSetting => CurrentLocationSetting.Businesses.GetByKey (TargetBusinessKey);

		public override Sprite CustomIconSprite {
			get {
				// Returns null instead of a sprite outside the game scene, without a bound goal,
				// or when the key or its setting is missing.
				if (GameScene == null || GoalState == null || string.IsNullOrEmpty (TargetBusinessKey) || TargetBusinessSetting == null)
					return null;

				return TargetBusinessSetting.IconSprite;
			}
		}
	}
}
