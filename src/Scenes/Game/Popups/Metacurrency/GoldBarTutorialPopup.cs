/*
 * Popup about gold bars whose button closes it and opens the item store popup; Refresh, called on
 * enable, does nothing.
 */
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.State;
using Zenject;
using MelleVel.State.Elements;
using TMPro;

namespace MelleVel.Scenes.Game.Popups.Metacurrency
{
	public class GoldBarTutorialPopup : BasePopup
	{
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI DescriptionLabel;

        protected PlayerStateManager PlayerStateManager;
        protected GameScene GameScene;

        public void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {

        }

        public void OnItemDecorationButtonClicked()
        {
            // Hides itself first, then asks the popup manager to show the item store.
            ManualHide();

            GameScene.ControllerSettings.PopupManager.ItemStorePopup.Show();
        }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameScene gameScene)
        {
            PlayerStateManager = playerStateManager;
            GameScene = gameScene;
        }
    }
}
