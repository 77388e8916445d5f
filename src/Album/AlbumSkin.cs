/*
 * Defines the downloadable album skin, which holds a large and a small icon sprite, and its
 * loader, which loads at the album priority set by RemoteAssetsManager.
 */
using UnityEngine;
using Mellevel.Assets;

namespace MelleVel.Album
{
    public class AlbumBundleSkin : AssetContainer
    {
        public Sprite AlbumIcon;
        public Sprite AlbumSmallIcon;
    }

    public class AlbumBundleSkinLoader : MelleVel.RemoteAssets.Base.SkinLoader<AlbumBundleSkin>
    {
        #region Override
        public override int Priority
        {
            get
            {
                return MelleVel.RemoteAssets.RemoteAssetsManager.Priorities.Album;
            }
        }
        #endregion
    }
}
