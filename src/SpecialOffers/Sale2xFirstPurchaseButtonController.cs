/*
 * Shows or hides the first-purchase double sale button according to Sale2xFirstPurchaseManager,
 * updating its countdown on a one-second tick, and opens the game menu when clicked.
 */
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.SpecialOffers
{
    /// <summary>
    /// Controller for the Double Sale For First Purchase
    /// </summary>
    public class Sale2xFirstPurchaseButtonController : MonoBehaviour
    {
        public GameObject contentRoot;

        public TextMeshProUGUI countdownLabel;
        
        protected Sale2xFirstPurchaseManager Sale2xFirstPurchaseManager;
        protected GameScene GameScene;

        public void OnEnable()
        {
            //ticker
            Observable
                .Timer(System.TimeSpan.FromSeconds(1))
                .TakeUntilDisable(gameObject)
                .Repeat()
                .Subscribe(_ =>
                {
                    Refresh();
                })
                .AddTo(this);
        }

        /// <summary>
        /// refresh visual once every tick of 1 second
        /// </summary>
        protected void Refresh()
        {
            var showRoot = false;
            if (Sale2xFirstPurchaseManager.IsSaleActive)
            {
                showRoot = true;

                // SaleTimeRemaining is treated as seconds and formatted as a readable duration.
                countdownLabel.SetLocalText(
                    System.TimeSpan.FromSeconds(Sale2xFirstPurchaseManager.SaleTimeRemaining).ToReadableString());
            }
            else
            {
                showRoot = false;
            }

            // The root is hidden whenever the sale is inactive, and the last countdown text is
            // left untouched.
            contentRoot.SetActiveOptimized(showRoot);
        }

        /// <summary>
        /// When clicked open the menu 
        /// </summary>
        public void OnButtonClicked()
        {
            GameScene.ToggleMenu();
        }
        
        [Inject]
        public void Construct(
            Sale2xFirstPurchaseManager sale2xFirstPurchaseManager,
            GameScene gameScene)
        {
            this.Sale2xFirstPurchaseManager = sale2xFirstPurchaseManager;
            this.GameScene = gameScene;
        }
    }
}
