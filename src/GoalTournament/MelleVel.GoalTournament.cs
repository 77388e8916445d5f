/*
 * Works out which goal tournament from the game settings is running, using the static
 * TimeManager.Time clock and the player's saved tournament state. From that it exposes join
 * status, pending rewards and bonus multipliers. The active event is the first configured event
 * whose start and end window contains the time, both ends included, and the blocked flag in the
 * state meta hides every event. When a grow goal is claimed, OnGoalClaimed sends analytics and, if
 * the player joined the active event, returns a deferred action that submits crate points to the
 * server. Construct must run before any member is read, because every dependency field is set only
 * there.
 */
using System;
using System.Collections.Generic;
using MelleVel.DataTypes;
using UnityEngine;
using MelleVel.State;
using MelleVel.State.Elements;
using MelleVel.Persisting;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.Server.Endpoints.Player;
using MelleVel.GameTime;

namespace MelleVel.GoalTournament
{
    public class GoalTournamentManager : MelleVel.Persisting.Base.BasePersistingSubManager
    {
        public override int EventExecutionOrder {
            get {
                return 12; 
            }
        }

        private GameSettingsManager GameSettingsManager;
        private PlayerStateManager PlayerStateManager;
        private AnalyticsManager AnalyticsManager;
        private StageManager StageManager;
        private Server.ServerManager ServerManager;

        public GoalTournamentManager ()
        {
        }

        /// <summary>
        /// ActiveTournamentEvent already returns null when blocked, so this is true only for an
        /// unblocked player whose clock falls inside some event window.
        /// </summary>
        public bool IsTournamentEventActive
        {
            get
            {
                if (this.PlayerStateManager.StateMeta.IsTournamentBlocked)
                {
                    return false;
                }
                
                return this.ActiveTournamentEvent != null;
            }
        }

        public GoalTournamentEvent ActiveTournamentEvent
        {
            get
            {
                if (PlayerStateManager.StateMeta.IsTournamentBlocked) {
                    return null;
                }
                
                long CurrentTime = TimeManager.Time;
                return GetEventActiveAtTime(CurrentTime);
            }
        }

        public GoalTournamentEvent NextTournamentEvent
        {
            get
            {
                // A blocked player gets null from ActiveTournamentEvent and so falls through to
                // the upcoming-event search below, which ignores the block.
                GoalTournamentEvent ActiveEvent = ActiveTournamentEvent;
                if (ActiveEvent != null)
                {
                    return ActiveEvent;
                }

                long CurrentTime = TimeManager.Time;
                if (GameSettingsManager != null && GameSettingsManager.Setting != null && GameSettingsManager.Setting.GoalTournamentEvents != null)
                {
                    List<GoalTournamentEvent> AllTournamentEvents = GameSettingsManager.Setting.GoalTournamentEvents;
                    // Returns the first event in list order that starts after now, which is the
                    // soonest one only if the settings list is ordered by start time.
                    foreach(GoalTournamentEvent Tournament in AllTournamentEvents)
                    {
                        if (Tournament.StartTime > CurrentTime)
                        {
                            return Tournament;
                        }
                    }
                }

                return null;
            }
        }
        
        /// <summary>
        /// Both bounds are inclusive: with start 100 and end 200, times 100 and 200 both match and
        /// 201 does not. If windows overlap, the earlier list entry wins. Returns null while
        /// settings or the event list are not loaded.
        /// </summary>
        public GoalTournamentEvent GetEventActiveAtTime(long time)
        {
            if (GameSettingsManager != null && GameSettingsManager.Setting != null && GameSettingsManager.Setting.GoalTournamentEvents != null)
            {
                List<GoalTournamentEvent> AllTournamentEvents = GameSettingsManager.Setting.GoalTournamentEvents;
                foreach(GoalTournamentEvent Tournament in AllTournamentEvents)
                {
                    if (time >= Tournament.StartTime && time <= Tournament.EndTime)
                    {
                        return Tournament;
                    }
                }
            }

            return null;
        }

        public bool HasPlayerJoinedActiveEvent
        {
            get
            {
                GoalTournamentEvent CurrentTournament = ActiveTournamentEvent;
                return CurrentTournament == null ? false : HasPlayerJoinedEvent(CurrentTournament);
            }
        }

        /// <summary>
        /// An empty JoinedTier means the player never joined anything. Joining is matched by time
        /// alone, so with a window of 100 to 200 a join at 150 counts and a join at 90 does not,
        /// whatever tier was joined.
        /// </summary>
        public bool HasPlayerJoinedEvent(GoalTournamentEvent tournament)
        {
            // get the player's tournament state
            GoalTournamentState PlayerState = PlayerStateManager.State.GoalTournamentState;
            if (PlayerState == null || tournament == null || string.IsNullOrEmpty(PlayerState.JoinedTier))
            {
                return false;
            }
            
            // Just remember when they joined, and if that was between start/end, then they've joined this event
            return (PlayerState.JoinedTime >= tournament.StartTime) && (!(PlayerState.JoinedTime > tournament.EndTime));
        }

        /// <summary>
        /// Needs a tier, a leaderboard id and a positive join time, then finds the event whose
        /// window contained the join time. The result stays true for as long as the saved state
        /// keeps these values and that event has ended. The blocked flag is not consulted here.
        /// </summary>
        public bool PlayerHasUncollectedReward {
            get {
                GoalTournamentState  PlayerState = PlayerStateManager.State.GoalTournamentState;
                if (PlayerState == null || string.IsNullOrEmpty(PlayerState.JoinedTier) || string.IsNullOrEmpty(PlayerState.JoinedLeaderboardId) || PlayerState.JoinedTime <= 0) {
                    return false;
                }

                GoalTournamentEvent JoinedEvent = GetEventActiveAtTime(PlayerState.JoinedTime);
                if (JoinedEvent == null) {
                    // no event for this tournament time found.
                    return false;
                }
                
                // Once the joined event has ended, its rewards are waiting to be collected
                bool hasEventEnded = JoinedEvent.EndTime <= TimeManager.Time;
                return hasEventEnded;
            }
        }

        /// <summary>
        /// Null unless there is an active event with a profit bonus that the player has joined.
        /// Otherwise the bonus is floored at 1.0, so 0.5 gives 1.0 and 2.5 stays 2.5.
        /// </summary>
        public double? ActiveProfitMultiplier {
            get {
                GoalTournamentEvent CurrentTournament = ActiveTournamentEvent;
                if (CurrentTournament != null && CurrentTournament.HasBonus(GoalTournamentBonusType.Profit) && HasPlayerJoinedEvent(CurrentTournament)) {
                    return Math.Max(1.0, CurrentTournament.GetBonusValue(GoalTournamentBonusType.Profit));
                }
                
                return null;
            }
        }

        public int? ActiveXPMultiplier {
            get {
                GoalTournamentEvent CurrentTournament = ActiveTournamentEvent;
                if (CurrentTournament != null && CurrentTournament.HasBonus(GoalTournamentBonusType.XP) && HasPlayerJoinedEvent(CurrentTournament)) {
                    // Convert.ToInt32 rounds half to even, so a bonus of 2.5 gives 2 and 3.5 gives
                    // 4, and the result is then floored at 1.
                    return Math.Max(1, Convert.ToInt32(CurrentTournament.GetBonusValue(GoalTournamentBonusType.XP)));
                }

                return null;
            }
        }
        
        #region

        /// <summary>
        /// The explicit cast throws if the active scene is not a GameScene, so only call this from
        /// gameplay.
        /// </summary>
        private GameScene GameScene { get { return (GameScene)this.StageManager.ActiveScene; } }
        
        /// <summary>
        /// Looks up the reward crate for the claimed goal and always sends one "Grow Goal Claimed"
        /// analytics event. For a joined player it also scores the crate by skin type, plays a
        /// three-point fly animation from DooperPosition and adds the points to the analytics. It
        /// then returns an action that the caller must invoke to submit the score. Otherwise it
        /// returns null, so callers must check the result before invoking it.
        /// </summary>
        public Action OnGoalClaimed(GrowGoalState GoalState, Vector3 DooperPosition)
        {
            string RewardID = GoalState.GrowGoalSetting.CrateId;
            CrateSetting Crate = GameSettingsManager.Setting.Crates.FindById(RewardID);
            
            Dictionary<string, object> AnalyticsData = new Dictionary<string, object>() {
                { "GoalID", GoalState.GoalId },
                { "RewardID", RewardID }
            };
            
            if (HasPlayerJoinedActiveEvent)
            {
                int pointsForCrate = ActiveTournamentEvent.GetScoreForCrateType(Crate.CrateSkinType);
                GameScene.ControllerSettings.FlyingCoinController.DoAnimateTournamentPoint(new DooperParameters
                {
                    StartPosition = DooperPosition,
                    Count = 3
                });
                
                AnalyticsData.Add("TournamentPoints", pointsForCrate);
                SendAnalyticsEvent("Grow Goal Claimed", AnalyticsData);

                // we need to handle submitting score
                TournamentScore scoreRequest = ServerManager.Create<TournamentScore, Server.Endpoints.Player.Response.TournamentScoreResponse>();
                scoreRequest.Data.Add("points", pointsForCrate);
                return () => {
                    scoreRequest.Call(
                        (TournamentScore Request, Server.Endpoints.Player.Response.TournamentScoreResponse Response) => {},
                        (Server.ServerError err) => { Debug.LogWarning("Error submitting score from claiming crate: " + err.ErrorMessage); }
                    );
                };
            }
            
            SendAnalyticsEvent("Grow Goal Claimed", AnalyticsData);
            return null;
        }

        protected void SendAnalyticsEvent(string EventName, Dictionary<string,object> Data)
        {
            AnalyticsManager.SendEvent(EventName, Data);
        }

        #endregion

        [Zenject.Inject]
        public void Construct(PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, StageManager stageManager, GameSettingsManager gameSettingsManager, MelleVel.Server.ServerManager serverManager)
        {
            this.PlayerStateManager = playerStateManager;
            this.GameSettingsManager = gameSettingsManager;
            this.AnalyticsManager = analyticsManager;
            this.StageManager = stageManager;
            this.ServerManager = serverManager;
        }
    }
}
