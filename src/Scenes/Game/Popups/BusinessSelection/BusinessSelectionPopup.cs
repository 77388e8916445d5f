using System.Collections.Generic;
using System.Linq;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Persisting;
using MelleVel.RemoteAssets;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.BusinessSelection
{
    /// <summary>
    /// Unlocks a plot: lists the unlocked businesses that grow on it and, when the player picks
    /// one, pays the plot's unlock price and plants the picked business there.
    /// </summary>
    public class BusinessSelectionPopup : BasePopup
    {
        public BusinessSelectionItem PresetItem;
        public RectTransform ListContainer;

        /// <summary>
        /// Items are made once per business key and reused; those not listed for the plot are
        /// hidden.
        /// </summary>
        protected Dictionary<string, BusinessSelectionItem> Items = new Dictionary<string, BusinessSelectionItem>();

        public int PlotIndex { get; protected set; } = -1;

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected RemoteAssetsManager RemoteAssetsManager;
        protected DiContainer DiContainer;
        protected GameScene GameScene;

        public override InventoryFlag HasInventory
        {
            get { return InventoryFlag.Coins; }
        }

        protected GrowLocationState CurrentLocationState => PlayerStateManager.CurrentLocationState;

        /// <summary>
        /// Businesses the player has unlocked whose plot is this one, in display order.
        /// </summary>
        protected List<BusinessSetting> AvailableBusinesses
        {
            get
            {
                return CurrentLocationState.UnlockedBusinessSettings
                    .Where(x => x.PlotSupported == PlotIndex)
                    .OrderBy(x => x.Order)
                    .ToList();
            }
        }

        /// <summary>
        /// Nothing shows for a plot that is already unlocked or has no business to plant.
        /// </summary>
        public void Show(int PlotIndex, bool ForceShow)
        {
            this.PlotIndex = PlotIndex;

            var PlotState = CurrentLocationState.Plots.GetByIndex(PlotIndex);
            if (PlotState == null || PlotState.IsUnlockedAndAssigned())
                return;

            var Businesses = AvailableBusinesses;
            if (Businesses.Count == 0)
                return;

            CreateUpdateItems(Businesses);
            Show(ForceShow);
        }

        protected void CreateUpdateItems(List<BusinessSetting> Businesses)
        {
            foreach (var Item in Items.Values)
            {
                Item.SetActiveOptimized(false);
            }

            foreach (var BusinessSetting in Businesses)
            {
                if (!Items.ContainsKey(BusinessSetting.Key) && PresetItem != null)
                {
                    var ItemObject = Instantiate(PresetItem.gameObject, ListContainer, false);
                    DiContainer.InjectGameObject(ItemObject);
                    Items.Add(BusinessSetting.Key, ItemObject.GetComponent<BusinessSelectionItem>());
                }

                if (Items.ContainsKey(BusinessSetting.Key))
                {
                    var Item = Items[BusinessSetting.Key];
                    Item.Setup(BusinessSetting, CurrentLocationState.BusinessStates.GetByKey(BusinessSetting.Key), OnItemClicked, BusinessDisplayType.StrainSelection);
                    Item.SetActiveOptimized(true);
                }
            }
        }

        protected void OnItemClicked(BusinessSelectionItem Item)
        {
            UnlockPlot(Item.BusinessSetting);
        }

        /// <summary>
        /// The price is taken first; the plot opens only if the player can still pay it.
        /// </summary>
        public void UnlockPlot(BusinessSetting BusinessSetting)
        {
            var PlotSetting = GameSettingsManager.CurrentLocationSettings.Plots.GetByIndex(PlotIndex);
            var PlotState = CurrentLocationState.Plots.GetByIndex(PlotIndex);

            if (PlotSetting == null || PlotState == null || PlotState.IsUnlockedAndAssigned() || BusinessSetting.PlotSupported != PlotIndex)
            {
                ManualHide();
                return;
            }

            if (!PlayerStateManager.DeductMoney(PlotSetting.UnlockPrice))
            {
                ManualHide();
                return;
            }

            // The business goes in before the unlock flag, because the plot builds its business
            // as soon as it sees itself unlocked.
            PlotState.PlotBusinessState = PlotBusinessState.Create(DependencyManager, PlotSetting, BusinessSetting);
            PlotState.IsUnlocked.Value = true;
            CurrentLocationState.RefreshPlots();

            AnalyticsManager.OnPlotUnlocked(PlotSetting, PlotState, BusinessSetting, CurrentLocationState.BusinessStates.GetByKey(BusinessSetting.Key));
            RemoteAssetsManager.OnPlotUnlocked();

            ManualHide();

            GameScene.OnBusinessOnUnlocked(PlotIndex);
        }

        public void OnCloseClicked()
        {
            ManualHide();
        }

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager,
            RemoteAssetsManager remoteAssetsManager, DiContainer diContainer, GameScene gameScene)
        {
            this.GameSettingsManager = gameSettingsManager;
            this.PlayerStateManager = playerStateManager;
            this.AnalyticsManager = analyticsManager;
            this.RemoteAssetsManager = remoteAssetsManager;
            this.DiContainer = diContainer;
            this.GameScene = gameScene;
        }
    }
}
