using UnityEngine;

namespace Host
{
    /// <summary>
    /// The house ads' list (NativeAdsAdapter.NativeAdsURL) where a device that fetched it before keeps
    /// it: the adapter's cache, PlayerPrefs "nativeAds". The CDN is not reachable here, so the game's
    /// adapter falls back to that cache.
    /// </summary>
    public static class NativeAdsList
    {
        public const string Json = "{\"nativeAds\":[{\"platform\":\"Android\",\"type\":\"Image\",\"androidUrl\":\"https://promo.example/game\",\"time\":5,\"chances\":1}]}";

        public static void Register() { PlayerPrefs.SetString("nativeAds", Json); }
    }
}
