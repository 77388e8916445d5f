/*
 * Tracks having one chosen business planted on its plot. At setup, CustomDataForState picks a
 * random unlocked key that is not already planted. Later reads take that key back from
 * GoalState.Custom to give progress (1 when planted), the icon and the title. Eligibility requires
 * fewer plots in use than there are keys with a positive next rarity.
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
	public class PlantCropProcessor : BaseGrowGoalProcessor
	{

		public override double CurrentValue {
			get {
				// Returns 0 when the stored key matches no business setting.
				if (BusinessToPlantSetting == null)
					return 0;

				return IsBusinessPlanted (BusinessToPlantKey) ? 1 : 0;
			}
		}
		public override bool IsPlayerEligible (GrowGoalSetting setting)
		{
			if (!base.IsPlayerEligible (setting))
				return false;
			return CurrentLocationState.PlotsInUseCount < UnlockedCropBusinessKeys.Count;
		}

		public override Sprite CustomIconSprite {
			get {
                // No icon outside the game scene, before a goal is bound, or when the key is empty
                // or unknown.
                if (GameScene == null || GoalState == null || string.IsNullOrEmpty(BusinessToPlantKey) || BusinessToPlantSetting == null)
                    return null;

				return BusinessToPlantSetting.IconSprite;
			}
		}

        public override string CustomDataForState (GrowGoalState goalState)
        {
            var allKeys = UnlockedCropBusinessKeys;
            var availableToPlantKeys = new List<string>();

            // Remove crops already planted
            foreach (var key in allKeys) {
                if (!IsBusinessPlanted (key))
					availableToPlantKeys.Add (key);
            }

			// The candidates are keys with a positive NextRarity whose own plot does not already
			// hold them.
			var choice = availableToPlantKeys.ToArray ().Random ();
            return choice;
        }

        public override string CustomTitle {
            get {
				// Plant businesses use the PlantCrop text and others use the BuildMachine text;
				// the template is resolved, given the business name, then resolved a second time.
				if (BusinessToPlantSetting.BusinessType == "Plant")
    				return LocalizationManager.Resolve (
    					LocalizationManager.Resolve("[#GrowGoal.PlantCrop]")
                                       .Replace("{crop}", BusinessToPlantSetting.Name));
				else
					return LocalizationManager.Resolve (
						LocalizationManager.Resolve ("[#GrowGoal.BuildMachine]")
										   .Replace ("{machine}", BusinessToPlantSetting.Name));
            }
        }

		public bool IsBusinessPlanted (string key)
		{
			// A business counts as planted when the plot named by its PlotSupported is unlocked,
			// assigned and holds this key.
			var setting = CurrentLocationSetting.Businesses.GetByKey (key);
			var plotIndex  = setting.PlotSupported;
			var plotState = CurrentLocationState.Plots [plotIndex];
			return plotState.IsUnlockedAndAssigned () && plotState.PlotBusinessState.BusinessKey == key;
		}

		/// <summary>
		/// Keeps keys whose NextRarity is set and above 0; a null NextRarity counts as 0 and is
		/// excluded.
		/// </summary>
		protected List<string> UnlockedCropBusinessKeys => CurrentLocationState.UnlockedBusinessState
			.Where (x => (x.BusinessTreeState.NextRarity ?? 0) > 0)
			.Select (x => x.Key)
			.ToList ();

		/// <summary>
		/// Reads Custom from the bound goal without a null check, so SetGoalState must come first.
		/// </summary>
		protected string BusinessToPlantKey => GoalState.Custom;
		protected BusinessSetting BusinessToPlantSetting => CurrentLocationSetting.Businesses.GetByKey (BusinessToPlantKey);
	}
}
