/*
 * Tracks placing unlocked Machine businesses on plots. Progress counts the occupied plots that
 * hold a Machine. A player is eligible with at least the setting's minValue of unlocked machines
 * and at least one of them not yet placed.
 */
using System;
using System.Linq;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.GrowGoal.Processor
{
	public class PlaceMachinesProcessor : BaseGrowGoalProcessor
	{

		public override double CurrentValue => PlacedMachineCount;

		public override bool IsPlayerEligible (GrowGoalSetting setting)
		{
			if (!base.IsPlayerEligible (setting))
				return false;
			
			return UnlockedMachineCount >= setting.minValue
						&& PlacedMachineCount < UnlockedMachineCount;
		}

        public override double TargetValueForState (GrowGoalState goalState)
        {
			// The target caps the setting's maxValue at the unlocked count; e.g. maxValue 5 with 3
			// unlocked gives 3.
			return Mathf.Min (goalState.GrowGoalSetting.maxValue, UnlockedMachineCount);
        }

        public override double StartingCounterForState (GrowGoalState goalState)
        {
			return 0;
        }

        public override double ValueAtStartForState (GrowGoalState goalState)
        {
			return 0;
        }


		/// <summary>
		/// Counts the Machine businesses whose tree rarity is anything but Locked.
		/// </summary>
		public int UnlockedMachineCount => CurrentLocationState.UnlockedBusinessState
												.Where (x => x.BusinessSetting.BusinessType == "Machine" && x.BusinessTreeState.CurrentRarity != BusinessTreeTypes.Locked)
												.Count ();
		public int PlacedMachineCount {
			get {
				var count = 0;
				foreach (var plotState in CurrentLocationState.Plots) {
					// The plot must be unlocked and assigned before its business type is read.
					if (plotState.IsUnlockedAndAssigned () && plotState.PlotBusinessState.BusinessSetting.BusinessType == "Machine")
						count += 1;
				}
				return count;
			}
		}
	}
}
