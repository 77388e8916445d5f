/*
 * Parses the server's reply to a session start and writes its results into shared client state.
 * These results are the obsolete and tournament flags, the minimum version, the player ID, the
 * server time and a cached admin gift. The managers it writes to are injected by Zenject, so
 * Process depends on injection having happened before it runs. Values that Process does not
 * forward, such as the time difference, stay readable on the response.
 */
using MelleVel.Dependency;
using MelleVel.GameTime;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Settings;
using MelleVel.SpecialOffers;
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using System;
using Zenject;

namespace MelleVel.Server.Endpoints.Player.Response
{
    public class SessionStartResponse : BaseClientEndpointResponse<SessionStart, SessionStartResponse>
    {
        #region Public

        [JsonProperty("playerID")]
        public string PlayerID;

        [JsonProperty("serverTimestamp")]
        public long? ServerTimestamp;

        /// <summary>
        /// Helper field to return the time-difference.
        /// </summary>
        [JsonProperty("timeDifference")]
        public long? ServerTimeDifference;

        /// <summary>
        /// True if the server has set the client to obsolete.
        /// </summary>
        [JsonProperty("isObsolete")]
        public bool IsObsolete;

        /// <summary>
        /// The minimum version.
        /// </summary>
        [JsonProperty("minVersion")]
        public string MinVersion;

        /// <summary>
        /// The settings for an restore progress.
        /// </summary>
        [JsonProperty("restoreProgress")]
        public AdminRestoreProgress AdminRestoreProgress;

        [JsonProperty("adminGift")]
        public AdminGiftSetting GiftFromAdmin;

        [JsonProperty("tournamentsBlocked")]
        public bool TournamentsBlocked;

        #endregion

        #region Inject

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected PlayerStateManager PlayerStateManager;

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected TimeManager TimeManager;

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected DependencyManager DependencyManager;

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected GameSettingsManager GameSettingsManager;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SessionStartResponse()
        {
        }

        #endregion

        #region Methods

        public override void Process(SessionStart Request)
        {
            // Both flags are written on every start, so a later start that reports false clears an
            // earlier true.
            PlayerStateManager.StateMeta.IsObsolete = IsObsolete;
            PlayerStateManager.StateMeta.IsTournamentBlocked = TournamentsBlocked;

            // MinVersion is stored only when the client is obsolete; otherwise the previously
            // stored value is left as it was.
            if (IsObsolete)
            {
                PlayerStateManager.StateMeta.MinVersion = MinVersion;
            }

            // A null or empty ID leaves the stored player ID unchanged.
            if (string.IsNullOrEmpty(PlayerID) == false)
            {
                // if playerID is not empty, then we cann assume that a new player started
                PlayerStateManager.SetPlayerID(PlayerID);
            }

            // When the timestamp is absent, the time manager is not updated and keeps its current
            // server time.
            if (ServerTimestamp != null)
            {
                TimeManager.SetServerTimestamp(ServerTimestamp.Value);
            }

            // An invalid restore setting is dropped, so anyone reading AdminRestoreProgress sees
            // either null or a setting that passed IsValid.
            if (AdminRestoreProgress != null && AdminRestoreProgress.IsValid() == false)
            {
                AdminRestoreProgress = null;
            }

            // A missing gift leaves any gift cached earlier in place rather than clearing it.
            if (GiftFromAdmin != null)
            {
                PlayerStateManager.StateMeta.CacheGift = GiftFromAdmin;
            }
        }

        #endregion
    }
}
