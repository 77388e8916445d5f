/*
 * A serializable snapshot of one location's progress, used inside conflicting save states. It
 * holds identifiers, season, currencies, boosters, jars, profit per second and strain data.
 * InitializeForLocation copies these values from a GrowLocationState, and derived types call it
 * first and then fill their own fields.
 */
using System.Collections.Generic;
using MelleVel.DataTypes;
using MelleVel.GameTime;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;

namespace MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements
{
    /// <summary>
    /// Generic class holding location stats, since different locations have the almost same entries
    /// </summary>
    public class BaseConflictingStateLocationStats
    {
        #region Public

        [JsonProperty("locationID")]
        public string LocationID;

        [JsonProperty("timeSpend")]
        public double TimeSpend;

        [JsonProperty("season")]
        public int Season;

        [JsonProperty("coins")]
        public Currency Coins;

        [JsonProperty("cash")]
        public Currency Cash;

        [JsonProperty("djBoost")]
        public Booster DJBoost;

        [JsonProperty("ledBoost")]
        public Booster LEDBoost;

        [JsonProperty("jars")]
        public Currency Jars;

        [JsonProperty("goldJars")]
        public Currency GoldJars;

        [JsonProperty("pps")]
        public Currency ProfitPerSecond;

        /// <summary>
        /// Keyed by BusinessTreeTypes. The public StrainStatus wraps it and creates an empty
        /// dictionary on read if none was parsed or assigned.
        /// </summary>
        [JsonProperty("strains")]
        protected Dictionary<BusinessTreeTypes, int> mStrainStatus;

        [JsonProperty("strainsCount")]
        public int StrainsCount;

        [JsonIgnore]
        public Dictionary<BusinessTreeTypes, int> StrainStatus
        {
            // Assigning null through the setter makes the next read create a new empty dictionary.
            get { return mStrainStatus ?? (mStrainStatus = new Dictionary<BusinessTreeTypes, int>()); }
            set { mStrainStatus = value; }
        }

        #endregion

        #region Constructors and Destructors

        public BaseConflictingStateLocationStats()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Virtual, but the derived types overload it with their own state types and call this
        /// version first.
        /// </summary>
        public virtual void InitializeForLocation(GrowLocationState LocationState)
        {
            LocationID = LocationState.LocationID;
            TimeSpend = LocationState.TimeSpend;
            Season = LocationState.Season;
            Coins = LocationState.Money.Value;
            Cash = LocationState.Cash.Value;

            // Each booster field takes the OverridenBoost of the matching boost type on the
            // location.
            Booster BoostMusic = LocationState.GetBoost(BoostTypes.Music).OverridenBoost;

            var BoostTurnTable = LocationState.GetBoost(BoostTypes.Turntable).OverridenBoost;

            // DJBoost takes the turntable boost when both boosts exist, because that one is
            // assigned second. If only music is set, music is kept, and if neither is set, DJBoost
            // keeps whatever it already held.
            if (BoostMusic != null)
            {
                DJBoost = BoostMusic;
            }
            if (BoostTurnTable != null)
            {
                DJBoost = BoostTurnTable;
            }

            // Unlike DJBoost, LEDBoost is assigned even when the lights boost is null.
            LEDBoost = LocationState.GetBoost(BoostTypes.Lights).OverridenBoost;
            Jars = LocationState.Jars.Value;
            GoldJars = LocationState.GoldJars.Value;
            ProfitPerSecond = LocationState.ProfitPerSecond;
            // The location's dictionary goes through the setter, so StrainStatus refers to
            // whatever object the state returns.
            StrainStatus = LocationState.StrainStatus;
            StrainsCount = LocationState.StrainTotalCount;
        }

        #endregion
    }
}
