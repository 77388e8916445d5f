/*
 * Popup for a one-time reward tied to connecting to Facebook. The pending reward and a claimed
 * flag both live in player state, and Show opens only while the flag is unset. On enable the popup
 * shows either the connect view or the claimed-reward view, depending on the Facebook connection.
 * Claiming pauses saving, gives the reward at the screen centre and waits for the crate-open popup
 * to close. It then logs an analytics event, clears the reward, sets the claimed flag, releases
 * the save pause and hides. Connect_Clicked runs the same login flow as the plain connect popup.
 */
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Facebook;
using MelleVel.GameTime;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.Doopers;
using MelleVel.Settings;
using MelleVel.State;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.FacebookConnect
{
    public class FacebookPromotionalDronePopup : BasePopup
    {
        public TextMeshProUGUI CaptionLabel;

        public TextMeshProUGUI TextTitle;

        public Image ImageIcon;

        public GameObject ContainerQuantity;
        public TextMeshProUGUI TextQuantity;

        public GameObject[] FacebookIncentiveContainer;
        public GameObject[] FacebookConnectedContainer;

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected FacebookManager FacebookManager;
        protected AssetResources AssetResources;
        protected GameScene GameScene;

        public override GameInterfaceType? FixedLeftInterfaceType => GameInterfaceType.Gameplay;

        /// <summary>
        /// Reads and writes player state directly, so the popup holds no copy of the reward.
        /// </summary>
        public FacebookIncentiveReward RewardState
        {
            get
            {
                return PlayerStateManager.State.FacebookIncentiveReward;
            }
            set
            {
                PlayerStateManager.State.FacebookIncentiveReward = value;
            }
        }
        public bool CanRewardUser
        {
            get
            {
                return (!PlayerStateManager.State.FacebookIncentiveRewarded);
            }
        }

        /// <summary>
        /// True only when the reward is unclaimed, exists, is still within DroneRewardExpireTime
        /// seconds of its assignment by device time, and Facebook is connected. Example: with an
        /// expiry of 3600, a reward assigned 100 s ago is pending, but one assigned 4000 s ago is
        /// not.
        /// </summary>
        public bool IsRewardPending
        {
            get
            {
                if (PlayerStateManager.State.FacebookIncentiveRewarded)
                {
                    return false;
                }
                if (RewardState != null)
                {
                    var TimeSpan = TimeManager.DeviceTime.Subtract(RewardState.AssignedAt);
                    if (TimeSpan.TotalSeconds <= GameSettingsManager.CurrentLocationDefaults.DroneRewardExpireTime && FacebookManager.IsConnected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Ignored once the reward has been claimed; it returns this so Show can be chained.
        /// </summary>
        public FacebookPromotionalDronePopup SetReward(FacebookIncentiveReward Reward)
        {
            if (!PlayerStateManager.State.FacebookIncentiveRewarded)
            {
                RewardState = Reward;
            }
            return this;
        }
        public override void Show(bool ForceShow = false, bool? OverrideHidePreviousPopup = default(bool?))
        {
            // If the reward has been claimed, both properties are false and the popup stays
            // closed. Otherwise CanRewardUser is true and the popup opens.
            if ((!CanRewardUser && !IsRewardPending))
                return;
            base.Show(ForceShow, OverrideHidePreviousPopup);
        }

        public void OnEnable()
        {
            // Claim_Clicked hides these two objects, so they are switched back on here, or a
            // reopened popup would appear empty.
            Overlay.SetActiveOptimized(true);
            Container.SetActiveOptimized(true);

            // Connected players see the claim view and unconnected players the connect view. The
            // manual-hide flag is true only while not connected.
            FacebookIncentiveContainer.SetActiveOptimized(!FacebookManager.IsConnected);
            FacebookConnectedContainer.SetActiveOptimized(FacebookManager.IsConnected);
            IsManualHideTriggerAllowed.Value = !FacebookManager.IsConnected;

			var CaptionParameters = new LocalizedTextParameters();
			// The caption's "time" parameter is the reward expiry, for example 3600 seconds
			// rendered as a readable one-hour string.
			var DroneDuration = TimeSpan.FromSeconds(GameSettingsManager.CurrentLocationDefaults.DroneRewardExpireTime);
			
			CaptionParameters.SetText("[#Popups.FacebookPromotionalDrone.Caption]");
			CaptionParameters.SetParameters(new Dictionary<string, string> {{"time", DroneDuration.ToReadableString()}});
			
			var CaptionText = LocalizationManager.Resolve(CaptionParameters);
			
			CaptionLabel.SetLocalText(CaptionText);

            if (RewardState != null)
            {
                // The quantity badge appears only for values above 1, although its text is always
                // written.
                bool IsValueVisible = RewardState.Value > 1;
                ContainerQuantity.SetActiveOptimized(IsValueVisible);
                TextQuantity.SetLocalText(RewardState.Value.ToString(true));
                TextTitle.SetLocalText(AssetResources.GetRewardTitle(RewardState.Type));
                ImageIcon.sprite = AssetResources.GetIcon(RewardState.Type);
            }
        }

        public void Claim_Clicked()
        {
            // Only the visuals are hidden, and the popup itself stays active, because deactivating
            // it would stop the claim coroutine on this MonoBehaviour.
            Overlay.SetActiveOptimized(false);
            Container.SetActiveOptimized(false);

            // Saving stays paused until the coroutine has updated state, and the lock is released
            // through the callback at either exit.
            var SaveLock = PlayerStateManager.PlayerStateSaveManager.Pause();

            StartCoroutine(Claim_Clicked_Async(() =>
            {
                SaveLock.SafeDispose();
            }));
        }

        public IEnumerator Claim_Clicked_Async(Action CallBack)
        {
            // With no reward, this runs the callback to release the save lock and closes the
            // popup.
            if (RewardState == null)
            {
                CallBack?.Invoke();
                ManualHide();
                yield break;
            }
            GameScene.ControllerSettings.DoopersController.GiveReward(GameScene.LayoutReferences.CenterScreenPosition, RewardState.Type, RewardState.Value);
            yield return new WaitForEndOfFrame();
            // Yields one frame at a time while the crate-open popup is active in the hierarchy.
            while (GameScene.ControllerSettings.PopupManager.CrateOpenPopup.IsActiveInHierarchy)
            {
                yield return true;
            }
            // The analytics event must be sent before RewardState is cleared, because SendEvent
            // reads its type and value.
            SendEvent(RewardState);
            RewardState = null;
            // Once the flag is set, CanRewardUser and IsRewardPending are both false, so later
            // Show calls and SetReward calls do nothing.
            PlayerStateManager.State.FacebookIncentiveRewarded = true;
            CallBack?.Invoke();
            ManualHide();
        }

        public void Connect_Clicked()
        {
            if (!PlayerStateManager.IsConnectedToInternet)
            {
                ManualHide();
                PlayerStateManager.PromptIfOffline();
                return;
            }
            // Buttons are disabled before login starts, so repeated taps cannot start overlapping
            // logins. The delayed restore brings them back after two seconds even without a
            // result.
            DisableButtons();
            FacebookManager.AddLoginSuccess(() => { ManualHide(); }, true);
            FacebookManager.AddLoginFailed(() => { RestoreButtons(); });
            StartCoroutine(RestoreButtonsAfterDelay());
            FacebookManager.Login();
        }

        public IEnumerator RestoreButtonsAfterDelay()
        {
            yield return new WaitForSeconds(2f);
            yield return new WaitForEndOfFrame();
            RestoreButtons();
        }

        private void SendEvent(FacebookIncentiveReward RewardState)
        {
            // The value is formatted with the same ToString(true) overload used for the on-screen
            // quantity.
            AnalyticsManager.SendEvent("FacebookIncentiveReceived", new Dictionary<string, object>() {
                {
                    "RewardType",
                    RewardState.Type
                }, {
                    "RewardValue",
                    RewardState.Value.ToString(true)
                }
            });
        }

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, FacebookManager facebookManager, AssetResources assetResources, GameScene gameScene)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            AnalyticsManager = analyticsManager;
            FacebookManager = facebookManager;
            AssetResources = assetResources;
            GameScene = gameScene;
        }
    }
}
