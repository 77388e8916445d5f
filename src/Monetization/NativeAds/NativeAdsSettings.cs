/*
 * Describes the JSON shape of the native ads list that NativeAdsAdapter deserializes. JsonProperty
 * names map the lowercase keys to these properties.
 */
using MelleVel.Scenes.Game.News;
using Newtonsoft.Json;

namespace MelleVel.Monetization.NativeAds
{
    public class NativeAdsSettings
    {
        [JsonProperty("nativeAds")]
        public NativeAdsItemSetting[] NativeAds { get; set; }
    }

    public class NativeAdsItemSetting
    {
        /// <summary>
        /// None makes an entry eligible on every platform; otherwise it must match the current
        /// platform.
        /// </summary>
        [JsonProperty("platform")]
        public NewsPlatform Platform { get; set; }
        /// <summary>
        /// FullScreen entries also load a content image, and Video entries are never drawn.
        /// </summary>
        [JsonProperty("type")]
        public NativeAdTypes Type { get; set; }
        [JsonProperty("iosUrl")]
        public string IosUrl { get; set; }
        [JsonProperty("androidUrl")]
        public string AndroidUrl { get; set; }
        [JsonProperty("contentUrl")]
        public string ContentUrl { get; set; }
        /// <summary>
        /// Seconds counted down by the popup; also the divisor for its fill amount.
        /// </summary>
        [JsonProperty("time")]
        public float Time { get; set; }
        [JsonProperty("bannerUrl")]
        public string BannerUrl { get; set; }
        /// <summary>
        /// Passed as the Chance of the entry's request item when one entry is drawn.
        /// </summary>
        [JsonProperty("chances")]
        public int Chances { get; set; }
    }
}
