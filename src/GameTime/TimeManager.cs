/*
 * Tracks the game's own clock in seconds, kept in player prefs. The clock is a fractional value
 * advanced each frame by unscaled time and set from the server timestamp on resume. Update passes
 * each accepted frame delta to PlayerStateManager and resyncs its independent time, and a positive
 * Speed both raises Unity's time scale and adds skipped time. Most members are static, so other
 * code reads Time without needing the instance, which Awake stores in Instance. Pausing or
 * quitting writes the clock to prefs immediately.
 */
using UnityEngine;
using System;
using Zenject;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Scenes;
using MelleVel.State;
using MelleVel.Settings;
using MelleVel.Persisting.Base;
using MelleVel.State.Helpers;

namespace MelleVel.GameTime
{
    public class TimeManager : BasePersistingSubManager
    {
        /// <summary>
        /// Starts false each time the app runs and is set by SetServerTimestamp. The prefs-backed
        /// HasSyncedWithServerOnce remembers a sync across sessions.
        /// </summary>
        public static bool HasSyncedThisSession = false;
        protected static string HasSyncedOnceKey = "HasSyncedTime";
        public static bool HasSyncedWithServerOnce
        {
            get{ return PrefsUtil.GetBool(HasSyncedOnceKey, false);}
            private set{PrefsUtil.SetBool(HasSyncedOnceKey, value);}
        }
        
        public static readonly string TimePrefKey = "TrackedTime";
        public static readonly long MinTimeValue = 1492646400;

        /// <summary>
        /// True only when the device is online and a server timestamp has arrived during this
        /// session.
        /// </summary>
        public static bool IsOnlineAndSynced
        {
            get
            {
                if (PlayerStateManager.IsConnectedToInternet == false)
                {
                    return false;
                }
                if (HasSyncedThisSession == false)
                {
                    return false;
                }

                return true;
            }
        }

        private static float mSpeed;
        public static float Speed
        {
            get { return mSpeed;  }
            set
            {
                mSpeed = value;
                // The time scale never goes below 1: a Speed of 3 gives 4, and a Speed of 0 or
                // less gives 1.
                UnityEngine.Time.timeScale = Mathf.Max(1f, mSpeed + 1f);
            }
        }

        /// <summary>
        /// Held in memory and loaded from prefs on first read, with 0 as the default.
        /// </summary>
        private static double? mTimeFractional;
        private static double mTimeLastPrefsWrite = 0;
        public static double TimeFractional
        {
            get
            {
                if (mTimeFractional.HasValue)
                {
                    return mTimeFractional.Value;
                }
                double defaultVal = 0;
                mTimeFractional = PrefsUtil.GetDouble(TimePrefKey, defaultVal);
                return mTimeFractional.Value;
            }
            protected set
            {
                mTimeFractional = value;
                // Prefs are written only when the clock has moved more than 30 seconds past the
                // last write. Example: after a write at 1000, setting 1020 stays in memory and
                // setting 1031 writes. mTimeLastPrefsWrite starts at 0, so the first large value
                // set after launch is written at once.
                if (value - mTimeLastPrefsWrite > 30.0)
                {
                    mTimeLastPrefsWrite = value;
                    PrefsUtil.SetDouble(TimePrefKey, value);
                }
            }
        }

        public static double TimeAsDouble
        {
            get
            {
                // Sum of the tracked clock and both skip offsets, with fractions kept.
                return TimeFractional + TimeSkipped + EditorTimeSkipped;
            }
        }

        public static long Time
        {
            get
            {
                // Each part is truncated before adding, so Time can be one lower than
                // floor(TimeAsDouble). Example: parts of 10.6 and 0.6 give 10, not 11.
                long time = (long)(TimeFractional);
                time += (long)TimeSkipped + EditorTimeSkipped;
                return time;
            }
        }

        public static long AdjustTime(long Time)
        {
            // Shifts a raw timestamp by the same skip offsets that Time includes.
            return Time = Time + (long)TimeSkipped + EditorTimeSkipped;
        }

        public static DateTime DeviceTime
        {
            get { return DateTime.UtcNow.AddSeconds(TimeSkipped + EditorTimeSkipped); }
        }

        public static int EditorTimeSkipped
        {
            get
            {
                int Skip = 0;
                return Skip;
            }
        }
        /// <summary>
        /// Always reads as 0; assignments only store the value in PlayerPrefs under "TimeSkipped".
        /// </summary>
        public static float TimeSkipped {
            get
            {
                return 0f;
            }
            protected set
            {
                PlayerPrefs.SetFloat("TimeSkipped", value);
            }
        }

        private static float? PausedTimeScale;
        /// <summary>
        /// Pause and resume are idempotent: a second pause keeps the scale saved by the first, and
        /// resume without a prior pause does nothing.
        /// </summary>
        public static void TimeScalePause()
        {
            if (PausedTimeScale.HasValue)
            {
                return;
            }

            PausedTimeScale = UnityEngine.Time.timeScale;
            UnityEngine.Time.timeScale = 0;
        }

        public static void TimeScaleResume()
        {
            if (PausedTimeScale.HasValue == false)
            {
                return;
            }

            UnityEngine.Time.timeScale = PausedTimeScale.Value;
            PausedTimeScale = null;
        }

        public static TimeManager Instance { get; private set; }

        public override int EventExecutionOrder
        {
            get
            {
                return 2;
            }
        }

        protected MelleVel.Scenes.StageManager StageManager;
        protected ServerManager ServerManager;
        protected PlayerStateManager PlayerStateManager;
        protected MelleVel.Settings.GameSettingsManager GameSettingsManager;
        protected MelleVel.DestinationEvent.DestinationEventManager DestinationEventManager;

        [Inject]
        public void Construct(ServerManager serverManager,
                    PlayerStateManager playerStateManger,
                    MelleVel.Settings.GameSettingsManager gameSettingsManager,
                    MelleVel.Scenes.StageManager stageManager,
                    MelleVel.DestinationEvent.DestinationEventManager destinationEventManager
            )
        {
            ServerManager = serverManager;
            PlayerStateManager = playerStateManger;
            GameSettingsManager = gameSettingsManager;
            StageManager = stageManager;
            DestinationEventManager = destinationEventManager;
        }

        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Advances the player state by the skipped seconds, then resyncs its independent time to
        /// the new clock.
        /// </summary>
        public void AddTimeSkip(float Seconds)
        {
            TimeSkipped += Seconds;
            PlayerStateManager.AddSeconds(Seconds, TimestepReason.Ticks);
            PlayerStateManager.SyncIndependentTime(TimeAsDouble);
        }

        public float SetTimeSkip(float Seconds)
        {
            // Returns the old skip minus the requested one. Since TimeSkipped reads as 0, a
            // request of 30 returns -30.
            float DeltaTimeSkip = TimeSkipped - Seconds;
            TimeSkipped = Seconds;
            return DeltaTimeSkip;
        }

        /// <summary>
        /// Returns the time elapsed between the current time and the time represented by the given server timestamp.
        /// </summary>
        public static long TimeSince(long stamp)
        {
            // Both values are in seconds on the adjusted clock; the result is negative when the
            // stamp lies in the future.
            return Time - stamp;
        }

        /// <summary>
        /// A TimeSpan representing the amount of time elapsed between the current time and the time represented by the given server timestamp.
        /// </summary>
        public static TimeSpan SpanSince(long stamp)
        {
            return TimeSpan.FromSeconds(TimeSince(stamp));
        }

        public void SetServerTimestamp(long Timestamp)
        {
            // Assigning through the TimeFractional setter also writes prefs when the clock jumps
            // more than 30 s past the last write.
            HasSyncedWithServerOnce = true;
            HasSyncedThisSession = true;
            TimeFractional = Timestamp;
        }

        public void Update()
        {
            
            // The clock does not move until the player state is loaded, so frames before that are
            // not counted.
            if (PlayerStateManager.IsStateLoaded == false)
            {
                return;
            }

            float deltaTime = UnityEngine.Time.unscaledDeltaTime;
            // Frames longer than MaxTimeDeltaFromUpdate are not added to the clock or the player
            // state; such gaps are left for the server timestamp on resume to correct.
            if (deltaTime <= GameSettingsManager.Setting.Defaults.MaxTimeDeltaFromUpdate)
            {
                TimeFractional += deltaTime;
                PlayerStateManager.AddSeconds(deltaTime, TimestepReason.Ticks);
                PlayerStateManager.SyncIndependentTime(TimeAsDouble);
            }

            // This check is separate from the one above, so skipped time is added even on frames
            // that were dropped. Example: a Speed of 2 with a delta of 0.1 adds 0.2 s of skip.
            if (Speed > 0)
            {
                AddTimeSkip(deltaTime * Speed);
            }
        }

        /// <summary>
        /// Request id of the latest resume request; responses to older requests are ignored in
        /// SessionResumeComplete.
        /// </summary>
        protected string ActiveSessionResumeRequestID;

        public override void OnGameResumed()
        {
            Server.Endpoints.Player.SessionResume Request = ServerManager.Create<Server.Endpoints.Player.SessionResume, Server.Endpoints.Player.Response.SessionResumeResponse>();
            ActiveSessionResumeRequestID = Request.RequestID;
            
            Request.Call(SessionResumeComplete, SessionResumeFailed);
        }

        protected void SessionResumeComplete(Server.Endpoints.Player.SessionResume Request, Server.Endpoints.Player.Response.SessionResumeResponse Response)
        {
            // Only the newest request's response is applied, and only when it carries a timestamp.
            // The location time is then resynced with the Resume idle-income reason.
            if (Request.RequestID == this.ActiveSessionResumeRequestID && Response.ServerTimestamp != null)
            {
                SetServerTimestamp(Response.ServerTimestamp.Value);
                PlayerStateManager.SyncLocationTime(MelleVel.Scenes.Game.Popups.IdleIncome.IdleIncomeReason.Resume);
            }
        }

        protected void SessionResumeFailed(ServerError Error)
        {

        }

        public override void OnGamePaused()
        {
            // Pause and quit bypass the 30 s throttle and persist the exact clock.
            Save();
        }

        public override void OnGameQuit()
        {
            Save();
        }


        protected void Save()
        {
            // Updating the last-write mark makes the throttle measure from this save.
            mTimeLastPrefsWrite = TimeFractional;
            PrefsUtil.SetDouble(TimePrefKey, TimeFractional);
        }

        public static DateTime EpochToDateTime(double stamp)
        {
            // Converts seconds since the Unix epoch into a UTC DateTime.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(stamp);
        }
    }
}
