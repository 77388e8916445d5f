/*
 * Shows a popup for joining the next goal tournament, and hides it unless the tournament is live
 * or starts within 3600 seconds, the player can join, and at least three rewards exist for the
 * player. OnEnable caches the tournament and fills three reward cards. Update then switches each
 * frame between a live countdown with the join button and a "starts in" countdown. OnJoinClick
 * sends the stored nickname, or opens the nickname prompt and sends the typed name on the next
 * press. A successful join writes the join details into player state, fires sound, analytics and
 * achievement hooks, and closes the popup, while any error goes through ShowError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Achievement;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Settings;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.State;
using MelleVel.State.Elements;
using TMPro;
using UnityEngine;
using Zenject;
using DG.Tweening;

namespace MelleVel.Scenes.Game.Popups.GoalTournament
{
    public class GoalTournamentJoinPopup : BasePopup
    {
        public Transform RewardsRoot;
        public TournamentRewardCard PrizeCardPreset;

        public GameObject JoinLoadingRoot;
        public GameObject JoinButtonRoot;

        public GameObject NicknamePromptRoot;
        public TMP_InputField NicknamePrompt;
        public GameObject NicknameRandomLoadingRoot;

        public GameObject ErrorDisplayRoot;
        public GameObject ErrorDisplayOverlay;
        public TextMeshProUGUI ErrorLabel;
        public TextMeshProUGUI BonusDescriptionLabel;
        
        public GameObject UpcomingRoot;
        public TextMeshProUGUI UpcomingCountdownTimerLabel;
        
        public GameObject CountdownRoot;
        public TextMeshProUGUI CountdownTimerLabel;
        
        /// <summary>
        /// Set by OnEnable from the manager's next tournament and read afterwards by Update,
        /// OnJoinClick and the analytics payload, so those all describe the same event.
        /// </summary>
        GoalTournamentEvent Tournament = null;

        protected ComponentPooler mPrizeCardPooler { get; set; }
        /// <summary>
        /// The pooler is created on first read, so DiContainer must already be injected and
        /// RewardsRoot and PrizeCardPreset assigned before OnEnable touches it.
        /// </summary>
        protected ComponentPooler PrizeCardPooler
        {
            get
            {
                if (mPrizeCardPooler == null)
                    mPrizeCardPooler = ComponentPooler.Create<TournamentRewardCard>(DiContainer, RewardsRoot, PrizeCardPreset, 4);
                return mPrizeCardPooler;
            }
        }

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected GoalTournamentManager GoalTournamentManager;
        protected ServerManager ServerManager;
        protected GameScene GameScene;
        protected AnalyticsManager AnalyticsManager;
        protected AchievementManager AchievementManager;
        protected DiContainer DiContainer;
        
        /// <summary>
        /// Zenject calls this injection method, which only stores the services for later use.
        /// </summary>
        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager, GoalTournamentManager goalTournamentManager, ServerManager serverManager, GameScene gameScene, AnalyticsManager analyticsManager, AchievementManager achievementManager, DiContainer diContainer)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            GoalTournamentManager = goalTournamentManager;
            ServerManager = serverManager;
            GameScene = gameScene;
            AnalyticsManager = analyticsManager;
            AchievementManager = achievementManager;
            DiContainer = diContainer;
        }

        public void OnEnable()
        {
            Tournament = GoalTournamentManager.NextTournamentEvent;
            // The same 3600-second window is used by Update to choose the upcoming countdown, so a
            // tournament that passes this check shows either the live state or the upcoming state.
            if (Tournament == null || (!Tournament.IsActive && !Tournament.StartsWithin(3600)))
            {
                ManualHide();
                return;
            }

            if (!Tournament.CanJoin(GameSettingsManager))
            {
                ManualHide();
                return;
            }

            // At most three rewards are taken, and fewer than three hides the popup. For example,
            // a tier with only two rewards never shows this popup.
            List<GoalTournamentReward> rewards = Tournament.GetRewardsFromPlayerState(PlayerStateManager).Take(3).ToList();
            if (rewards.Count < 3)
            {
                Debug.LogWarning("Failed to find rewards for player's tier?");
                ManualHide();
                return;
            }

            // Each CreateObject call passes one reward to the lambda, which initializes the pooled
            // card with it, all inside the pooler's Batch scope.
            using (PrizeCardPooler.Batch())
            {
                for (int i = 0; i < rewards.Count; i++)
                {
                    PrizeCardPooler.CreateObject<TournamentRewardCard, GoalTournamentReward>((Item, Reward) =>
                    {
                        Item.Initialize(Reward);
                    }, rewards[i]);
                }
            }

            BonusDescriptionLabel.SetLocalText(Tournament.BonusDescription);
            // Every enable starts with the prompt hidden, so the first join press tries the stored
            // nickname or opens the prompt.
            NicknamePromptRoot.SetActiveOptimized(false);
        }

        public void Update()
        {
            if (Tournament.IsActive)
            {
                // ManualHide is called here, but the rest of this branch still runs for this
                // frame.
                if (!Tournament.CanJoin(GameSettingsManager))
                {
                    ManualHide();
                }

                JoinButtonRoot.SetActiveOptimized(true);
                UpcomingRoot.SetActiveOptimized(false);
                CountdownRoot.SetActiveOptimized(true);

                // Times are in seconds because they go through TimeSpan.FromSeconds. For example,
                // EndTime 10000 and Time 6400 give 3600, which is shown as one hour.
                long timeLeft = Tournament.EndTime - TimeManager.Time;
                string timeLeftString = TimeSpan.FromSeconds(timeLeft).ToReadableString();
                CountdownTimerLabel.SetLocalText(timeLeftString);
            }
            else if (Tournament.StartsWithin(3600))
            {
                CountdownRoot.SetActiveOptimized(false);
                JoinButtonRoot.SetActiveOptimized(false);
                UpcomingRoot.SetActiveOptimized(true);

                long timeLeft = Tournament.StartTime - TimeManager.Time;
                // The localized "starts in" text and the readable time left until StartTime are
                // joined across two lines.
                UpcomingCountdownTimerLabel.SetLocalText(LocalizationManager.Resolve("[#Tournament.StartsIn]") + "\n" + TimeSpan.FromSeconds(timeLeft).ToReadableString());
            }
            else
            {
                // The tournament is neither live nor within the hour, for example because it has
                // ended, so the popup closes.
                ManualHide();
            }
        }

        public void OnJoinClick()
        {
            string nicknameToJoinWith = PlayerStateManager.State.Nickname;

            // validate they are using a valid nickname
            if (string.IsNullOrEmpty(nicknameToJoinWith) && NicknamePromptRoot.activeInHierarchy)
            {
                nicknameToJoinWith = NicknamePrompt.text;
                // The prompt is hidden before validation, so a validation error appears with its
                // overlay, and the player must press join again to reopen the prompt.
                NicknamePromptRoot.SetActiveOptimized(false);

                if (string.IsNullOrEmpty(nicknameToJoinWith))
                {
                    ShowError(LocalizationManager.Resolve("[#Tournament.EmptyNickname]"));
                    return;
                }
                
                // The length limit comes from game settings. For example, with a limit of 12, a
                // 13-character name is rejected before any request is sent.
                if (nicknameToJoinWith.Length > GameSettingsManager.Instance.Setting.Defaults.TournamentNicknameMaxLen)
                {
                    ShowError(LocalizationManager.Resolve("[#Tournament.NicknameTooLong]"));
                    return;
                }
            }

            if (!string.IsNullOrEmpty(nicknameToJoinWith))
            {
                JoinLoadingRoot.SetActiveOptimized(true);
                
                // The success callback receives both the request and the parsed response, so it
                // can read the tier from the request and the group from the response.
                TournamentJoin joinRequest = ServerManager.Create<TournamentJoin, Server.Endpoints.Player.Response.TournamentJoinResponse>();
                joinRequest.Data.Add("nickname", nicknameToJoinWith);
                joinRequest.Call((Request, Response) =>
                {
                    // The tournament sub-state is created on the first join.
                    if (PlayerStateManager.State.GoalTournamentState == null)
                        PlayerStateManager.State.GoalTournamentState = new GoalTournamentState();
                    
                    PlayerStateManager.State.Nickname = nicknameToJoinWith;
                    // The tier is read from the request's own Data under "tierID", not from the
                    // response, and only "nickname" is added here.
                    PlayerStateManager.State.GoalTournamentState.JoinedTier = Request.Data["tierID"].ToString();
                    PlayerStateManager.State.GoalTournamentState.JoinedLeaderboardId = Response.GroupId;
                    PlayerStateManager.State.GoalTournamentState.JoinedTime = TimeManager.Time;
                    // The ads count and gems spent at join time are recorded, and the gems total
                    // is converted through double and float and rounded to an int.
                    PlayerStateManager.State.GoalTournamentState.AdsWatchedWhenJoined = PlayerStateManager.State.AdsViewed;
                    PlayerStateManager.State.GoalTournamentState.GemsSpentWhenJoined = Mathf.RoundToInt((float) PlayerStateManager.State.TotalGemsSpent.ToDouble());
			        
                    SoundManager.TriggerEvent("TournamentJoin");

                    if (GameScene != null && GameScene.gameObject != null)
                    {
                        GameScene.LayoutReferences.TournamentJoinSlide.SetActiveOptimized(true);
                    }
                    
                    AnalyticsManager.SavePlayerNickname();
                    AnalyticsManager.SendEvent("Tournament Join", new Dictionary<string, object>
                    {
                        { "TournamentId", Tournament.Id },
                        { "Tier", PlayerStateManager.State.GoalTournamentState.JoinedTier },
                        { "LeaderboardId", PlayerStateManager.State.GoalTournamentState.JoinedLeaderboardId },
                        { "Tournament Time Left", (Tournament.EndTime - TimeManager.Time).ToString() }
                    });

                    // The loading indicator is cleared and the achievement hook fires before the
                    // popup hides itself.
                    JoinLoadingRoot.SetActiveOptimized(false);
                    AchievementManager.Processor.OnTournamentJoined();
                    ManualHide();
                }, (Error) =>
                {
                    Debug.LogWarning("ERROR joining tournament: " + Error.ErrorMessage);
                    
                    // A message containing "taken", in any case, clears the stored nickname, so
                    // the next press falls into the else branch and reopens the prompt.
                    if (Error != null && Error.ErrorMessage != null && Error.ErrorMessage.ToLower().Contains("taken"))
                    {
                        PlayerStateManager.State.Nickname = string.Empty;
                    }
                    
                    JoinLoadingRoot.SetActiveOptimized(false);
                    ShowError(Error.ErrorMessage);
                });
            }
            else
            {
                // No nickname is stored and the prompt was not showing, so the prompt opens with
                // an empty field, and the next press takes the typed-name path.
                JoinLoadingRoot.SetActiveOptimized(false);

                NicknamePromptRoot.SetActiveOptimized(true);
                NicknamePrompt.text = string.Empty;
				SoundManager.TriggerEvent("OnPopupOpen");
            }
        }

        /// <summary>
        /// Logs the message and then shows it in the same error panel that server errors use.
        /// </summary>
        public void OnJoinError(string error)
        {
            Debug.LogWarning("Error joining event: " + error);
            ShowError(error);
        }
        
        public void OnNicknamePromptCloseClick()
        {
            NicknamePromptRoot.SetActiveOptimized(false);
            SoundManager.TriggerEvent("OnPopupClose");
        }
        
        public void OnErrorOkClick()
        {
            ErrorDisplayRoot.SetActiveOptimized(false);
        }

        /// <summary>
        /// The dark overlay is shown only when the nickname prompt is not active in the hierarchy,
        /// so an error raised while the prompt is open does not stack a second overlay over it.
        /// </summary>
        protected void ShowError(string error)
        {
            ErrorDisplayRoot.SetActiveOptimized(true);
            ErrorLabel.SetLocalText(error);
            
            bool hasOtherPopupOpen = false;
            if (NicknamePromptRoot != null && NicknamePromptRoot.gameObject != null)
            {
                hasOtherPopupOpen = NicknamePromptRoot.activeInHierarchy;
            }
            ErrorDisplayOverlay.SetActiveOptimized(!hasOtherPopupOpen);
        }

        /// <summary>
        /// Opens the full rewards popup through the scene's popup manager.
        /// </summary>
        public void ViewAllRewardsClicked()
        {
            var popupManager = GameScene.ControllerSettings.PopupManager;
            popupManager.GoalTournamentRewardsPopup.Show();
        }
    }
}
