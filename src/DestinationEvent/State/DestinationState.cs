/*
 * Keeps the player's saved progress across destination events: which event IDs have been seen, one
 * DestinationEventState per joined event, and reminder fields. It is serialized with Json.NET,
 * while the Zenject-injected managers stay out of the save. CreateEventState builds or reuses a
 * state for an event setting, and records the time, cash and gems the player had on joining.
 * CleanUpBrokenStates and ClearEventState prune that list, always removing from the highest index
 * down so the indices still to be removed stay valid. Event settings are looked up by EventID
 * through GameSettingsManager, so injection must have run before any lookup or cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;
using MelleVel.GameTime;
using MelleVel.State;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Settings;
using MelleVel.Dependency;

namespace MelleVel.DestinationEvent.State
{
    public class DestinationState
    {
        /// <summary>
        /// The backing list is the serialized form; a save without this key leaves it null until
        /// EventSeen first creates it, and a list never read serializes as null.
        /// </summary>
        [JsonProperty("eventSeen")]
        protected List<string> mEventSeen;

        [JsonIgnore]
        public List<string> EventSeen
        {
            get
            {
                if (mEventSeen == null)
                {
                    mEventSeen = new List<string>();
                }
                return mEventSeen;
            }
        }

        [JsonProperty("eventStates")]
        protected List<DestinationEventState> mEventStates;

        [JsonIgnore]
        public List<DestinationEventState> EventStates
        {
            get
            {
                if (mEventStates == null)
                {
                    mEventStates = new List<DestinationEventState>();
                }
                return mEventStates;
            }
        }

        /// <summary>
        /// Filled by Zenject and excluded from both Unity and Json.NET serialization, so a freshly
        /// deserialized instance has these null until it is injected.
        /// </summary>
        [NonSerialized]
        [Inject]
        [JsonIgnore]
        public GameSettingsManager GameSettingsManager;

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        public PlayerStateManager PlayerStateManager;

        [JsonProperty("eventReminderCoolDown")]
        public double EventReminderCoolDown { get; set; }

        [JsonProperty("eventReminded")]
        public string EventReminded { get; set; }

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        public DependencyManager DependencyManager;

        public DestinationEventSetting GetEventSettingByEventID(string EventID)
        {
            // Linear scan of the configured events; returns null when no setting has this ID and
            // the first match when several share it.
            return GameSettingsManager.Setting.DestinationEvents.Where(x => x.EventID == EventID).FirstOrDefault();
        }

        public void CleanUpBrokenStates()
        {
            List<int> RemovalIndx = new List<int>();

            // Pairs each state with its list position; the query is lazy, but AddRange enumerates
            // both filters before any removal, so they see the unmodified list.
            var indxdStates = EventStates.Select((e, i) => new { Item = e, Index = i });

            //- An Event State that has no event
            var noEventStates = indxdStates.Where(x => x.Item.EventSetting == null).Select(x => x.Index);

            //- An Event State where it's event is not active AND not collectible
            var passingEventStates = indxdStates.Where(x => x.Item.EventSetting != null && !x.Item.EventSetting.IsActive && !x.Item.EventSetting.IsCollectible).Select(x => x.Index);

            RemovalIndx.AddRange(noEventStates);
            RemovalIndx.AddRange(passingEventStates);

            //- Turn it into a list, then order
            RemovalIndx = RemovalIndx.Distinct().OrderByDescending(x => x).ToList();

            //- Removal indexes
            for (int k = 0; k < RemovalIndx.Count; k++)
            {
                int r_indx = RemovalIndx[k];
                EventStates.RemoveAt(r_indx);
            }
        }

        public void ClearEventState(DestinationEventSetting EventSetting)
        {
            // Reset Events
            EventSetting.HasPlayerSeenEventIntro = false;

            // Collects every state joined to this event, highest index first, so duplicates
            // sharing a JoinedEventId are all removed without index shifts.
            List<int> MatchingIndx = EventStates.Select((e, i) => new { Item = e, Index = i }).Where(x => x.Item.JoinedEventId == EventSetting.EventID).Select(x => x.Index).OrderByDescending(x => x).ToList();

            for (int k = 0; k < MatchingIndx.Count; k++)
            {
                DestinationEventState eventState = EventStates[MatchingIndx[k]];
                if (eventState != null)
                {
                    if (eventState.EventRecorder != null)
                    {
                        // The recorder is closed while its state is still reachable; after
                        // RemoveAt this method holds no reference to it.
                        eventState.EventRecorder.Close();
                    }
                }

                EventStates.RemoveAt(MatchingIndx[k]);
            }
        }

        public DestinationEventState GetEventStateByID(string eventID)
        {
            return EventStates.Where(x => x.JoinedEventId == eventID).FirstOrDefault();
        }

        public DestinationEventState CreateEventState(DestinationEventSetting eventSetting)
        {
            // Reusing an existing state means repeated calls for one EventID return the same
            // object, and the join snapshot below is taken only on first creation.
            DestinationEventState sender = GetEventStateByID(eventSetting.EventID);
            if (sender == null)
            {
                // Created through DependencyManager so the new state has its injected managers
                // before LoadDefaults runs.
                sender = DependencyManager.Create<DestinationEventState>();
                sender.LoadDefaults(eventSetting.LocationID);
                sender.JoinedTime = TimeManager.Time;
                sender.JoinedEventId = eventSetting.EventID;
                // Requires PlayerStateManager.State to be a GrowLocationState; any other type
                // makes this cast throw InvalidCastException.
                sender.JoinedCashBalance = ((GrowLocationState)PlayerStateManager.State).Cash.Value;
                sender.JoinedGemsSpent = PlayerStateManager.State.TotalGemsSpent;

                EventStates.Add(sender);
            }
            return sender;
        }

        public bool GetHasSeenEvent(DestinationEventSetting EventSetting)
        {
            return EventSeen.Contains(EventSetting.EventID);
        }

        public void SetHasSeenEvent(DestinationEventSetting EventSetting)
        {
            // Keeps EventSeen free of duplicate IDs.
            if (!EventSeen.Contains(EventSetting.EventID))
            {
                EventSeen.Add(EventSetting.EventID);
            }
        }

        public void ClearHasSeenEvent(DestinationEventSetting EventSetting)
        {
            if (EventSeen.Contains(EventSetting.EventID))
            {
                EventSeen.Remove(EventSetting.EventID);
            }
        }
    }

}
