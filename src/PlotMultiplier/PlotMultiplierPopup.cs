/*
 * Shows the upgrade choices for one plot: a default card for no upgrade, plus one pooled
 * PlotMultiplierCard per upgrade setting configured for that plot in the current location. Show
 * stores the plot index and OnEnable rebuilds the cards. The cards call back into OnPlotUpgraded,
 * which writes level, multiplier, equipped key and purchase list into the plot's state. It also
 * plays an animation when the multiplier rises and sends an analytics event on first purchase.
 */
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.PlotMultiplier.PlotMultiplierElements;
using MelleVel.Localization;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.Game.Elements;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Persisting;

namespace MelleVel.PlotMultiplier
{
    public class PlotMultiplierPopup : BasePopup
    {
        public DefaultPlotMultiplierCard DefaultPlotMultiplierCard;
        public PlotMultiplierCard PresetPlotMultiplierCard;

        public Transform ListContainer;
        public TextMeshProUGUI MessageText;

        public override InventoryFlag HasInventory => InventoryFlag.All;
        public override GameInterfaceType InterfaceType => GameInterfaceType.PopupCropCollection;

        protected ComponentPooler mPlotMultiplierCardsPooler;
        
        private Vector3 Position;

        /// <summary>
        /// Created on first use, with PresetPlotMultiplierCard as the template and ListContainer as
        /// the parent.
        /// </summary>
        protected ComponentPooler PlotMultiplierCardsPooler
        {
            get
            {
                if (mPlotMultiplierCardsPooler == null)
                {
                    mPlotMultiplierCardsPooler = ComponentPooler.Create<PlotMultiplierCard>(DiContainer, ListContainer, PresetPlotMultiplierCard, 1);
                }

                return mPlotMultiplierCardsPooler;
            }
        }

        protected int PlotIndex { get; private set; }
        /// <summary>
        /// Looked up from the current location's state on each access, so it follows PlotIndex and
        /// whichever location is current.
        /// </summary>
        public PlotState PlotState => PlayerStateManager.CurrentLocationState.Plots.GetByIndex(this.PlotIndex);

        protected GameSettingsManager GameSettingsManager;
        protected DiContainer DiContainer;
        protected PlayerStateManager PlayerStateManager;
        protected GameScene GameScene;
        protected AnalyticsManager AnalyticsManager;

        /// <summary>
        /// Recomputed as a new list on every access from the current location's settings, keeping
        /// only entries for this plot.
        /// </summary>
        protected List<PlotUpgradeSetting> PlotUpgrades => this.GameSettingsManager.CurrentLocationSettings.PlotUpgrades.Where(x => x.Plot == this.PlotIndex).ToList();
        /// <summary>
        /// First setting whose Level equals the plot's UpgradeLevel, or null when none matches.
        /// </summary>
        protected PlotUpgradeSetting CurrentUpgradeSetting => this.PlotUpgrades.Where(x => x.Level == this.PlotState.UpgradeLevel).FirstOrDefault();

        protected bool mHidePreviousPopupOnShow = true;


        public void Show(int plotIndex)
        {
   
            // Assigned before base.Show because PlotState, PlotUpgrades and the card setup in
            // OnEnable all read it.
            this.PlotIndex = plotIndex;
            base.Show();
        }

        public void OnEnable()
        {
            // Local copy so the settings query runs only once for this rebuild.
            List<PlotUpgradeSetting> PlotUpgrades = this.PlotUpgrades;
            
            // The pooler is swept before new cards are created, and the default card is set up on
            // every rebuild.
            this.PlotMultiplierCardsPooler.Sweep();
            this.DefaultPlotMultiplierCard.Setup(this.PlotIndex, this);
            bool HasMessage = PlotUpgrades.Count > 0;
            // The message is shown only when the plot has no upgrade settings, in which case only
            // the default card is set up.
            this.MessageText.SetActiveOptimized(!HasMessage);

            if (PlotUpgrades.Count > 0)
            {

                PlotUpgrades.ForEach(CreatePlotMultiplierCard);
            }
        }

        protected void CreatePlotMultiplierCard(PlotUpgradeSetting BoulderSetting)
        {
            this.PlotMultiplierCardsPooler.CreateObject<PlotMultiplierCard>(Item =>
            {
                Item.Setup(BoulderSetting, this);
            });
        }

        public void OnPlotUpgraded(PlotUpgradeSetting plotUpgradeSetting, PlotComponent Plot)
        {
           
            // The animation plays only when the multiplier rises: going from 2 to 3 plays it,
            // while equipping a 1.5 card over a 3 does not.
            if(plotUpgradeSetting.ProfitMultiplier > this.PlotState.UpgradeMultiplier)
            {
                if (Plot != null)
                {
                    Position = Plot.transform.position;
                }
                else
                {
                    Position = new Vector3(0, 0, -12);
                }

                PlotMultiplierAnimationComponent.Show(this.Position);
            }
            // UpgradeLevel is only ever raised, so equipping a lower card does not lock higher
            // cards again.
            if(plotUpgradeSetting.Level > this.PlotState.UpgradeLevel)
            {
                this.PlotState.UpgradeLevel = plotUpgradeSetting.Level;
            }
            this.PlotState.UpgradeMultiplier = plotUpgradeSetting.ProfitMultiplier;
            this.PlotState.PlotUpgradeKey = plotUpgradeSetting.Key;

            // Only the first purchase of a key is recorded and reported; re-equipping a card
            // already bought skips both.
            if (!this.PlotState.PlotUpgradeCardPurchases.Contains(plotUpgradeSetting.Key))
            {
                this.PlotState.PlotUpgradeCardPurchases.Add(plotUpgradeSetting.Key);
                PlotUpgradeCardPurchased(plotUpgradeSetting, Plot);
            }
        }

        protected void PlotUpgradeCardPurchased(PlotUpgradeSetting plotUpgradeSetting, PlotComponent Plot)
        {
            // UpgradeMultiplier already holds the new value assigned in OnPlotUpgraded.
            this.AnalyticsManager.SendEvent("Plot Upgrade Purchased", new Dictionary<string, object>() { { "Price", plotUpgradeSetting.UnlockPrice.ToString() } , { "UpgradeMultiplyier", this.PlotState.UpgradeMultiplier.ToString() }, { "PlotName", Plot.name }, { "PlotIndex", Plot.Index }, { "PlotUpgradeSetting.Key", plotUpgradeSetting.Key.ToString() } });
        }

        public void OnClickInfoButton()
        {

            this.GameScene.ControllerSettings.PopupManager.PlotMultiplierDescriptionPopup.Show();
        }

        public override bool HidePreviousPopupOnShow => mHidePreviousPopupOnShow;

        /// <summary>
        /// The value persists on this instance and is returned by HidePreviousPopupOnShow for later
        /// shows.
        /// </summary>
        public void SetHidePreviousPopupOnShow(bool value)
        {
           
            this.mHidePreviousPopupOnShow = value;
            }

        #region Construct
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, DiContainer diContainer, PlayerStateManager playerStateManager, GameScene gameScene, AnalyticsManager analyticsManager)
        {
            GameSettingsManager = gameSettingsManager;
            DiContainer = diContainer;
            PlayerStateManager = playerStateManager;
            GameScene = gameScene;
            AnalyticsManager = analyticsManager;
        }


        #endregion
    }
}
