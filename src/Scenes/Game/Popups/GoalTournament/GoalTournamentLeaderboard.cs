/*
 * Fetches a tournament leaderboard from the server and shows it. Refresh switches to the loading
 * view and sends the request. The completion handler fills the top-three rows and the surrounding
 * rows, the current and next prize cards and the fetch time, then raises OnLeaderboardResponse. A
 * failed request switches to the error view, and Update rewrites the "last updated" label from the
 * age of the last response.
 */
using System;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.GameTime;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.State;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.GoalTournament
{
    public class GoalTournamentLeaderboard : MonoBehaviour
    {
        public GameObject ContentRoot = null;
        public GameObject LoadingRoot = null;
        public GameObject LoadingErrorRoot = null;
        public Transform LeaderboardTop3Root = null;
        public Transform LeaderboardSurroundingRoot = null;
    
        public TextMeshProUGUI LastUpdatedLabel = null;

        public TournamentRewardCard CurrentPrize = null;
        public TournamentRewardCard NextPrize = null;
        
        public Color RowColor1;
        public Color RowColor2;
        public Color PlayerRowColor;
        public Color PlayerRowTextColor;
        public Color DefaultRowTextColor;

        /// <summary>
        /// If this is still null when the component is enabled, OnEnable uses the manager's active
        /// tournament. The completion handler and Update do nothing while it stays null.
        /// </summary>
        [HideInInspector]
        public GoalTournamentEvent Tournament = null;

        /// <summary>
        /// Set on each successful response. It starts at zero, so before the first response the
        /// computed age is the whole of TimeManager.Time.
        /// </summary>
        public long timeLastUpdated { get; protected set; }
        
        protected GoalTournamentManager GoalTournamentManager;
        protected LocalizationManager LocalizationManager;
        protected PlayerStateManager PlayerStateManager;
        protected FacebookManager FacebookManager;
        protected DownloadManager DownloadManager;
        protected ServerManager ServerManager;
        protected GameScene GameScene;
        
        [Inject]
        public void Construct(GoalTournamentManager goalTournamentManager, LocalizationManager localizationManager, PlayerStateManager playerStateManager, FacebookManager facebookManager, DownloadManager downloadManager, ServerManager serverManager, GameScene gameScene)
        {
            GoalTournamentManager = goalTournamentManager;
            LocalizationManager = localizationManager;
            PlayerStateManager = playerStateManager;
            FacebookManager = facebookManager;
            DownloadManager = downloadManager;
            ServerManager = serverManager;
            GameScene = gameScene;
        }

        /// <summary>
        /// Raised with the raw response only after the rows and prize cards have been filled.
        /// </summary>
        public event Action<TournamentLeaderboardResponse> OnLeaderboardResponse;

        void OnEnable()
        {
            if (Tournament == null)
            {
                Tournament = GoalTournamentManager.ActiveTournamentEvent;
            }
        }

        public void Refresh()
        {
            // Content and the error view are hidden and loading is shown until one of the two
            // callbacks switches the view again.
            ContentRoot.SetActiveOptimized(false);
            LoadingRoot.SetActiveOptimized(true);
            LoadingErrorRoot.SetActiveOptimized(false);
            
            var leaderboardRequest = ServerManager.Create<TournamentLeaderboard, TournamentLeaderboardResponse>();
            leaderboardRequest.Call(OnTournamentLeaderboardComplete, OnTournamentLeaderboardError);
        }

        protected void OnTournamentLeaderboardComplete(TournamentLeaderboard Request, TournamentLeaderboardResponse Response)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, which
            // covers a response that arrives after this object is destroyed.
            if (this == null || Tournament == null)
                return;

            timeLastUpdated = TimeManager.Time;

            if (LeaderboardTop3Root != null && LeaderboardTop3Root.gameObject != null)
            {
                // The rows are whatever TournamentLeaderboardRow children exist under each root,
                // so the number of rows in the layout limits how many entries are shown.
                RefreshLeaderboardSection(LeaderboardTop3Root.GetComponentsInChildren<TournamentLeaderboardRow>(), Response.TopPlayers);
            }
            if (LeaderboardSurroundingRoot != null && LeaderboardSurroundingRoot.gameObject != null)
            {
                RefreshLeaderboardSection(LeaderboardSurroundingRoot.GetComponentsInChildren<TournamentLeaderboardRow>(), Response.SurroundingPlayers);
            }

            if (CurrentPrize != null)
            {
                // Both prize lookups use the tier recorded at join, so they read
                // GoalTournamentState from player state.
                GoalTournamentReward reward = Tournament.GetRewardByRank(PlayerStateManager.State.GoalTournamentState.JoinedTier, Response.PlayerRank);
                CurrentPrize.Initialize(reward);
            }
            if (NextPrize != null)
            {
                GoalTournamentReward nextReward = Tournament.GetNextRewardByRank(PlayerStateManager.State.GoalTournamentState.JoinedTier, Response.PlayerRank);
                // When there is no further reward to reach, the next-prize card is hidden instead
                // of left with stale data.
                if (nextReward == null)
                {
                    NextPrize.SetActiveOptimized(false);
                }
                else
                {
                    NextPrize.SetActiveOptimized(true);
                    NextPrize.Initialize(nextReward);
                }
            }
            
            ContentRoot.SetActiveOptimized(true);
            LoadingRoot.SetActiveOptimized(false);

            OnLeaderboardResponse?.Invoke(Response);
        }

        protected void OnTournamentLeaderboardError(ServerError Error)
        {
            // Loading and content are both hidden, and only the error root stays visible.
            ContentRoot.SetActiveOptimized(false);
            LoadingRoot.SetActiveOptimized(false);
            LoadingErrorRoot.SetActiveOptimized(true);
            
            Debug.LogWarning("Server error fetching leaderboard: " + Error.ErrorMessage);
        }
        
        /// <summary>
        /// Rows and entries are paired by index up to the shorter list. For example, with 5 rows
        /// and 3 entries, rows 3 and 4 keep whatever they showed before.
        /// </summary>
        protected void RefreshLeaderboardSection(TournamentLeaderboardRow[] Rows, System.Collections.Generic.List<TournamentLeaderboardEntry> Entries)
        {
            for (int i = 0; i < Rows.Length && i < Entries.Count; i++)
            {
                TournamentLeaderboardRow row = Rows[i];
                TournamentLeaderboardEntry data = Entries[i];

                row.LoadProfilePicture(DownloadManager, data.PlayerId, data.FacebookId);
                row.NameLabel.SetLocalText(data.Nickname);
                row.RankLabel.SetLocalText(data.Rank + string.Empty);

                bool scoreIsZero = false;
                // A score that parses to 0 is shown as "-", and a score that does not parse is
                // shown as received.
                if (int.TryParse(data.Score, out int scoreTest) && scoreTest == 0)
                    scoreIsZero = true;

                if(!scoreIsZero)
                    row.ScoreLabel.SetLocalText(data.Score + string.Empty);
                else
                    row.ScoreLabel.SetLocalText("-");


                // The player's own row gets the highlight colors. Row colors and text colors are
                // applied only when the row has a Background image.
                if (data.PlayerId == PlayerStateManager.GetPlayerID())
                {
                    if (row.Background != null)
                    {
                        row.Background.color = PlayerRowColor;
                        row.SetTextColor(PlayerRowTextColor);
                    }
                }
                else
                {
                    if (row.Background != null)
                    {
                        // Alternating colors use the index within the section, so each section
                        // restarts at RowColor1.
                        row.Background.color = i % 2 == 0 ? RowColor1 : RowColor2;
                        row.SetTextColor(DefaultRowTextColor);
                    }
                }
            }
        }

        public void Update()
        {
            if (Tournament == null)
                return;

            long timeNow = TimeManager.Time;
            long timeEnd = Tournament.EndTime;

            if (LastUpdatedLabel != null && LastUpdatedLabel.isActiveAndEnabled)
            {
                string updateText = LocalizationManager.Resolve("[#Tournament.LastUpdated]");
                
                long timeSinceLastUpdate = TimeManager.Time - timeLastUpdated;
                // Time since the last response is shown in buckets. For example, 59 gives "< 1
                // minute", 300 gives "few minutes", 1500 gives RoundToInt(25.0) = 25 minutes, and
                // 301 gives RoundToInt(5.02) = 5 minutes.
                if (timeSinceLastUpdate < 60) //60 seconds
                {
                    LastUpdatedLabel.SetLocalText(updateText + ": < 1 minute ago");
                }
                else if (timeSinceLastUpdate <= 300) //5 minutes
                {
                    LastUpdatedLabel.SetLocalText(updateText + ": few minutes ago");
                }
                else if (timeSinceLastUpdate <= 3600) // 1 hour
                {
                    int minutes = Mathf.RoundToInt(timeSinceLastUpdate / 60.0f);
                    LastUpdatedLabel.SetLocalText(updateText + ": " + minutes + " minutes ago");
                }
                else
                {
                    LastUpdatedLabel.SetLocalText(updateText + ": over an hour ago");
                }
            }
        }

        /// <summary>
        /// Opens the full rewards popup through the scene's popup manager.
        /// </summary>
        public void ViewAllPrizesClicked()
        {
            var popupManager = GameScene.ControllerSettings.PopupManager;
            popupManager.GoalTournamentRewardsPopup.Show();
        }
    }
}
