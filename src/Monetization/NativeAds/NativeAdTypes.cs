/*
 * Native ad formats: Image 0, Video 1 and FullScreen 2.
 */
namespace MelleVel.Monetization.NativeAds
{
    public enum NativeAdTypes
    {
        Image,
        Video,
        FullScreen
    }
}
