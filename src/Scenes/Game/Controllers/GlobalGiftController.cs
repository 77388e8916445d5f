using System.Linq;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.Settings;
using MelleVel.SpecialOffers;
using MelleVel.State;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Controllers
{
    /// <summary>
    /// Global gifts come with the server config and are meant for every player. The gift object in
    /// the scene shows while a gift for the current location is running and not yet received; a
    /// tap on it (GlobalGiftComponent) opens the admin gift popup with that gift.
    /// </summary>
    public class GlobalGiftController : MonoBehaviour
    {
        /// <summary>
        /// The tappable gift, the object holding GlobalGiftComponent.
        /// </summary>
        public GameObject GiftContainer;

        /// <summary>
        /// Gifts start and expire while the game runs, so availability is checked again at this
        /// interval.
        /// </summary>
        public float RefreshInterval = 30f;

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected GameScene GameScene;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, GameScene gameScene)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            GameScene = gameScene;
        }

        /// <summary>
        /// The first gift, in config order, that has started, has not expired, belongs to the
        /// current location and whose key the player has not received; null when there is none.
        /// </summary>
        public GlobalAdminGift ActiveGift
        {
            get
            {
                var Gifts = GameSettingsManager.Config.GlobalGifts;
                if (Gifts == null)
                {
                    return null;
                }

                var Received = PlayerStateManager.GetGlobalGiftsReceived();
                long Now = TimeManager.Time;

                return Gifts.Where(x => x != null
                        && !string.IsNullOrEmpty(x.Key)
                        && !Received.Contains(x.Key)
                        && x.StartsAt <= Now
                        && Now < x.ExpiresAt
                        && x.LocationID == PlayerStateManager.CurrentLocationID)
                    .FirstOrDefault();
            }
        }

        public void OnEnable()
        {
            InvokeRepeating("Refresh", 0f, RefreshInterval);
        }

        public void OnDisable()
        {
            CancelInvoke("Refresh");
        }

        public void Refresh()
        {
            GiftContainer.SetActiveOptimized(ActiveGift != null);
        }

        /// <summary>
        /// The gift is recorded as received once the player accepts it in the popup, so closing
        /// the popup another way leaves it to be opened again.
        /// </summary>
        public void OnGiftClicked()
        {
            var Gift = ActiveGift;
            if (Gift == null)
            {
                Refresh();
                return;
            }

            GameScene.ControllerSettings.PopupManager.AdminGiftPopup.Show(
                new PopupTrigger
                {
                    Priority = PopupTrigger.Priorities.AdminGiftReward,
                    DelayedExecution = true,
                    HidePreviousPopupOnShow = true
                },
                Gift,
                () =>
                {
                    PlayerStateManager.AddGlobalGiftReceived(Gift);
                    Refresh();
                });
        }
    }
}
