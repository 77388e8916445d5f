/*
 * Drives the settings panel. Each time the panel is enabled it subscribes to the music and sound
 * states, shows the player ID, adds the optional language and redeem-code buttons once, and
 * redraws the notification, logout and social-reward buttons. Button handlers pass the action to
 * the injected managers for sound, notifications, Facebook, purchases, server and URLs, then call
 * the matching refresh so the toggles show the new state. A gift check sends a server request, and
 * its callbacks either show the gift popup or end in a toast. The social follow handlers grant the
 * location's gem reward and redraw their button.
 */
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.IAP;
using MelleVel.Localization;
using MelleVel.Notification;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using MelleVel.Sound;
using MelleVel.State;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UniRx;
using Zenject;

using GiftGetResponse = MelleVel.Server.Endpoints.Player.Response.GiftGetResponse;
using GiftGet = MelleVel.Server.Endpoints.Player.GiftGet;
using MelleVel.Scenes.Game.Popups.AdminGift;
using MelleVel.Base;

namespace MelleVel.Scenes.Game.Menu.Elements
{
    public class SettingsController : MonoBehaviour
    {
        public GameObject PrivacyPolicyButton;
        /// <summary>
        /// Overlays shown when the matching option is off; the handlers below activate them with
        /// the negated state.
        /// </summary>
        public GameObject BatterySaverOff;
        public GameObject MusicOff;
        public GameObject SoundOff;
        public GameObject PushReminderOff;
        public GameObject SyncContainer;
        public GameObject LogoutContainer;
        public GameObject RestorePurchasesContainer;

        /// <summary>
        /// Each social network has a gems variant, shown until the player has liked or followed and
        /// carrying a localized reward text, and a visit variant shown afterwards.
        /// </summary>
        public TextMeshProUGUI FacebookGemsVersionText;
        public TextMeshProUGUI TwitterGemsVersionText;
        public TextMeshProUGUI InstagramGemsVersionText;
        public GameObject FacebookGemsVersion;
        public GameObject FacebookVisitVersion;
        public GameObject TwitterGemsVersion;
        public GameObject TwitterVisitVersion;
        public GameObject InstagramGemsVersion;
        public GameObject InstagramVisitVersion;

        public TextMeshProUGUI PlayerIDText;

        /// <summary>
        /// Buttons added at runtime go here, the parent of the logout row, so they sit beside the
        /// fixed setting rows.
        /// </summary>
        public RectTransform ButtonsContainer {
            get {
                return LogoutContainer.transform.parent as RectTransform;
            }
        }
        protected LanguageButtonController LanguageButtonController;
        protected RedeemCodeButtonController RedeemCodeButtonController;

        /// <summary>
        /// Static, so the product scan runs once and every later panel instance reuses the result;
        /// null means it has not been computed yet.
        /// </summary>
        protected static bool? HasNonConsumablePurchases;

        private FacebookManager FacebookManager;
        private PlayerStateManager PlayerStateManager;
        private IAPManager IAPManager;
        private SoundManager SoundManager;
        private GameScene GameScene;
        private GameSettingsManager GameSettingsManager;
        private ServerManager ServerManager;
        private NotificationManager NotificationManager;
        private DiContainer DiContainer;
        private LocalizationManager LocalizationManager;

        /// <summary>
        /// Runs on every open; the subscriptions end when the panel is disabled.
        /// </summary>
        public void OnEnable() {
            // AddTo(this) also disposes these subscriptions if the component is destroyed while it
            // is enabled.
            SoundManager.MusicState.TakeUntilDisable(gameObject).Subscribe(OnMusicStateChanged).AddTo(this);
            SoundManager.SoundState.TakeUntilDisable(gameObject).Subscribe(OnSoundStateChanged).AddTo(this);
            PlayerIDText.SetLocalText(PlayerStateManager.GetPlayerID());

            // The language button is added only when more than one language is supported. The null
            // check stops a second copy of the prefab from being created on later openings,
            // because the first instance stays under ButtonsContainer.
            if (LocalizationManager.SupportedLanguagesKeys.Count > 1 && LanguageButtonController == null) {
                LanguageButtonController = DiContainer.InstantiatePrefabResourceForComponent<LanguageButtonController>("Prefabs/Elements/[Preset] Settings Language", ButtonsContainer);
            }

            // Same one-time creation as the language button, controlled by the
            // RedeemCodeIconActive default.
            if (RedeemCodeButtonController == null && GameSettingsManager.Setting.Defaults.RedeemCodeIconActive) {
                RedeemCodeButtonController = DiContainer.InstantiatePrefabResourceForComponent<RedeemCodeButtonController>("Prefabs/Elements/[Preset] Settings Redeem Code", ButtonsContainer);
            }

            PrivacyPolicyButton.SetActive(!GameSettingsManager.CurrentLocationDefaults.TermsDisabled);
            // True when at least one configured product is non-consumable or a subscription.
            if (HasNonConsumablePurchases == null) {
                HasNonConsumablePurchases = IAPManager.ProductSettings.Where(x => x.ProductType == ProductType.NonConsumable || x.ProductType == ProductType.Subscription).Count() > 0;
            }
            bool ShouldAskForPurchase = false;
            RestorePurchasesContainer.SetActiveOptimized(ShouldAskForPurchase && HasNonConsumablePurchases != false && HasNonConsumablePurchases == true);

            // Runs after the optional buttons are created, so the panel's state is drawn after its
            // buttons are in place.
            Refresh();
            RefreshFacebookButtonText();
            RefreshTwitterButtonText();
            RefreshInstagramButtonText();
        }

        /// <summary>
        /// Called again after the notification and logout handlers so the panel matches their
        /// result right away.
        /// </summary>
        public void Refresh() {
            // The off overlay shows unless the player is both registered and subscribed. For
            // example, a player who is registered but unsubscribed still sees it.
            PushReminderOff.gameObject.SetActive(!NotificationManager.RegisteredForNotifications || !NotificationManager.SubscribedForNotifications);
            // The logout row exists only while Facebook is connected.
            LogoutContainer.gameObject.SetActive(FacebookManager.IsConnected);
        }

        /// <summary>
        /// Shows the gems variant until FacebookLiked is set. The reward text is resolved from a
        /// localized template, with its "gems" parameter filled from the current location's
        /// FacebookLikeGemsReward; a reward of 5 is passed in as the string "5".
        /// </summary>
        protected void RefreshFacebookButtonText() {
            FacebookGemsVersion.SetActiveOptimized(!PlayerStateManager.State.FacebookLiked);
            FacebookVisitVersion.SetActiveOptimized(PlayerStateManager.State.FacebookLiked);

            LocalizedTextParameters localizedTextParameters = new LocalizedTextParameters();
            localizedTextParameters.SetText("[#Popups.Settings.Button.Facebook.Gems]");
            localizedTextParameters.SetParameters(new Dictionary<string, string>() {
                { "gems", GameSettingsManager.CurrentLocationDefaults.FacebookLikeGemsReward.ToString() }
            });
            string GemsText = LocalizationManager.Resolve(localizedTextParameters);
            FacebookGemsVersionText.SetLocalText(GemsText);
        }

        /// <summary>
        /// Same pattern as the Facebook button, driven by TwitterFollowed and
        /// TwitterFollowGemsReward.
        /// </summary>
        protected void RefreshTwitterButtonText() {
            TwitterGemsVersion.SetActiveOptimized(!PlayerStateManager.State.TwitterFollowed);
            TwitterVisitVersion.SetActiveOptimized(PlayerStateManager.State.TwitterFollowed);

            LocalizedTextParameters localizedTextParameters = new LocalizedTextParameters();
            localizedTextParameters.SetText("[#Popups.Settings.Button.Twitter.Gems]");
            localizedTextParameters.SetParameters(new Dictionary<string, string>() {
                { "gems", GameSettingsManager.CurrentLocationDefaults.TwitterFollowGemsReward.ToString() }
            });
            string GemsText = LocalizationManager.Resolve(localizedTextParameters);
            TwitterGemsVersionText.SetLocalText(GemsText);
        }

        /// <summary>
        /// Same pattern as the Facebook button, driven by InstagramFollowed and
        /// InstagramFollowGemsReward.
        /// </summary>
        protected void RefreshInstagramButtonText() {
            InstagramGemsVersion.SetActiveOptimized(!PlayerStateManager.State.InstagramFollowed);
            InstagramVisitVersion.SetActiveOptimized(PlayerStateManager.State.InstagramFollowed);

            LocalizedTextParameters localizedTextParameters = new LocalizedTextParameters();
            localizedTextParameters.SetText("[#Popups.Settings.Button.Instagram.Gems]");
            localizedTextParameters.SetParameters(new Dictionary<string, string>() {
                { "gems", GameSettingsManager.CurrentLocationDefaults.InstagramFollowGemsReward.ToString() }
            });
            string GemsText = LocalizationManager.Resolve(localizedTextParameters);
            InstagramGemsVersionText.SetLocalText(GemsText);
        }

        /// <summary>
        /// Receives each value of the music state stream; the overlay is visible when music is off.
        /// </summary>
        protected void OnMusicStateChanged(bool status) {
            MusicOff.SetActive(!status);
        }

        protected void OnSoundStateChanged(bool status) {
            SoundOff.SetActive(!status);
        }

        public void BatterySaverClicked() {

        }

        public void MusicClicked() {
            SoundManager.ToggleMusic();
        }

        public void SoundClicked() {
            SoundManager.ToggleSound();
        }

        public void CreditsClicked() {
            GameSettingsManager.OpenURL(GameSettingsManager.Setting.Defaults.CreditsUrl);
        }

        /// <summary>
        /// The first tap only registers for notifications. Once registered, each tap flips the
        /// subscription. Refresh then redraws the overlay from the new flags.
        /// </summary>
        public void PushReminderClicked() {
            if (!NotificationManager.RegisteredForNotifications) {
                NotificationManager.RegisterForNotifications();
            } else {
                NotificationManager.SetSubscription(!NotificationManager.SubscribedForNotifications);
            }
            Refresh();
        }

        public void RestorePurchasesClicked() {
            IAPManager.RestorePurchases();
        }

        /// <summary>
        /// The toast appears before the request is sent. One of the two callbacks below then
        /// replaces it with the result.
        /// </summary>
        public void CheckGiftsClicked() {
            GameScene.ShowLevelUpToast(null, "[#GameScene.Notification.CheckingGifts]");
            ServerManager.
                Create<GiftGet, GiftGetResponse>().
                Call(this.OnGiftReceivedCallBack, this.OnGiftFailedCallBack);
        }

        private void OnGiftReceivedCallBack(GiftGet Request, GiftGetResponse Response) {
            // A gift for another location is not shown here: as at session start, it is kept in
            // StateMeta.CacheGift until that location is active (the server no longer holds it).
            if (Response.Gift != null && Response.Gift.LocationID == PlayerStateManager.CurrentLocationID) {
                // The popup is queued with the AdminGiftReward priority, delayed execution and
                // hiding of any popup already shown, and it receives the gift itself.
                GameScene.ControllerSettings.PopupManager.AdminGiftPopup.ReleaseCallBack<AdminGiftPopup>().Show(new PopupTrigger() { Priority = PopupTrigger.Priorities.AdminGiftReward, DelayedExecution = true, HidePreviousPopupOnShow = true }, Response.Gift);
            } else {
                // A missing gift and a gift for another location both end in the no-gifts toast;
                // only the second one is cached.
                if (Response.Gift != null) {
                    PlayerStateManager.StateMeta.CacheGift = Response.Gift;
                }
                // A new ServerError is passed only so the failure handler can be reused; the
                // handler ignores its argument.
                OnGiftFailedCallBack(new ServerError());
            }
        }

        private void OnGiftFailedCallBack(ServerError Error) {
            GameScene.ShowLevelUpToast(null, "[#GameScene.Notification.NoGiftsAvailable]");
        }

        public void RateGameClicked() {
            GameScene.ControllerSettings.PopupManager.RateGamePopup.Show(false);
        }

        /// <summary>
        /// The progress-saved toast appears only in the callback, after CheckFacebookLoggedIn has
        /// finished its work.
        /// </summary>
        public void SyncClicked() {
            FacebookManager.CheckFacebookLoggedIn(() => {
                GameScene.ShowLevelUpToast(null, "[#GameScene.Notification.ProgressSaved]");
            });
        }

        /// <summary>
        /// Refresh runs even when the player was not logged in, so the logout row still matches
        /// FacebookManager.IsConnected.
        /// </summary>
        public void LogoutClicked() {
            if (FacebookManager.IsLoggedIn) {
                FacebookManager.Logout();
            }
            Refresh();
        }

        public void StatsClicked() {
            GameScene.ControllerSettings.PopupManager.GameStats.Show(false);
        }

        public void PrivacyPolicyClicked() {
            GameSettingsManager.OpenURL(GameSettingsManager.Setting.Defaults.PrivacyPolicyPageUrl);
        }

        public void SupportPageClicked() {
            SupportClicked();
        }

        public void SupportClicked() {
            // SendEmailSupport reports whether email can be used. If it cannot, the player sees
            // the must-be-online popup instead.
            bool EmailIsSupported = GameSettingsManager.SendEmailSupport(string.Empty);
            if (!EmailIsSupported) {
                GameScene.ControllerSettings.PopupManager.MustBeOnlinePopup.Show(false);
                return;
            }
        }

        /// <summary>
        /// The gem animation starts at the gems-variant button. The refresh at the end switches to
        /// the visit variant only if FacebookLiked is already set, because this method does not set
        /// it.
        /// </summary>
        public void OnFacebookLike() {
            GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(new Controllers.DooperParameters() {
                StartPosition = FacebookGemsVersion.transform.position,
                ShowBefore = true
            });

            // The reward amount is read from the current location's defaults, so the gems granted
            // can differ between locations.
            PlayerStateManager.AddGems((Currency)(long)GameSettingsManager.CurrentLocationDefaults.FacebookLikeGemsReward);
            RefreshFacebookButtonText();
        }

        public void OnTwitterFollow() {
            GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(new Controllers.DooperParameters() {
                StartPosition = TwitterGemsVersion.transform.position,
                ShowBefore = true
            });

            PlayerStateManager.AddGems((Currency)(long)GameSettingsManager.CurrentLocationDefaults.TwitterFollowGemsReward);
            RefreshTwitterButtonText();
        }

        public void OnInstagramFollow() {
            GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(new Controllers.DooperParameters() {
                StartPosition = InstagramGemsVersion.transform.position,
                ShowBefore = true
            });

            PlayerStateManager.AddGems((Currency)(long)GameSettingsManager.CurrentLocationDefaults.InstagramFollowGemsReward);
            RefreshInstagramButtonText();
        }

        /// <summary>
        /// Shortcuts to the active location's settings and saved state.
        /// </summary>
        protected Settings.LocationGameSettings CurrentLocationSetting {
            get {
                return GameSettingsManager.CurrentLocationSettings;
            }
        }

        protected State.GrowLocationState CurrentLocationState {
            get {
                return PlayerStateManager.CurrentLocationState;
            }
        }

        /// <summary>
        /// Zenject method injection. OnEnable and every handler use these fields, so injection has
        /// to finish before the panel is first enabled.
        /// </summary>
        [Inject]
        public void Construct(
            FacebookManager facebookManager,
            PlayerStateManager playerStateManager,
            IAPManager iapManager,
            SoundManager soundManager,
            GameScene gameScene,
            GameSettingsManager gameSettingsManager,
            ServerManager serverManager,
            NotificationManager notificationManager,
            DiContainer diContainer,
            LocalizationManager localizationManager
        ) {
            LocalizationManager = localizationManager;
            FacebookManager = facebookManager;
            PlayerStateManager = playerStateManager;
            IAPManager = iapManager;
            SoundManager = soundManager;
            GameScene = gameScene;
            GameSettingsManager = gameSettingsManager;
            ServerManager = serverManager;
            NotificationManager = notificationManager;
            DiContainer = diContainer;
        }
    }
}
