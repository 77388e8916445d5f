/*
 * Drives the card in the plot multiplier popup that stands for having no preset upgrade equipped.
 * Setup reads the parent popup's PlotState to decide whether the card shows as equipped or offers
 * to equip. Clicking it closes the popup, clears the equipped upgrade key and refreshes the plot.
 */
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.Game;
using MelleVel.Game.Elements;
using MelleVel.Localization;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;

using MelleVel.State.Elements;
using MelleVel.Scenes.Game.Elements;

namespace MelleVel.PlotMultiplier.PlotMultiplierElements
{
    public class DefaultPlotMultiplierCard : BaseGameSceneComponent
    {
        public TextMeshProUGUI AlternateMessage;
        public Button EquipButton;
        public GameObject EquippedButton;
        public Button CardButton;

        protected int PlotIndex;

        protected bool ShowButtonEquip = false;
        protected bool ShowButtonEquipped = false;

        protected PlotMultiplierPopup ParentPopup { get; set; }
        protected PlayerStateManager PlayerStateManager;
        protected StageManager StageManager;


        public void Setup(int plotIndex, PlotMultiplierPopup Popup)
        {
            this.PlotIndex = plotIndex;
            this.ParentPopup = Popup;
            AlternateMessage.SetLocalText("[#Popups.PlotMultiplier.AlternateMessage]", new Dictionary<string, string> { { "currentEffect", this.ParentPopup.PlotState.UpgradeMultiplier.ToString() } });

            // An empty or null PlotUpgradeKey means no preset upgrade is equipped, so this card
            // counts as the equipped one and its card button is made non-interactive.
            ShowButtonEquipped = string.IsNullOrEmpty(this.ParentPopup.PlotState.PlotUpgradeKey);
            ShowButtonEquip = !ShowButtonEquipped;

            EquipButton.SetActiveOptimized(ShowButtonEquip);
            EquippedButton.SetActiveOptimized(ShowButtonEquipped);

            AlternateMessage.SetActiveOptimized(true);
            this.CardButton.interactable = !ShowButtonEquipped;
        }

        public void OnCardClicked()
        {
            // Clicks do nothing while this card is already the equipped one.
            if (ShowButtonEquip)
            {
                OnUpgradePurchased();
            }
        }

        protected void OnUpgradePurchased()
        {
            ParentPopup.ManualHide();

            // With no active GameScene the popup still closes, but the key is not cleared.
            if (GameScene != null)
            {
                // Only PlotUpgradeKey changes here; UpgradeLevel, UpgradeMultiplier and the
                // purchase list stay as they are before the plot at PlotIndex refreshes.
                this.ParentPopup.PlotState.PlotUpgradeKey = string.Empty;
                this.GameScene.Plots[this.PlotIndex].RefreshForLocation();
            }
        }
        /// <summary>
        /// Returns the stage's active scene when it is a GameScene, otherwise null.
        /// </summary>
        protected GameScene GameScene
        {
            get
            {
                if (this.StageManager.ActiveScene is GameScene)
                {
                    return this.StageManager.ActiveScene as GameScene;
                }
                return null;
            }
        }

        #region Construct
        [Inject]
        public void Construct(StageManager stageManager, PlayerStateManager playerStateManager)
        {
            StageManager = stageManager;
            PlayerStateManager = playerStateManager;
        }
        #endregion
    }
}
