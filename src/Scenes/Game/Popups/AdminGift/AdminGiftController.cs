using MelleVel.Base;
using MelleVel.Dependency;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using MelleVel.SpecialOffers;
using MelleVel.State;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.AdminGift
{
    public class AdminGiftController : MonoBehaviour
    {
        public GameInterfaceBasedVisibility GameInterfaceComponent;
        
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager  PlayerStateManager;
        protected DependencyManager   DependencyManager;
        
        protected GameScene GameScene;

        [Inject]
        public void Construct(GameSettingsManager GameSettingsManager, PlayerStateManager PlayerStateManager, DependencyManager DependencyManager, GameScene GameScene)
        {
            this.GameSettingsManager = GameSettingsManager;
            this.PlayerStateManager  = PlayerStateManager;
            this.DependencyManager   = DependencyManager;
            this.GameScene           = GameScene;
        }

        public void OnEnable()
        {
            this.CheckForAdminGift();
        }

        /// <summary>
        /// Shows a pending gift only when it belongs to the current location; a gift for another
        /// location stays cached until that location is active.
        /// </summary>
        public void CheckForAdminGift()
        {
            var AdminGift = this.PlayerStateManager.StateMeta.CacheGift;
            
            if (AdminGift == null) { return; }

            if (AdminGift.LocationID != this.PlayerStateManager.CurrentLocationID) { return; }
            
            // The gift is shown as a delayed, high-priority popup that hides the previous one.
            this.GameScene.ControllerSettings.PopupManager.AdminGiftPopup.Show(
                new PopupTrigger
                {
                    Priority = PopupTrigger.Priorities.AdminGiftReward,
                    DelayedExecution = true,
                    HidePreviousPopupOnShow = true
                }, 
                AdminGift, 
                () =>
                {
                    // The cached gift is cleared only from the popup callback, so a gift whose
                    // popup never completes is offered again on the next enable.
                    this.PlayerStateManager.StateMeta.CacheGift = null;
                });
        }
        
    }
}
