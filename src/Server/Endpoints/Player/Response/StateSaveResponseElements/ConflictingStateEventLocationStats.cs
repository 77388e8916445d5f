/*
 * Location stats for one destination event, adding the joined event ID and the lifetime cash
 * earned. It also derives two values that are not serialized: the matching event setting from
 * GameSettingsManager, and a progress fraction of rewards reached. Both are cached on first read.
 */
using System;
using System.Linq;
using MelleVel.DataTypes;
using MelleVel.Settings;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using Zenject;


namespace MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements
{
    public class ConflictingStateEventLocationStats : BaseConflictingStateLocationStats
    {
        #region Public

        [JsonProperty("eventID")]
        public string EventID;

        [JsonProperty("lifetimeCash")]
        public Currency LifetimeCash;

        #endregion

        #region Inject

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected GameSettingsManager GameSettingsManager;

        #endregion

        #region Constructors and Destructors

        public ConflictingStateEventLocationStats()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Cache for EventSetting. A failed lookup leaves it null, so the search runs again on the
        /// next read.
        /// </summary>
        [JsonIgnore] protected DestinationEventSetting mEventSetting { get; set; }

        /// <summary>
        /// Cache for Progress. Once set it is not recomputed, so later changes to LifetimeCash or
        /// EventID are not reflected.
        /// </summary>
        [JsonIgnore]
        protected double? mProgress;

        [JsonIgnore]
        public DestinationEventSetting EventSetting
        {
            get
            {
                if (mEventSetting == null)
                {
                    // Takes the first setting whose EventID matches, so if several match, the
                    // earliest one in the list wins.
                    mEventSetting = GameSettingsManager.Setting.DestinationEvents
                        .FirstOrDefault(x => x.EventID == EventID);
                }
                return mEventSetting;
            }
        }

        [JsonIgnore]
        public double Progress
        {
            get
            {
                if (!mProgress.HasValue)
                {
                    // One flag per reward, true when LifetimeCash meets that reward's
                    // CashRequirement. For example, requirements of 100, 300, 600 and 1000 with
                    // 500 earned give 2 of 4, so Progress is 0.5.
                    var rewards =
                                EventSetting.Rewards.Select(x => x.CashRequirement <= this.LifetimeCash).ToList();
                    var available = rewards.Count(x => x);

                    // The fraction is clamped to the range 0 to 1 before it is cached.
                    mProgress = Math.Min(1, Math.Max(0, ((double)available) / rewards.Count));
                }

                return mProgress.Value;
            }
        }

        /// <summary>
        /// Returns true if the progress is greater than zero (number of collectible rewards)
        /// </summary>
        [JsonIgnore]
        public bool IsCollectible => Progress > 0;

        /// <summary>
        /// True if the event is active.
        /// </summary>
        [JsonIgnore]
        public bool IsActive
        {
            // The null check makes an event ID with no matching setting read as inactive.
            get { return EventSetting != null && EventSetting.IsActive; }
        }

        #endregion

        #region Methods

        public void InitializeForLocation(DestinationEventState LocationState)
        {
            base.InitializeForLocation(LocationState);
            // EventID is set after the base fields, from the event the state joined.
            EventID = LocationState.JoinedEventId;
            LifetimeCash = LocationState.LifeTimeCashEarning;
        }


        #endregion
    }
}
