/*
 * Keeps a row of small icons, one per purchased album. While enabled, it listens to
 * AlbumManager.PurchasedAlbums. Each emission sweeps the icon pool and creates a pooled
 * AlbumBundleSmallIcon for every album, calling its Setup with that album.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.Album.Settings;
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.RemoteAssets.Base;
using UniRx;

namespace MelleVel.Album
{
    public class AlbumButtonSmallContainer : MonoBehaviour
    {
        public RectTransform SmallItemsContainer;
        public AlbumBundleSmallIcon SmallItemPreset;
        protected ComponentPooler mSmallItemPooler;

        #region Pooling
        public ComponentPooler SmallItemPooler
        {
            get
            {
                // The pooler is built lazily on first use, so it relies on the injected
                // DiContainer; it is created for SmallItemPreset under SmallItemsContainer with
                // descending element order.
                if (mSmallItemPooler == null)
                {
                    mSmallItemPooler = ComponentPooler.Create<AlbumBundleSmallIcon>(DiContainer, SmallItemsContainer, SmallItemPreset);
                    mSmallItemPooler.ElementOrder = ComponentPooler.ElementOrders.Descending;
                }
                return mSmallItemPooler;
            }
        }
        #endregion

        #region Core
        protected AlbumManager AlbumManager;
        protected DiContainer DiContainer;
        [Inject]
        public void Construct(AlbumManager albumManager, DiContainer diContainer)
        {
            AlbumManager = albumManager;
            DiContainer = diContainer;
        }

        public void OnEnable()
        {
            AlbumManager.PurchasedAlbums.TakeUntilDisable(gameObject).Subscribe(RefreshSmallIcons).AddTo(this);
        }
        #endregion

        #region Album
        public void RefreshSmallIcons(AlbumSetting[] PurchasedAlbums)
        {
            // An empty array leaves the row with no new icons after the sweep.
            SmallItemPooler.Sweep();
            foreach (AlbumSetting PurchasedAlbum in PurchasedAlbums)
            {
                SmallItemPooler.CreateObject<AlbumBundleSmallIcon>(Item =>
                {
                    Item.Setup(PurchasedAlbum);
                });
            }
        }
        #endregion
    }
}
