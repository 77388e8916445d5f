/*
 * Popup describing metacurrency that can chain into the gold bar tutorial. Show records whether
 * the tutorial should follow, then calls the base Show. Tapping the area hides the popup and, when
 * the flag is set and LocationManager.IsVisiting is false, opens GoldBarTutorialPopup.
 */
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;
using MelleVel.State;
using Zenject;
using MelleVel.State.Elements;
using TMPro;

namespace MelleVel.Scenes.Game.Popups.Metacurrency
{
	public class MetacurrencyDescriptionPopup : BasePopup
	{
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI DescriptionLabel;
        protected bool ShowTutorial { get; set; }

        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;
        protected GameScene GameScene;
        protected DestinationEventManager DestinationEventManager;
        protected LocationManager LocationManager;

        public void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            
        }

        public void OnTapAreaClicked()
        {
            ManualHide();

            // The flag is cleared before opening the tutorial, so later taps in the same showing
            // do not open it again.
            if (!LocationManager.IsVisiting && ShowTutorial)
            {
                ShowTutorial = false;
                GameScene.ControllerSettings.PopupManager.GoldBarTutorialPopup.Show();
            }
        }

        /// <summary>
        /// Stores the flag before the base Show so OnTapAreaClicked sees the value for this
        /// showing.
        /// </summary>
        public void Show(bool ShowTutorial, bool Force = false)
        {
            this.ShowTutorial = ShowTutorial;
            base.Show(Force);
        }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager, GameScene gameScene, DestinationEventManager destinationEventManager, LocationManager locationManager)
        {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            GameScene = gameScene;
            DestinationEventManager = destinationEventManager;
            LocationManager = locationManager;
        }
    }
}
