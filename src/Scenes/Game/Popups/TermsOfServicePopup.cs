/*
 * Shows the terms and privacy prompt and records the player's acceptance. Acceptance is stored
 * once with a UTC timestamp and then passed on as consent to notifications, analytics, attribution
 * and the ad adapter before the popup hides. The two link buttons open the URLs given in the
 * current location defaults.
 */
using UnityEngine.UI;
using MelleVel.Extensions;
using MelleVel.Base;
using System;
using MelleVel.Settings;
using MelleVel.Notification;
using MelleVel.Persisting;
using MelleVel.State;
using Zenject;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;

namespace Mellevel.Scenes.Game.Popups
{
    public class TermsOfServicePopup : BasePopup
    {
        protected GameSettingsManager GameSettingsManager;
        protected NotificationManager NotificationManager;
        protected AttributionManager AttributionManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected StageManager StageManager;
        protected AdsManager AdsManager;

        /// <summary>
        /// Other popups wait in the queue until the terms are answered.
        /// </summary>
        public override bool IsAutoHideTriggerAllowed { get { return false; } }

        /// <summary>
        /// Only the first acceptance stores the flag and date and refreshes consent. Later clicks
        /// just hide the popup.
        /// </summary>
        public void OnAcceptButtonClicked()
        {
            if (!PlayerStateManager.TermsAccepted)
            {
                PlayerStateManager.TermsAccepted = true;

                // Save the current timestamp, in UTC to avoid timezone issues
                PlayerStateManager.State.TermsAcceptanceDate = System.DateTime.UtcNow;

                // Refresh GDPR Consent
                NotificationManager.RefreshConsent();
                AnalyticsManager.RefreshConsent();
                AttributionManager.RefreshConsent();
                AdsManager.IronSourceAdapter.RefreshConsent();
                AnalyticsManager.SendGDPRProperties();
            }
            ManualHide();
        }

        public void OnTermsButtonClicked()
        {
            // The link opens only when StageManager reports a non-null active scene. The cast in
            // the GameScene property throws if that scene is of another type.
            if (GameScene != null)
            {
                GameSettingsManager.OpenURL(GameSettingsManager.CurrentLocationDefaults.TermsOfServicePageUrl);
            }
        }

        public void OnPrivacyButtonClicked()
        {
            if (GameScene != null)
            {
                GameSettingsManager.OpenURL(GameSettingsManager.CurrentLocationDefaults.PrivacyPolicyPageUrl);
            }
        }

        /// <summary>
        /// Read from the stage manager's active scene each time it is accessed, so it always
        /// reflects the scene current at that moment.
        /// </summary>
        GameScene GameScene => (GameScene)StageManager.ActiveScene;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, NotificationManager notificationManager,
            AttributionManager attributionManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager,
            StageManager stageManager, AdsManager adsManager)
        {
            GameSettingsManager = gameSettingsManager;
            NotificationManager = notificationManager;
            AttributionManager = attributionManager;
            PlayerStateManager = playerStateManager;
            AnalyticsManager = analyticsManager;
            StageManager = stageManager;
            AdsManager = adsManager;
        }
    }
}
