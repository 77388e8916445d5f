/*
 * Extends the admin gift setting with a key and a time window; ExpiresAt adds the duration to the
 * start, so StartsAt 1000 with ExpiresIn 3600 expires at 4600.
 */
using MelleVel.Localization;
using MelleVel.Notification;
using MelleVel.Settings.Elements;
using MelleVel.State;
using Zenject;
using Newtonsoft.Json;

namespace MelleVel.SpecialOffers
{
    /// <summary>
    /// Setting for admin gift message
    /// </summary>
    public class GlobalAdminGift : AdminGiftSetting
    {
        [JsonProperty("key")] public string Key { get; set; }

        [JsonProperty("startsAt")] public long StartsAt { get; set; }

        [JsonProperty("expiresIn")]
        public long ExpiresIn { get; set; }

        [JsonIgnore]
        public long ExpiresAt => StartsAt + ExpiresIn;
    }
}
