/*
 * Per-level experience settings read from JSON. MaxFriendsBonus never reports a value below 1, and
 * it writes that clamped value back into the stored field.
 */
using Newtonsoft.Json;
using System;

namespace MelleVel.Settings.Elements
{
    public class ExperienceSetting
    {        
        [JsonProperty("l")]
        public int Level { get; set; }

        [JsonProperty("xp")]
        public Int64 Experience { get; set; }
        
        [JsonProperty("maxBonus")]
        protected float mMaxFriendsBonus { get; set; }

        [JsonIgnore]
        public float MaxFriendsBonus
        {
            get
            {
                // A missing or smaller "maxBonus" is raised to 1 and kept, so 0.4 reads as 1.0
                // from then on.
                if (mMaxFriendsBonus < 1.0f)
                {
                    mMaxFriendsBonus = 1.0f;
                }
                return mMaxFriendsBonus;
            }
        }
    }
}
