/*
 * Wraps the Facebook Unity SDK for the game. It initializes and activates the app on start and
 * resume, logs in with read permissions, logs out, looks up names through the Graph API, sends
 * app-request invites and logs app events. A "connected" flag kept in PlayerPrefs records the
 * player's choice separately from the SDK's live login state, and on state load a connected but
 * logged-out player gets a silent auto-login. Callers queue success and failure actions, which one
 * login outcome runs before both queues are emptied. After a successful login the profile manager
 * loads, and the access token is sent to the server unless it matches the last token stored
 * locally.
 */
using Facebook.Unity;
using MelleVel.Achievement;
using MelleVel.DestinationEvent;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Facebook.Elements;
using MelleVel.GameTime;
using MelleVel.Persisting;
using MelleVel.Persisting.Base;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using MelleVel.State;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace MelleVel.Facebook {

    public class FacebookManager : BasePersistingSubManager {

        /// <summary>
        /// Created on first access through the injected DependencyManager, so it should only be
        /// read after Construct has run.
        /// </summary>
        protected FacebookProfileManager mFacebookProfileManager;
        public FacebookProfileManager FacebookProfileManager {
            get {
                if (mFacebookProfileManager == null) {
                    mFacebookProfileManager = DependencyManager.Create<FacebookProfileManager>();
                }
                return mFacebookProfileManager;
            }
        }

        /// <summary>
        /// Zenject injection entry point; every collaborator used by the methods below is assigned
        /// here.
        /// </summary>
        [Inject]
        public void Construct(
            GameSettingsManager gameSettingsManager,
            PlayerStateManager playerStateManager,
            AchievementManager achievementManager,
            DependencyManager dependencyManager,
            AnalyticsManager analyticsManager,
            ServerManager serverManager,
            StageManager stageManager,
            TimeManager timeManager
        ) {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            AchievementManager = achievementManager;
            DependencyManager = dependencyManager;
            AnalyticsManager = analyticsManager;
            ServerManager = serverManager;
            StageManager = stageManager;
            TimeManager = timeManager;
        }

        /// <summary>
        /// Pending callbacks for the current login attempt. Success and failure both end in
        /// ReleaseCallBack() with its defaults, so both lists are emptied and a queued action runs
        /// for one outcome only.
        /// </summary>
        protected List<Action> CachedLoginSuccessCallBack = new List<Action>();
        protected List<Action> CachedLoginFailedCallBack = new List<Action>();

        protected bool Editor_LoggedIn = false;
        protected AccessToken Editor_AccessToken = null;

        protected GameSettingsManager GameSettingsManager = null;
        protected PlayerStateManager PlayerStateManager = null;
        protected AchievementManager AchievementManager = null;
        protected DependencyManager DependencyManager = null;
        protected AnalyticsManager AnalyticsManager = null;
        protected ServerManager ServerManager = null;
        protected StageManager StageManager = null;
        protected TimeManager TimeManager = null;

        public override int EventExecutionOrder {
            get {
                return 6;
            }
        }

        /// <summary>
        /// The SDK's live session state, which can differ from IsConnected: a player may be marked
        /// connected while no session exists yet.
        /// </summary>
        public bool IsLoggedIn {
            get {
                return FB.IsLoggedIn;
            }
        }

        /// <summary>
        /// Stored as the strings "on" and "off". A missing key or any value other than "on" reads
        /// as false. The setter also pushes the value into HasConnected so subscribers see the
        /// change.
        /// </summary>
        public bool IsConnected {
            get {
                return PlayerPrefs.GetString("FBConnected", "off") == "on";
            }
            set {
                PlayerPrefs.SetString("FBConnected", value ? "on" : "off");
                HasConnected.Value = value;
            }
        }

        /// <summary>
        /// Seeded from the stored flag when first read; after that it only changes through the
        /// IsConnected setter.
        /// </summary>
        protected UniRx.ReactiveProperty<bool> mHasConnected { get; set; }
        public UniRx.ReactiveProperty<bool> HasConnected {
            get {
                if (mHasConnected == null) {
                    mHasConnected = new UniRx.ReactiveProperty<bool>(IsConnected);
                }
                return mHasConnected;
            }
        }

        public AccessToken CurrentAccessToken {
            get {
                return AccessToken.CurrentAccessToken;
            }
        }

        /// <summary>
        /// Returns null when there is no token or the user id is empty. Any exception while reading
        /// the token, such as a NullReferenceException from a null CurrentAccessToken, is swallowed
        /// and also yields null.
        /// </summary>
        public string FacebookID {
            get {
                try {
                    if (string.IsNullOrEmpty(CurrentAccessToken.UserId)) {
                        return null;
                    }
                    return CurrentAccessToken.UserId;
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Start and resume both run init, so ActivateApp is called on every start and on every
        /// resume.
        /// </summary>
        public override void OnGameStarted() {
            DoInit();
        }

        public override void OnGameResumed() {
            DoInit();
        }

        /// <summary>
        /// The auto-login started here completes asynchronously. The second check covers an SDK
        /// session that is already live; on the auto-login path the same profile load and token
        /// upload happen in Login's completion handler.
        /// </summary>
        public override void OnGameStateLoaded() {
            if (IsConnected) {
                if (!IsLoggedIn) {
                    Login(true);
                }
            }
            if (IsConnected && IsLoggedIn) {
                FacebookProfileManager.Load();
                OnConnectedToFacebook();
            }
        }

        /// <summary>
        /// FB.Init runs only while the SDK is uninitialized. ActivateApp runs from the init
        /// callback if initialization succeeded, or runs directly when the SDK is already
        /// initialized. The hide-unity callback does nothing.
        /// </summary>
        protected void DoInit() {
            if (!FB.IsInitialized) {
                FB.Init(
                    delegate () {
                        if (FB.IsInitialized) {
                            FB.ActivateApp();
                        }
                    },
                    delegate (bool isGameShown) {
                    }
                );
            }
            else {
                FB.ActivateApp();
            }
        }

        /// <summary>
        /// Returns without a request for a null or empty id. The callback fires only on success, so
        /// callers get no signal when the lookup fails.
        /// </summary>
        public void GetUsername(string FacebookID, Action<string> SuccessCallBack) {
            if (string.IsNullOrEmpty(FacebookID)) {
                return;
            }
            // The raw Graph response is parsed as a string-to-string map. A parse failure is
            // swallowed and leaves an empty dictionary, and a missing or empty "name" also skips
            // the callback.
            FacebookDelegate<IGraphResult> GetResult = delegate (IGraphResult Result) {
                Dictionary<string, string> ResultObject = new Dictionary<string, string>();
                try {
                    ResultObject = DependencyManager.Deserialize<Dictionary<string, string>>(Result.RawResult);
                }
                catch { }
                if (SuccessCallBack != null) {
                    if (ResultObject != null) {
                        if (ResultObject.ContainsKey("name")) {
                            string ResultName = ResultObject["name"];
                            if (!string.IsNullOrEmpty(ResultName)) {
                                SuccessCallBack.Invoke(ResultName);
                            }
                        }
                    }
                }
            };
            // Makes sure init has been requested before the API call.
            DoInit();
            FB.API(FacebookID, HttpMethod.GET, GetResult);
        }

        public void DeleteItem(string ID) {
            if (string.IsNullOrEmpty(ID)) {
                return;
            }
            DoInit();
            // Fire-and-forget: the Graph result is ignored, so a failed deletion is never
            // reported.
            FB.API("?ids=" + ID, HttpMethod.DELETE, delegate (IGraphResult result) { });
        }

        /// <summary>
        /// With the defaults, both queues are emptied.
        /// </summary>
        protected void ReleaseCallBack(bool ClearSuccess = true, bool ClearFailed = true) {
            if (ClearSuccess) {
                CachedLoginSuccessCallBack.Clear();
            }
            if (ClearFailed) {
                CachedLoginFailedCallBack.Clear();
            }
        }

        /// <summary>
        /// A top-priority callback goes to the front of the queue, so it runs before callbacks
        /// queued earlier. A null callback is ignored.
        /// </summary>
        public void AddLoginSuccess(Action CallBack, bool IsTopPriority = false) {
            if (CallBack != null) {
                if (IsTopPriority) {
                    CachedLoginSuccessCallBack.Insert(0, CallBack);
                }
                else {
                    CachedLoginSuccessCallBack.Add(CallBack);
                }
            }
        }

        public void AddLoginFailed(Action CallBack) {
            if (CallBack != null) {
                CachedLoginFailedCallBack.Add(CallBack);
            }
        }

        /// <summary>
        /// The achievement hook runs before the queued callbacks. Afterwards both queues are
        /// cleared, including the failure queue.
        /// </summary>
        protected void CallLoginSuccess() {
            AchievementManager.Processor.OnFacebookConnected();
            CachedLoginSuccessCallBack.ForEach(
                delegate (Action CallBack) {
                    if (CallBack != null) {
                        CallBack.Invoke();
                    }
                }
            );
            ReleaseCallBack();
        }

        protected void CallLoginFailed() {
            CachedLoginFailedCallBack.ForEach(
                delegate (Action CallBack) {
                    if (CallBack != null) {
                        CallBack.Invoke();
                    }
                }
            );
            ReleaseCallBack();
        }
        /// <summary>
        /// The persisted flag is cleared and the toast shown even when no SDK session exists. The
        /// profile is discarded and the SDK logged out only when a session is live.
        /// </summary>
        public void Logout() {
            IsConnected = false;

            ShowFacebookDisconnectToast();

            if (FB.IsLoggedIn) {
                FacebookProfileManager.Discard();
                FB.LogOut();
            }
        }

        /// <summary>
        /// The toast appears only in a game scene; in other scenes nothing is shown.
        /// </summary>
        protected void ShowFacebookDisconnectToast() {
            if (StageManager.ActiveScene is GameScene) {
                GameScene ActiveGameScene = StageManager.ActiveScene as GameScene;
                ActiveGameScene.ShowLevelUpToast(null, "[#GameScene.Notification.FacebookDisconnected]");
            }
        }

        /// <summary>
        /// When offline, the failure callbacks run at once and the queues are emptied. Execution
        /// continues, and the SDK login below is still requested.
        /// </summary>
        public void Login(bool AutoLogin = false) {
            if (!PlayerStateManager.IsConnectedToInternet) {
                CallLoginFailed();
            }
            // Success is judged by the SDK's IsLoggedIn, not by the result object. A manual login
            // shows a "connected" toast unless something was already harvested this session. An
            // auto-login shows no toast and fires no major save event.
            FacebookDelegate<ILoginResult> OnComplete = delegate (ILoginResult result) {
                if (!IsLoggedIn) {
                    CallLoginFailed();
                    return;
                }
                if (!AutoLogin) {
                    if (StageManager.ActiveScene is GameScene) {
                        GameScene ActiveGameScene = StageManager.ActiveScene as GameScene;
                        if (!ActiveGameScene.ControllerSettings.HarvestController.HasHarvestedThisSession) {
                            ActiveGameScene.ShowLevelUpToast(null, "[#GameScene.Notification.FacebookConnected]");
                        }
                    }
                }
                // The flag is set and the profile loaded before the success callbacks run, so
                // those callbacks already see the connected state. The token upload follows them.
                IsConnected = true;
                FacebookProfileManager.Load();
                CallLoginSuccess();
                OnConnectedToFacebook();
                if (!AutoLogin) {
                    PlayerStateManager.PlayerStateSaveManager.OnEvent(SaveMajorEvents.FacebookConnected);
                }
            };
            List<string> AppPermissions = new List<string> {
                    "public_profile",
                    "email",
                    "user_friends"
                };
            // The pause reason is set before the SDK call, so an app pause during the login flow
            // is attributed to Facebook.
            PlayerStateManager.LastPausedReason = PlayerStatePauseReason.Facebook;
            FB.LogInWithReadPermissions(AppPermissions, OnComplete);
        }

        /// <summary>
        /// Replaces any pending callbacks with the two given here. When already logged in, success
        /// runs immediately. Otherwise a game scene shows the connect popup after releasing its
        /// callbacks instead of logging in directly. Any other scene starts a manual login.
        /// </summary>
        public void CheckFacebookLoggedIn(Action SuccessCallBack, Action failedCallBack = null) {
            ReleaseCallBack();
            AddLoginSuccess(SuccessCallBack);
            AddLoginFailed(failedCallBack);
            if (IsLoggedIn) {
                CallLoginSuccess();
            }
            else {
                if (StageManager.ActiveScene is GameScene) {
                    GameScene ActiveGameScene = StageManager.ActiveScene as GameScene;
                    ActiveGameScene.ControllerSettings.PopupManager.FacebookConnectPopup.ReleaseCallBack<Scenes.Game.Popups.FacebookConnect.FacebookConnectPopup>()
                    .Show();
                }
                else {
                    Login(false);
                }
            }
        }

        /// <summary>
        /// A null result or a null To list counts as failure. An empty To list still counts as
        /// success: analytics is sent and the callback gets an empty list, but friend state is
        /// updated only when there is at least one recipient. For example, To = ["a","b"] adds both
        /// ids as friends, logs both in "FriendID" and passes both to SuccessCallBack.
        /// </summary>
        public void Invite(IEnumerable<string> FriendsID = null, Action<IEnumerable<string>> SuccessCallBack = null, Action FailedCallBack = null) {
            FacebookDelegate<IAppRequestResult> InviteCallBack = delegate (IAppRequestResult Result) {
                if (Result != null && Result.To != null) {
                    List<string> ToFriends = new List<string>(Result.To);
                    if (ToFriends.Count > 0 && PlayerStateManager.FriendsState != null) {
                        PlayerStateManager.FriendsState.AddFriendsByFacebookID(ToFriends.ToArray());
                    }
                    AnalyticsManager.SendEvent("FacebookInvite", new Dictionary<string, object>() { { "FriendID", ToFriends } });
                    if (SuccessCallBack != null) {
                        SuccessCallBack.Invoke(ToFriends);
                    }
                }
                else {
                    if (FailedCallBack != null) {
                        FailedCallBack.Invoke();
                    }
                }
            };
            PlayerStateManager.LastPausedReason = PlayerStatePauseReason.Facebook;
            DoInit();
            FB.AppRequest(
                "Come play this great game!",
                FriendsID,
                default(List<object>),
                default(List<string>),
                default(int?),
                string.Empty,
                "Select friends",
                InviteCallBack
            );
        }

        /// <summary>
        /// Passes straight through to the SDK's app event log.
        /// </summary>
        public void SendEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) {
            FB.LogAppEvent(logEvent, valueToSum, parameters);
        }

        /// <summary>
        /// The last token the server accepted, kept in PlayerPrefs; an empty string when none has
        /// been saved.
        /// </summary>
        public string LastSavedTokenOnServer {
            get {
                return PlayerPrefs.GetString("FBToken", string.Empty);
            }
            set {
                PlayerPrefs.SetString("FBToken", value);
            }
        }

        /// <summary>
        /// Uploads only when a non-empty token differs from the last saved one. The stored value is
        /// updated only in the response callback, so a failed upload is retried on the next
        /// connect.
        /// </summary>
        public void OnConnectedToFacebook() {
            if (CurrentAccessToken != null
                && !string.IsNullOrEmpty(CurrentAccessToken.TokenString)
                && LastSavedTokenOnServer != CurrentAccessToken.TokenString
            ) {
                ServerManager.Create<DataSaveFacebookToken, DataSaveFacebookTokenResponse>()
                .SetAccessToken(CurrentAccessToken.TokenString)
                .Call(
                    delegate (DataSaveFacebookToken Request, DataSaveFacebookTokenResponse Response) {
                        LastSavedTokenOnServer = CurrentAccessToken.TokenString;
                    }
                );
            }
        }

    }

}
