/*
 * Shows the gold bar button once the gold bar HUD is unlocked and the player is not visiting, and
 * opens the item store when the button is clicked. Construct receives the dependencies by
 * injection and must run before OnEnable, which subscribes through PlayerStateManager. The first
 * time the button is shown, a one-off coroutine waits for crate processing and for the crate and
 * strain popups to close. It then shows the metacurrency description popup.
 */
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.Scenes.Game;
using MelleVel.State;
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.ItemDecoration
{
    public class ItemDecorationButtonController : MonoBehaviour
    {

        public OpacityContainer ItemDecorationTipContainer;
        public GameObject ParentContainer;

        protected ItemDecorationManager ItemDecorationManager;
        protected GameScene GameScene;
        protected PlayerStateManager PlayerStateManager;
        protected LocationManager LocationManager;

        //PUBLIC

        public void OnEnable()
        {
            // Each enable subscribes anew, and TakeUntilDisable ends the subscription when the
            // object is disabled.
            PlayerStateManager.State.GoldBarHudUnlocked
                .TakeUntilDisable(gameObject)
                .Subscribe(OnGoldBarUnlocked)
                .AddTo(this);
        }

        protected void OnGoldBarUnlocked(bool GoldBarUnlocked)
        {
            if (GoldBarUnlocked && !LocationManager.IsVisiting)
            {
                // This line is only reached with true, so this method shows the container but
                // never hides it.
                ParentContainer.SetActiveOptimized(GoldBarUnlocked);

                //Show ToolTip
                if (!this.PlayerStateManager.State.GoldBarTutorialShown)
                {
                    // The flag is set before the coroutine starts, so the tooltip is not retried
                    // if the object is disabled before it appears.
                    this.PlayerStateManager.State.GoldBarTutorialShown = true;
                    this.StartCoroutine(this.ShowToolTip(2f));
                }
            }
        }

        protected IEnumerator ShowToolTip(float WaitDelay)
        {

            yield return new WaitForSeconds(WaitDelay);

            while (this.PlayerStateManager.IsProcessingCrates)
            {
                // Yielding a plain value waits one frame before checking again.
                yield return true;
            }

            var PopupManager = this.GameScene.ControllerSettings.PopupManager;
            while (PopupManager.CrateOpenPopup.IsActiveInHierarchy
                || PopupManager.StrainUpgradePopup.IsActiveInHierarchy)
            {
                yield return true;
            }

            yield return new WaitForEndOfFrame();

            this.GameScene.ControllerSettings.PopupManager.MetacurrencyDescriptionPopup.Show(true, false);
        }

        public void OnClicked()
        {
            // Does nothing when no interface is set or the player is harvesting.
            if (this.GameScene.GameInterface.HasValue
                && this.GameScene.GameInterface.Value != GameInterfaceType.Harvesting)
            {
                this.GameScene.ControllerSettings.PopupManager.ItemStorePopup.Show(false);
            }
        }

        [Inject]
        public void Construct(GameScene gameScene, 
            ItemDecorationManager itemDecorationManager,
            PlayerStateManager playerStateManager,
            LocationManager locationManager)
        {
            this.GameScene = gameScene;
            this.PlayerStateManager = playerStateManager;
            this.ItemDecorationManager = itemDecorationManager;
            this.LocationManager = locationManager;
        }

    }


}
