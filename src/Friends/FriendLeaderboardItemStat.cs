/*
 * Holds a friend's leaderboard stats as read from JSON. It exposes a strain-count table that
 * contains every tree tier, with zero for any tier the server left out.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelleVel.Friends
{
    public class FriendLeaderboardItemStat
    {
        [JsonProperty("playerLevel")]
        public int PlayerLevel { get; set; }

        /// <summary>
        /// Only the setter is public, so JSON can fill the count, but the value can be read only
        /// inside this class or a subclass.
        /// </summary>
        [JsonProperty("strainsCount")]
        public int mmStrainsCount { protected get; set; }

        [JsonProperty("strains")]
        protected Dictionary<MelleVel.State.Elements.BusinessTreeTypes, int> mmStrainStatus { get; set; }

        [JsonIgnore]
        protected Dictionary<MelleVel.State.Elements.BusinessTreeTypes, int> mStrainStatus { get; set; }

        [JsonIgnore]
        public Dictionary<MelleVel.State.Elements.BusinessTreeTypes, int> StrainStatus
        {
            get
            {
                // The table is built once and cached, so later changes to the raw table do not
                // show here. Example: a raw table of {Rare: 2} yields Locked 0, Common 0, Uncommon
                // 0, Elite 0, Rare 2 and Legendary 0.
                if (mStrainStatus == null)
                {
                    if (mmStrainStatus == null)
                    {
                        // A missing "strains" entry leaves the raw table null; treating it as
                        // empty gives an all-zero result instead of an exception in the loop.
                        mmStrainStatus = new Dictionary<MelleVel.State.Elements.BusinessTreeTypes, int>();
                    }
                    Dictionary<MelleVel.State.Elements.BusinessTreeTypes, int> mNewStrainStatus = new Dictionary<MelleVel.State.Elements.BusinessTreeTypes, int>()
                    {
                        { State.Elements.BusinessTreeTypes.Locked, 0 },
                        { State.Elements.BusinessTreeTypes.Common, 0 },
                        { State.Elements.BusinessTreeTypes.Uncommon, 0 },
                        { State.Elements.BusinessTreeTypes.Elite, 0 },
                        { State.Elements.BusinessTreeTypes.Rare, 0 },
                        { State.Elements.BusinessTreeTypes.Legendary, 0 },
                    };

                    foreach (KeyValuePair<State.Elements.BusinessTreeTypes, int> item in mmStrainStatus)
                    {
                        mNewStrainStatus[item.Key] = mmStrainStatus[item.Key];
                    }

                    mStrainStatus = mNewStrainStatus;
                }
                return mStrainStatus;
            }
        }
    }
}
