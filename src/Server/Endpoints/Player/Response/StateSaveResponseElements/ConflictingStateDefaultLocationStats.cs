/*
 * Summarizes a whole player state as the stats of a conflicting save. On top of the base location
 * fields it adds player-wide currencies, level, first and last seen times, and the purchased item
 * count. It also holds one nested stats entry per event state and per boulder state.
 * InitializeForLocation fills everything from a PlayerState, creating the nested entries through
 * the injected DependencyManager with a callback that initializes each one from its own state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelleVel.Boulder.State;
using MelleVel.DataTypes;
using MelleVel.Dependency;
using MelleVel.GameTime;
using MelleVel.ItemDecoration.State;
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using Zenject;

namespace MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements
{
    public class ConflictingStateDefaultLocationStats : BaseConflictingStateLocationStats
    {
        #region Public
        [JsonProperty("gems")]
        public Currency Gems;

        [JsonProperty("goldBars")]
        public Currency GoldBars;

        [JsonProperty("playerLevel")]
        public int Level;

        [JsonProperty("lastSeen")]
        public long LastSeen;

        [JsonProperty("firstSeen")]
        public long FirstSeen;

        [JsonProperty("itemsPurchased")]
        public int ItemsPurchased;

        /// <summary>
        /// Parsed from "boulderStates". The Boulder getter creates an empty list when the key is
        /// absent, as Events does for "eventsStates".
        /// </summary>
        [JsonProperty("boulderStates")]
        protected List<ConflictingStateBoulderLocationStats> mBoulder;

        [JsonIgnore]
        public List<ConflictingStateBoulderLocationStats> Boulder
        {
            get { return mBoulder ?? (mBoulder = new List<ConflictingStateBoulderLocationStats>()); }
        }

        [JsonProperty("eventsStates")]
        protected List<ConflictingStateEventLocationStats> mEvents;

        [JsonIgnore]
        public List<ConflictingStateEventLocationStats> Events
        {
            get { return mEvents ?? (mEvents = new List<ConflictingStateEventLocationStats>()); }
        }
        #endregion
        #region Inject

        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected DependencyManager DependencyManager;

        #endregion

        #region Constructors and Destructors

        public ConflictingStateDefaultLocationStats()
        {
        }

        #endregion

        #region Methods

        public void InitializeForLocation(PlayerState LocationState)
        {
            // The PlayerState itself is passed as the GrowLocationState, so the shared base fields
            // come straight from it.
            base.InitializeForLocation(LocationState);
            Gems = LocationState.Gems.Value;
            GoldBars = LocationState.Metacurrency.Value;
            Level = LocationState.PlayerLevel;
            // LastSeen is the local clock at the time of the call, not a value taken from the
            // state.
            LastSeen = System.DateTime.Now.Unix();
            // Counts item states whose Purchased value is true; for example, 5 items with 2
            // purchased gives 2.
            ItemsPurchased = LocationState.ItemDecorationState.ItemStates.Where(x => x.Purchased.Value).Count();
            // Without a start date, FirstSeen keeps its default of 0.
            if (LocationState.StartDateTime != null)
            {
                FirstSeen = LocationState.StartDateTime.Value.Unix();
            }

            // Entries are appended without clearing, so calling this twice on one instance adds
            // every event and boulder entry twice.
            LocationState.DestinationState.EventStates.ForEach(
                e =>
                {
                    // DependencyManager must already be injected when this runs, since every
                    // nested entry is created through it.
                    this.Events.Add(DependencyManager.Create<ConflictingStateEventLocationStats>(
                        Element =>
                        {
                            Element.InitializeForLocation(e);
                        }));
                });

            LocationState.BoulderState.States.ForEach(
                e =>
                {
                    this.Boulder.Add(DependencyManager.Create<ConflictingStateBoulderLocationStats>(
                        Element =>
                        {
                            Element.InitializeForLocation(e);
                        }));
                });
        }

        #endregion
    }
}
