using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Menu
{
    /// <summary>
    /// Shows the plot-upgrade entry only when the current location defines at least one plot
    /// upgrade; the check runs each time the object is enabled.
    /// </summary>
    public class PlotUpgradesButtonController : MonoBehaviour
    {
        public GameObject                 ContainerPlotUpgrade;
        protected GameScene               GameScene;
        protected GameSettingsManager     GameSettingsManager;

        [Inject]
        public void Construct(GameScene gameScene, GameSettingsManager gameSettingsManager)
        {
            GameScene           = gameScene;
            GameSettingsManager = gameSettingsManager;
        }


        public void OnEnable()
        {
            // An empty upgrade list hides the container, so a location without upgrades never
            // shows the button.
            if (GameSettingsManager.CurrentLocationSettings.PlotUpgrades.Count > 0)
            {
                ContainerPlotUpgrade.SetActiveOptimized(true);
            }
            else
            {
                ContainerPlotUpgrade.SetActiveOptimized(false);
            }
        }

        public void OnClick()
        {
            GameScene.TogglePlotUpgrades();
        }
    }
}
