/*
 * Decides when the player state is serialized and written locally, to the server, or to both, and
 * loads the state back from the device or from an outside source. Update passes elapsed seconds to
 * SaveStep, which compares them with the intervals set in Initialize, while OnEvent reacts to
 * named game events. Both end in SaveRespectively, which serializes on a job or inline and then
 * calls SaveLocal and SaveCloud. Every save path first asks CheckDependency, which refuses while
 * any lock from Pause is held or when the active scene forbids saving. Cloud requests run one at a
 * time, and a reported conflict stops automatic cloud saves.
 */
using System;
using System.Collections.Generic;
using MelleVel.DataTypes;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.GameTime;
using MelleVel.JobSystem;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes;
using MelleVel.Scenes.Prestige;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.State
{
    public class PlayerStateSaveManager : MonoBehaviour
    {
        /// <summary>
        /// Backing field for Conflict, created on first use by the property; a non-null Value is
        /// the last server response that reported a conflict.
        /// </summary>
        public ReactiveProperty<StateSaveResponse> mConflict;
        public ReactiveProperty<StateSaveResponse> Conflict => mConflict ?? (mConflict = new ReactiveProperty<StateSaveResponse>());
        public bool HasConflict => Conflict.Value != null;

        /// <summary>
        /// The most recent serialized state produced by SaveRespectively; ResolveConflict sends
        /// this string to the server again.
        /// </summary>
        public string SerializedState { get; protected set; }

        protected LocalSaveManager mPlayerStateIOManager;
        public LocalSaveManager PlayerStateIOManager
        {
            get
            {
                if (mPlayerStateIOManager == null)
                {
                    // Created on first use as a component on this GameObject through the DI
                    // container, so it receives injection; Construct must have run first.
                    mPlayerStateIOManager = DiContainer.InstantiateComponent<LocalSaveManager>(gameObject);
                }

                return mPlayerStateIOManager;
            }
        }

        /// <summary>
        /// Seconds between automatic saves. Both stay 0 until Initialize reads the game settings,
        /// so before then every SaveStep triggers both a local and a cloud save.
        /// </summary>
        public float LocalSaveInterval = 0.0f;
        public float CloudSaveInterval = 0.0f;
        /// <summary>
        /// Seconds counted toward the next automatic save. Each is reset to 0 when its save is
        /// chosen, and the local one is also reset by SaveLocal and LoadLocal.
        /// </summary>
        public float TimePassedLocalSave = 0.0f;
        public float TimePassedCloudSave = 0.0f;
        /// <summary>
        /// Set while a cloud request is in flight, so SaveCloudInternal never starts a second one.
        /// </summary>
        protected bool CloudSaving = false;
        protected float LastChecked;
        /// <summary>
        /// Total seconds counted by Update while saving is allowed; LastChecked holds its value at
        /// the last SaveStep.
        /// </summary>
        protected float TimePassed;
        protected int LastFrameTriggered;
        /// <summary>
        /// Serialization jobs still in progress, kept so that a newer request can abort the older
        /// one.
        /// </summary>
        protected IJob SerializingFriendsStateJob;
        protected IJob SerializingStateJob;

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected DependencyManager DependencyManager;
        protected GameEventManager GameEventManager;
        protected AnalyticsManager AnalyticsManager;
        protected FacebookManager FacebookManager;
        protected ServerManager ServerManager;
        protected StageManager StageManager;
        protected DiContainer DiContainer;
         
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, DependencyManager dependencyManager,
                              GameEventManager gameEventManager, AnalyticsManager analyticsManager, FacebookManager facebookManager,
                              ServerManager serverManager, StageManager stageManager, DiContainer diContainer)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            DependencyManager = dependencyManager;
            GameEventManager = gameEventManager;
            AnalyticsManager = analyticsManager;
            FacebookManager = facebookManager;
            ServerManager = serverManager;
            StageManager = stageManager;
            DiContainer = diContainer;
        }

        public void Initialize()
        {
            // Must run before automatic saving follows the configured intervals.
            LocalSaveInterval = GameSettingsManager.Setting.Defaults.LocalSaveInterval;
            CloudSaveInterval = GameSettingsManager.Setting.Defaults.CloudSaveInterval;
        }

        public void LoadLocal()
        {
            // A null result means no local save could be read, so a new state with defaults is
            // created instead.
            var NewState = PlayerStateIOManager.Load();
            if (NewState == null)
            {
                NewState = DependencyManager.Create<PlayerState>();
                LoadDefaultState(NewState);
            }

            PlayerStateManager.LoadPlayerState(NewState);

            // A local load trusts the player ID cached on the device over the one inside the
            // state.
            AfterLoad(PlayerIdPriority.Cached);

            // Restarts the local interval so that the newly loaded state is not saved again
            // straight away.
            TimePassedLocalSave = 0;
        }

        public void LoadExternal(string StateSerialized)
        {
            PlayerState NewState = null;
            // Any deserialization exception is swallowed; an unreadable string or a null result
            // leaves the current state in place and skips AfterLoad.
            try
            {
                NewState = DependencyManager.Deserialize<PlayerState>(StateSerialized);
            }
            catch { }

            if (NewState == null)
            {
                return;
            }

            PlayerStateManager.LoadPlayerState(NewState);

            // An external state carries its own ID, so the state's ID takes priority over the
            // cached one.
            AfterLoad(PlayerIdPriority.State);
        }

        public void LoadExternal(PlayerState State)
        {
            if (State == null)
            {
                return;
            }

            PlayerStateManager.LoadPlayerState(State);

            AfterLoad(PlayerIdPriority.State);
        }

        protected void LoadDefaultState(PlayerState State)
        {
            State.LoadDefaults();
            // Records when, and on which app version, this new state began.
            State.StartDateTime = DateTime.UtcNow;
            State.StartVersion = Application.version;
        }

        public void OnEvent(SaveMajorEvents Event)
        {
            if (CheckDependency() == false)
            {
                return;
            }

            // Pausing, suspension and the first save lock write a local copy synchronously,
            // finished before this method returns, and attempt no cloud save; PlayerPrefs.Save
            // then flushes the friends data and the other PlayerPrefs keys.
            if (Event == SaveMajorEvents.GamePaused || Event == SaveMajorEvents.GameSuspended || Event == SaveMajorEvents.SaveManagerLocked)
            {
                SaveRespectively(false, true, false);
                SaveFriendsState(false);
                PlayerPrefs.Save();
                return;
            }

            // Every other event saves locally. The cases below add a cloud save, and events not
            // listed stay local only. For GotJar the cloud save depends on DataSaveOnGotJar being
            // above 0.
            var DoLocalSave = true;
            var DoCloudSave = false;
            switch (Event)
            {
                case SaveMajorEvents.SaveManagerUnlocked:
                case SaveMajorEvents.PlayerLevelUp:
                case SaveMajorEvents.OpenedJar:
                case SaveMajorEvents.GameResumed:
                case SaveMajorEvents.GotCash:
                case SaveMajorEvents.GotGems:
                case SaveMajorEvents.GotMetacurrency:
                case SaveMajorEvents.FacebookConnected:
                case SaveMajorEvents.LocationOpened:
                    DoCloudSave = true;
                    break;

                case SaveMajorEvents.GotJar:
                    DoCloudSave = GameSettingsManager.Setting.Defaults.DataSaveOnGotJar > 0;
                    break;
            }
            SaveRespectively(true, DoLocalSave, DoCloudSave);

            // Unlocking also writes the friends state, on a job.
            if (Event == SaveMajorEvents.SaveManagerUnlocked)
            {
                SaveFriendsState(true);
            }
        }

        protected void SaveLocal(string SerializedState)
        {
            if (CheckDependency() == false)
            {
                return;
            }
            PlayerStateIOManager.Save(SerializedState);
            // Any local save restarts the local interval, whether the timer or an event caused it.
            TimePassedLocalSave = 0;
        }

        public void ResolveConflict(StateSaveAction Action, Action SuccessCallBack = null, Action<ServerError> FailedCallBack = null)
        {
            // Wraps the caller's success callback. When the player chooses Load and a state was
            // selected, the prestige scene is loaded with that state's game data before the caller
            // is notified.
            var NewCallBack = new Action<StateSave, StateSaveResponse>((Request, Response) =>
            {
                if (Action.Action == StateSaveActions.Load && Action.SelectedState != null)
                {
                    StageManager.LoadPrestigeScene(PrestigeScene.BucketAction.Load, new PrestigeScene.LoadBucket()
                    {
                        GameData = Action.SelectedState.GameData
                    });
                }
                SuccessCallBack.Trigger();
            });

            // Calls SaveCloudInternal directly and so bypasses the HasConflict guard in SaveCloud,
            // although SaveCloudInternal still checks CheckDependency. It sends the last
            // SerializedState, which only SaveRespectively sets.
            SaveCloudInternal(SerializedState, Action, NewCallBack, FailedCallBack);
        }

        protected void SaveCloud(string SerializedState)
        {
            if (CheckDependency() == false)
            {
                return;
            }

            // While a conflict is pending, automatic cloud saves are skipped, and only
            // ResolveConflict reaches the server.
            if (HasConflict == true)
            {
                return;
            }

            SaveCloudInternal(SerializedState);
        }

        protected void SaveCloudInternal(string SerializedState, StateSaveAction ForceAction = null, Action<StateSave, StateSaveResponse> SuccessCallBack = null, Action<ServerError> FailedCallBack = null)
        {
            // A save that is blocked, or that arrives while another request is in flight, is
            // reported to FailedCallBack as a ResponseError and is not queued.
            if (CheckDependency() == false ||
                CloudSaving == true)
            {
                FailedCallBack.Trigger(new ServerError() { ErrorCode = ServerErrorCode.ResponseError, ErrorMessage = "Internal Error" });
                return;
            }

            CloudSaving = true;
            var PlayerStateSaving = ServerManager.Create<StateSave, StateSaveResponse>().SetGameData(SerializedState);

            if (ForceAction != null)
            {
                PlayerStateSaving.SetAction(ForceAction);
            }

            PlayerStateSaving.Call(
            (Input, Response) =>
            {
                // Conflict is updated before the caller's callback runs, and a response without a
                // conflict clears an earlier one.
                if (Response.HasConflict)
                {
                    Conflict.Value = Response;
                }
                else
                {
                    Conflict.Value = null;
                }

                SuccessCallBack.Trigger(Input, Response);

                // CloudSaving is cleared on both the success path and the error path, so the next
                // request can start.
                CloudSaving = false;
            },
            (e) =>
            {
                FailedCallBack.Trigger(e);
                CloudSaving = false;
            });
        }

        public void Update()
        {
            if (CheckDependency() == false)
            {
                return;
            }

            // Time counts only while saving is allowed, so time spent locked, or in a scene that
            // forbids saving, does not count toward the intervals.
            TimePassed += Time.deltaTime;
            var NewSecond = TimePassed - LastChecked;

            // Fires about once per second and passes the real elapsed amount, for example 1.02
            // after 60 frames of 0.017 s, so the intervals track real time.
            if (NewSecond > 1.0f)
            {
                LastChecked = TimePassed;
                SaveStep(NewSecond);
            }
        }

        protected void SaveStep(float TimePassed)
        {
            var DoLocalSave = false;
            var DoCloudSave = false;
            
            // Example: with LocalSaveInterval 30 and steps of about 1.02 s, the 30th step reaches
            // 30.6, which is above 30, so it triggers a local save and resets the counter to 0,
            // dropping the 0.6 s overshoot.
            TimePassedLocalSave += TimePassed;

            if (TimePassedLocalSave > LocalSaveInterval)
            {
                DoLocalSave = true;
                TimePassedLocalSave = 0;
            }

            TimePassedCloudSave += TimePassed;

            if (TimePassedCloudSave > CloudSaveInterval)
            {
                DoCloudSave = true;
                TimePassedCloudSave = 0;
            }

            SaveRespectively(true, DoLocalSave, DoCloudSave);
        }

        /// <summary>
        /// Async uses a serialization job with a callback; otherwise the state is serialized on the
        /// calling thread before saving.
        /// </summary>
        protected void SaveRespectively(bool Async, bool DoLocalSave, bool DoCloudSave)
        {
            if (DoLocalSave == false && DoCloudSave == false)
            {
                return;
            }

            if (Async == true)
            {
                var CurrentFrame = Time.frameCount;
                if (CurrentFrame <= LastFrameTriggered)
                {
                    return;
                }

                var CallBack = new Action<string>(SerializedState =>
                {
                    // The string is stored before saving so that ResolveConflict can send exactly
                    // the last serialized state.
                    this.SerializedState = SerializedState;
                    SaveRespectivelyInternal(DoLocalSave, DoCloudSave, SerializedState);
                });
                GetSerializedState(CallBack);
            }
            else
            {
                var SerializedState = GetSerializedState();
                this.SerializedState = SerializedState;
                SaveRespectivelyInternal(DoLocalSave, DoCloudSave, SerializedState);
            }
        }
        
        protected void SaveRespectivelyInternal(bool DoLocalSave, bool DoCloudSave, string SerialiedState)
        {
            // Checked again because an async serialization can finish after a save lock has been
            // taken.
            if (CheckDependency() == false)
            {
                return;
            }

            if (DoLocalSave == false && DoCloudSave == false)
            {
                return;
            }

            if (DoLocalSave || DoCloudSave)
            {
                if (DoLocalSave)
                {
                    SaveLocal(SerialiedState);
                }

                // When the device reports no network, the cloud save is skipped and nothing is
                // queued; because the timer was already reset, the next automatic attempt comes
                // one full interval later.
                if (DoCloudSave == true &&
                    PlayerStateManager.InternetReachability != NetworkReachability.NotReachable &&
                    DoCloudSave == true)
                {
                    SaveCloud(SerialiedState);
                }
            }
        }

        protected void SaveFriendsState(bool Async)
        {
            if (Async == true)
            {
                // Aborting the previous job before starting a new one leaves only the latest
                // friends snapshot pending.
                if (SerializingFriendsStateJob != null)
                {
                    SerializingFriendsStateJob.Abort();
                }

                SerializingFriendsStateJob = DependencyManager.Serialize("FriendState", PlayerStateManager.FriendsState,
                (SerializedState) =>
                {
                    SaveFriendsStateInternal(SerializedState);
                });
            }
            else
            {
                var SerializedState = DependencyManager.Serialize(PlayerStateManager.FriendsState);
                SaveFriendsStateInternal(SerializedState);
            }
        }

        protected void SaveFriendsStateInternal(string SerializedState)
        {
            if (CheckDependency() == false)
            {
                return;
            }

            // Friends data has its own PlayerPrefs key, separate from the main state, and is not
            // written while saving is blocked.
            PlayerPrefs.SetString("FriendsData", SerializedState);
        }

        protected void PrepareForSave()
        {
            // Server time is recorded only after at least one sync with the server; until then the
            // state keeps its earlier SavedServerTime.
            if (TimeManager.HasSyncedWithServerOnce == true)
            {
                PlayerStateManager.State.SavedServerTime = TimeManager.Time;
            }
        }

        public string GetSerializedState()
        {
            PrepareForSave();

            return GetSerializedStateSync();
        }

        public void GetSerializedState(Action<string> CallBack)
        {
            PrepareForSave();

            GetSerializedStateAsync(CallBack);
        }

        protected string GetSerializedStateSync()
        {
            return DependencyManager.Serialize(PlayerStateManager.State);
        }

        protected void GetSerializedStateAsync(Action<string> CallBack)
        {
            // An unfinished job is aborted, so the newer snapshot replaces the one still being
            // built.
            if (SerializingStateJob != null)
            {
                SerializingStateJob.Abort();
            }

            SerializingStateJob = DependencyManager.Serialize("PlayerState", PlayerStateManager.State, (SerializedState) =>
            {
                CallBack.Trigger(SerializedState);
            });
        }

        /// <summary>
        /// Settles the player ID after a load. Example: with a cached "A" and a state ID "B",
        /// priority Cached uses "A" and priority State uses "B". If the preferred source is empty
        /// the other one is used, and if both are empty no ID is set.
        /// </summary>
        protected void AfterLoad(PlayerIdPriority IdPriority)
        {
            var State = PlayerStateManager.State;
            var StatePlayerID = PlayerStateManager.State.mPlayerID;
            var StatePlayerIDIsNotEmpty = (string.IsNullOrEmpty(StatePlayerID) == false);

            var CachedPlayerID = PlayerStateManager.StateMeta.CachedPlayerID;
            var CachedPlayerIDIsNotEmpty = string.IsNullOrEmpty(CachedPlayerID) == false;

            if (IdPriority == PlayerIdPriority.State)
            {
                if (StatePlayerIDIsNotEmpty == true)
                {
                    PlayerStateManager.SetPlayerID(StatePlayerID);
                }
                else
                {
                    if (CachedPlayerIDIsNotEmpty == true)
                    {
                        PlayerStateManager.SetPlayerID(CachedPlayerID);
                    }
                }
            }
            else if (IdPriority == PlayerIdPriority.Cached)
            {
                if (CachedPlayerIDIsNotEmpty == true)
                {
                    PlayerStateManager.SetPlayerID(CachedPlayerID);
                }
                else
                {
                    if (StatePlayerIDIsNotEmpty == true)
                    {
                        PlayerStateManager.SetPlayerID(StatePlayerID);
                    }
                }
            }

            // Every loaded state ends up with a SaveID, generated once if it has none.
            if (string.IsNullOrEmpty(State.SaveID))
            {
                State.SaveID = Guid.NewGuid().ToString();
            }

            // Cached Currency
            var LocalFreeGems = PlayerStateManager.StateMeta.CachedFreeGems;
            var LocalPaidGems = PlayerStateManager.StateMeta.CachedPaidGems;

            // The cached amounts are zeroed before they are credited, so a later load does not add
            // the same gems a second time.
            PlayerStateManager.StateMeta.CachedFreeGems = 0;
            PlayerStateManager.StateMeta.CachedPaidGems = 0;

            // Only positive amounts are credited, and free and paid gems both go through the same
            // AddGems call.
            if (LocalFreeGems > 0)
            {
                PlayerStateManager.AddGems((Currency)LocalFreeGems);
            }

            if (LocalPaidGems > 0)
            {
                PlayerStateManager.AddGems((Currency)LocalPaidGems);
            }
        }

        protected bool CheckDependency()
        {
            // Refuses while any save lock is held, when there is no active scene, or when the
            // active scene's AllowDataSaveOnPaused is false.
            if (IsPaused == true)
            {
                return false;
            }

            if (StageManager == null ||
                StageManager.ActiveScene == null)
            {
                return false;
            }

            if (StageManager.ActiveScene.AllowDataSaveOnPaused == false)
            {
                return false;
            }

            return true;
        }

        public bool IsPaused => SaveLocks.Count > 0;
        protected List<SaveLockDisposable> SaveLocks = new List<SaveLockDisposable>();
        public IDisposable Pause()
        {
            // The SaveManagerLocked event fires before the first lock is added, while IsPaused is
            // still false, so its synchronous save passes CheckDependency.
            if ( SaveLocks.Count == 0 )
            {
                OnEvent(SaveMajorEvents.SaveManagerLocked);
            }

            // Each caller gets its own lock, and saving stays blocked until every lock has been
            // disposed.
            var NewLock = new SaveLockDisposable(this);
            SaveLocks.Add(NewLock);
            return NewLock;
        }

        private void ReleasePause(SaveLockDisposable SaveLock)
        {
            // The lock is removed before the count is checked, so the saves triggered by the
            // Unlocked event pass CheckDependency.
            if (SaveLocks.Contains(SaveLock) == true)
            {
                SaveLocks.Remove(SaveLock);
            }

            if (SaveLocks.Count < 1)
            {
                OnEvent(SaveMajorEvents.SaveManagerUnlocked);
            }
        }

        /// <summary>
        /// Handle returned by Pause; disposing it releases this lock on the manager that issued it.
        /// </summary>
        protected class SaveLockDisposable : IDisposable
        {
            protected PlayerStateSaveManager Container;
            
            public SaveLockDisposable(PlayerStateSaveManager Container)
            {
                this.Container = Container;
            }

            public void Dispose()
            {
                Container.ReleasePause(this);
            }
        }
    }
}
