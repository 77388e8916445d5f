/*
 * Shape of a combined server payload for Newtonsoft: the game settings, raw language data kept as
 * a JObject, and the list of global admin gifts.
 */
using System.Collections.Generic;
using MelleVel.Localization;
using MelleVel.SpecialOffers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelleVel.Settings
{
    public class ServerCombinedData
    {
        [JsonProperty("Settings")]
        public GameSettings Settings;
        [JsonProperty("Languages")]
        public JObject Languages;
        [JsonProperty("globalGifts")]
        public List<GlobalAdminGift> GlobalGifts;
    }
}
