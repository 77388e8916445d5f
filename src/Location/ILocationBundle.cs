using UniRx;

namespace MelleVel.Location
{
    /// <summary>
    /// Contract for location bundles
    /// </summary>
    public interface ILocationBundle
    {
        /// <summary>
        /// Both are UniRx ReactiveProperty, so consumers can subscribe to changes instead of
        /// polling.
        /// </summary>
        ReactiveProperty<bool> HasDownloaded { get; }
        ReactiveProperty<float> DownloadProgress { get; }
        string SkinID { get; }
    }
}
