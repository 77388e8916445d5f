/*
 * Shows "active/total" for the current location's business trees, recounted each time its Jars
 * value emits. A business counts as active unless its tree rarity is Locked. Until the jar store
 * is unlocked, a business also counts as Locked when its supported plot has no state or no
 * business. The subscription ends when the object is disabled, and OnEnable creates it again.
 */
using System.Linq;
using TMPro;
using MelleVel.Extensions;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.State.Elements;
using UniRx;
using UnityEngine;
using Zenject;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Elements.Base;

namespace MelleVel.Common.Elements.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class JarsComponent : BaseGameSceneComponent
    {
        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager)
        {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
        }

        public void OnEnable()
        {
            // TakeUntilDisable ends this subscription on disable, so each enable adds exactly one
            // new subscription.
            CurrentLocationState.Jars.TakeUntilDisable(gameObject).Subscribe(OnJarsChanged).AddTo(this);
        }

        /// <summary>
        /// The emitted jar count is not used; any change triggers a full recount.
        /// </summary>
        protected void OnJarsChanged(int Gifts)
        {
            RefreshJarCollectionCount();
        }

        protected void RefreshJarCollectionCount()
        {
            var businessStates = CurrentLocationState.BusinessStates;
            // Every rarity counted here starts at zero, so the increment below always finds its
            // key.
            var treeTypes = new System.Collections.Generic.Dictionary<BusinessTreeTypes, int>
            {
                { BusinessTreeTypes.Locked, 0 },
                { BusinessTreeTypes.Common, 0 },
                { BusinessTreeTypes.Uncommon, 0 },
                { BusinessTreeTypes.Rare, 0 },
                { BusinessTreeTypes.Elite, 0 },
                { BusinessTreeTypes.Legendary, 0 }
            };

            for (var i = 0; i < businessStates.Count; i++)
            {
                var businessState = businessStates[i];
                var businessTreeState = businessState.BusinessTreeState;
                var rarity = businessTreeState.CurrentRarity;
                // Before the jar store unlocks, a business whose plot has no state or no business
                // counts as Locked, whatever its tree's rarity.
                if (!CurrentLocationState.JarStoreUnlocked)
                {
                    var plotstate = CurrentLocationState.Plots[businessState.BusinessSetting.PlotSupported];
                    if (plotstate == null || plotstate.PlotBusinessState == null)
                        rarity = BusinessTreeTypes.Locked;
                }
                treeTypes[rarity]++;
            }

            // The total includes every business state, locked ones too.
            var totalPlots = businessStates.Count().ToString();
            // Locked is left out of the sum. For example, 5 businesses with 2 Locked give "3/5".
            var currentBusinessStates = treeTypes[BusinessTreeTypes.Common] + treeTypes[BusinessTreeTypes.Uncommon] + treeTypes[BusinessTreeTypes.Rare] + treeTypes[BusinessTreeTypes.Elite] + treeTypes[BusinessTreeTypes.Legendary];

            GetComponent<TextMeshProUGUI>().SetLocalText(currentBusinessStates.ToString() + "/" + totalPlots);
        }

        protected LocationGameSettings CurrentLocationSetting { get { return GameSettingsManager.CurrentLocationSettings; } }
        protected GrowLocationState CurrentLocationState { get { return PlayerStateManager.CurrentLocationState; } }
    }
}
