using MelleVel.RemoteAssets;
using MelleVel.Scenes.Game.Elements;
using UniRx;
using Zenject;

namespace MelleVel.Location
{
    /// <summary>
    /// Download state and loaded skin of one location skin bundle. LocationBundlesManager creates
    /// one per skin prefab ID and fills it from its download callbacks; a skin that is already in
    /// RemoteAssetsManager (loaded by any other request) is picked up when the bundle is set up or
    /// read.
    /// </summary>
    public class LocationBundle<TSkin> : ILocationBundle where TSkin : GameSkin
    {
        protected RemoteAssetsManager RemoteAssetsManager;

        [Inject]
        public void Construct(RemoteAssetsManager remoteAssetsManager)
        {
            this.RemoteAssetsManager = remoteAssetsManager;
        }

        public string SkinID { get; protected set; }

        protected ReactiveProperty<TSkin> mSkin;
        public ReactiveProperty<TSkin> Skin
        {
            get
            {
                this.SyncWithLoadedPrefab();
                return this.mSkin;
            }
        }

        protected ReactiveProperty<bool> mHasDownloaded;
        public ReactiveProperty<bool> HasDownloaded
        {
            get
            {
                this.SyncWithLoadedPrefab();
                return this.mHasDownloaded;
            }
        }

        protected ReactiveProperty<float> mDownloadProgress;
        public ReactiveProperty<float> DownloadProgress
        {
            get
            {
                this.SyncWithLoadedPrefab();
                return this.mDownloadProgress;
            }
        }

        public void Setup(string SkinID)
        {
            this.SkinID = SkinID;
            this.SyncWithLoadedPrefab();
        }

        /// <summary>
        /// Creates the three values on first use and, while nothing is downloaded, publishes a skin
        /// that RemoteAssetsManager already holds: the skin, then full progress, then the
        /// downloaded flag, in the order LocationBundlesManager uses.
        /// </summary>
        protected void SyncWithLoadedPrefab()
        {
            if (this.mSkin == null)
            {
                this.mSkin = new ReactiveProperty<TSkin>();
                this.mHasDownloaded = new ReactiveProperty<bool>(false);
                this.mDownloadProgress = new ReactiveProperty<float>(0f);
            }

            if (this.mHasDownloaded.Value || this.RemoteAssetsManager == null || string.IsNullOrEmpty(this.SkinID))
            {
                return;
            }

            TSkin LoadedSkin = this.RemoteAssetsManager.GetPrefab<TSkin>(this.SkinID);
            if (LoadedSkin != null)
            {
                if (this.mSkin.Value == null)
                {
                    this.mSkin.Value = LoadedSkin;
                }
                this.mDownloadProgress.Value = 1f;
                this.mHasDownloaded.Value = true;
            }
        }
    }
}
