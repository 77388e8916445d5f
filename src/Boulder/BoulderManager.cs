/*
 * Coordinates boulder popups, joining, travel and the countdown of unlock cooldowns. Each popup
 * method first resolves the active game scene through StageManager and does nothing when none is
 * active; the unlock and tutorial popups also stop when offline, after IsConnectedToInternet has
 * shown the must-be-online popup. UnlockBoulder and TravelTo both go through JoinBoulder first,
 * which creates the player's boulder state and reports the join to analytics.
 * AddLocationIndependentSeconds feeds elapsed time into OnAddSeconds for every configured boulder.
 * On each game scene load, one queued boulder is travelled to if the player is not visiting
 * elsewhere.
 */
using MelleVel.Boulder.Popups;
using MelleVel.Boulder.Setting;
using MelleVel.IAP;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Persisting;
using MelleVel.Persisting.Base;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.State;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace MelleVel.Boulder
{
    /// <summary>
    ///     Manages the state and progress of boulders within the game, including joining, unlock cooldowns and travel.
    /// </summary>
    public class BoulderManager : BasePersistingSubManager, ITrackLocationIndependentTime
    {
        /// <summary>
        /// Zenject calls this on injection, and every manager must be set before the other methods
        /// run, since none of them null-checks these fields.
        /// </summary>
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, StageManager stageManager, LocationManager locationManager, AnalyticsManager analyticsManager, IAPManager iAPManager, PlayerStateManager playerStateManager)
        {
            GameSettingsManager = gameSettingsManager;
            StageManager = stageManager;
            LocationManager = locationManager;
            AnalyticsManager = analyticsManager;
            IAPManager = iAPManager;
            PlayerStateManager = playerStateManager;
        }
        protected LocationManager LocationManager;
        protected GameSettingsManager GameSettingsManager;
        protected StageManager StageManager;
        protected AnalyticsManager AnalyticsManager;
        protected IAPManager IAPManager;
        protected PlayerStateManager PlayerStateManager;
        /// <summary>
        /// Read from the game settings on every access, so it always reflects the current settings
        /// list.
        /// </summary>
        public List<BoulderSetting> BoulderSettings
        {
            get
            {
                return GameSettingsManager.Setting.BoulderSettings;
            }
        }
        /// <summary>
        /// Boulders waiting for travel; OnGameSceneLoaded dequeues at most one per scene load, and
        /// only when the player is not visiting.
        /// </summary>
        protected Queue<BoulderSetting> QueuedBoulderLocations = new Queue<BoulderSetting>();

        /// <summary>
        /// The force flag is passed straight to the popup's Show.
        /// </summary>
        public void ShowBoulderUnlockPopup(BoulderSetting BoulderSetting, bool force)
        {
            if (GameScene == null)
                return;
            if (!IsConnectedToInternet())
                return;
            var BoulderUnlockPopup = GameScene.ControllerSettings.PopupManager.GetBoulderPopup<BoulderUnlockPopup>(BoulderSetting);
            if (BoulderUnlockPopup == null)
                return;
            BoulderUnlockPopup.Show(force);
        }

        /// <summary>
        ///     Shows the tutorial popup for the given boulder.
        /// </summary>
        public void ShowBoulderTutorialPopup(BoulderSetting BoulderSetting)
        {
            if (GameScene == null)
                return;
            if (!IsConnectedToInternet())
                return;
            var BoulderTutorialPopup = GameScene.ControllerSettings.PopupManager.GetBoulderPopup<BoulderTutorialPopup>(BoulderSetting);
            if (BoulderTutorialPopup == null)
                return;
            BoulderTutorialPopup.Show(false);
        }

        /// <summary>
        /// Unlike the unlock and tutorial popups, this one does not require an internet connection.
        /// </summary>
        public void ShowBoulderCashInfoPopup(BoulderSetting BoulderSetting)
        {
            if (GameScene == null)
                return;
            var BoulderCashDescriptionPopup = GameScene.ControllerSettings.PopupManager.GetBoulderPopup<BoulderCashDescriptionPopup>(BoulderSetting);
            if (BoulderCashDescriptionPopup == null)
                return;
            BoulderCashDescriptionPopup.Show(false);
        }

        /// <summary>
        ///     Checks if the connection to the internet is active and if not, shows a popup to inform the user.
        /// </summary>
        public bool IsConnectedToInternet()
        {
            bool IsConnected = PlayerStateManager.IsConnectedToInternet;
            // The offline popup is shown forced; the false result still reaches callers, which
            // stop there.
            if (!IsConnected)
            {
                if (GameScene != null)
                    GameScene.ControllerSettings.PopupManager.MustBeOnlinePopup.Show(true);
            }
            return IsConnected;
        }

        /// <summary>
        ///     Handles logic for when the game scene has finished loading.
        /// </summary>
        public override void OnGameSceneLoaded()
        {
            var VisitingBoulderSetting = LocationManager.VisitingBoulderSetting;
            // The && short-circuit means VisitingBoulderSetting is only read after
            // IsVisitingBoulder passes, and the tutorial shows on each load while HasSeenTutorial
            // stays false.
            if (LocationManager.IsVisitingBoulder && VisitingBoulderSetting.HasPlayerJoined)
            {
                if (VisitingBoulderSetting.BoulderState.HasSeenTutorial == false)
                {
                    ShowBoulderTutorialPopup(VisitingBoulderSetting);
                }
            }
            if (LocationManager.IsVisiting == false && QueuedBoulderLocations.Count > 0)
            {
                var Boulder = QueuedBoulderLocations.Dequeue();
                TravelTo(Boulder);
            }
        }

        /// <summary>
        /// Joining comes first so the cooldown check below reads the state JoinBoulder just
        /// created; travel follows only when no cooldown time is left and a game scene is active.
        /// </summary>
        public void UnlockBoulder(BoulderSetting BoulderSetting, BoulderPurchaseMethod PurchaseMethod)
        {
            if (BoulderSetting.HasPlayerJoined == false)
            {
                JoinBoulder(BoulderSetting, PurchaseMethod);
            }
            if (BoulderSetting.BoulderState.IsUnlockCoolDownTimeLeft == false)
            {
                // The pattern variable is used only as a type test and hides the GameScene
                // property inside this block.
                if (StageManager.ActiveScene is GameScene GameScene)
                {
                    TravelTo(BoulderSetting);
                }
            }
        }

        /// <summary>
        ///     Joins the boulder if the player has not joined yet, creating its state and reporting it to analytics.
        /// </summary>
        protected void JoinBoulder(BoulderSetting BoulderSetting, BoulderPurchaseMethod PurchaseMethod)
        {
            // This guard makes joining idempotent: a second call neither recreates the state nor
            // reports analytics again.
            if (BoulderSetting.HasPlayerJoined)
                return;
            PlayerStateManager.State.BoulderState.CreateBoulderState(BoulderSetting, PurchaseMethod);
            AnalyticsManager.OnJoinedBoulder(BoulderSetting, PurchaseMethod);
        }

        /// <summary>
        ///     Travels to the specified boulder, joining it first if needed.
        /// </summary>
        public void TravelTo(BoulderSetting BoulderSetting)
        {
            if (BoulderSetting.HasPlayerJoined == false)
            {
                // Travelling without a purchase records the join with BoulderPurchaseMethod.None.
                JoinBoulder(BoulderSetting, BoulderPurchaseMethod.None);
            }
            LocationManager.TravelToEventRoutine(BoulderSetting);
        }

        /// <summary>
        ///     Adds locationindependent cooldown seconds to all boulders
        /// </summary>
        public void AddLocationIndependentSeconds(double TimePassed)
        {
            var BoulderSettings = GameSettingsManager.Setting.BoulderSettings;
            foreach (var BoulderSetting in BoulderSettings)
            {
                OnAddSeconds(BoulderSetting, TimePassed);
            }
        }

        /// <summary>
        ///     Adds the given time to the boulder cooldown left
        /// </summary>
        public void OnAddSeconds(BoulderSetting BoulderSetting, double TimePassed)
        {
            // Boulders the player has not joined are skipped, as their state is only created by
            // JoinBoulder.
            if (BoulderSetting.HasPlayerJoined)
            {
                if (BoulderSetting.BoulderState.UnlockCoolDownTimeLeft.Value > 0)
                {
                    // Example: 30 seconds left and 45 passed gives -15, which clamps to 0 and
                    // shows the toast; 30 left and 10 passed stores 20 with no toast; 30 left and
                    // 30 passed stores exactly 0, also without a toast, because only a negative
                    // result takes this branch.
                    var TimeLeft = BoulderSetting.BoulderState.UnlockCoolDownTimeLeft.Value - TimePassed;
                    if (TimeLeft < 0)
                    {
                        TimeLeft = 0;
                        if (GameScene != null)
                        {
                            Sprite BoulderIcon = null;
                            // The icon stays null unless the skin bundle has finished downloading
                            // and actually holds a skin.
                            if (BoulderSetting.SkinBundle.HasDownloaded.Value && BoulderSetting.SkinBundle.Skin.Value != null)
                            {
                                BoulderIcon = BoulderSetting.SkinBundle.Skin.Value.DestinationTravelIcon;
                            }
                            LocalizedTextParameters ToastParameters = new LocalizedTextParameters();
                            ToastParameters.SetText("[#Toronto.Unlock.Toast]");
                            GameScene.ShowLevelUpToast(BoulderIcon, ToastParameters);
                        }
                    }
                    BoulderSetting.BoulderState.UnlockCoolDownTimeLeft.Value = TimeLeft;
                }
            }
        }

        /// <summary>
        ///     Retrieves the currently active  game scene for direct control or update triggering.
        /// </summary>
        protected GameScene GameScene
        {
            get
            {
                // Returns null for any other scene type, which is what every GameScene null check
                // in this class relies on.
                return StageManager.ActiveScene is GameScene ? StageManager.ActiveScene as GameScene : null;
            }
        }
    }
}
