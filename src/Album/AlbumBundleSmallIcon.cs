/*
 * Shows one purchased album as a small clickable icon. Setup stores the album, hides the icon and
 * subscribes to the album's skin. Each skin emission either hides the icon or fills the image and
 * shows it. A click hands the stored album back to AlbumManager, which opens the matching popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.Album.Settings;
using MelleVel.Extensions;
using MelleVel.RemoteAssets.Base;
using UniRx;

namespace MelleVel.Album
{
    public class AlbumBundleSmallIcon : MonoBehaviour
    {
        public GameObject Container;
        public AlbumSetting AlbumSetting { get; private set; }
        public Image IconImage;
        protected System.IDisposable SkinSubscription;

        #region Core
        protected AlbumManager AlbumManager;
        [Inject]
        public void Construct(AlbumManager albumManager)
        {
            AlbumManager = albumManager;
        }
        #endregion
        
        public void Setup(AlbumSetting Setting)
        {
            Container.SetActiveOptimized(false);
            AlbumSetting = Setting;
            // Disposes the previous skin subscription so that an icon reused for another album
            // stops reacting to the old album's skin.
            if (SkinSubscription != null)
            {
                SkinSubscription.Dispose();
            }
            SkinSubscription = AlbumSetting.SkinBundle.Skin.SubscribeWithState(Setting, OnSkinChanged).AddTo(this);
        }

        protected void OnSkinChanged(AlbumBundleSkin Skin, AlbumSetting Setting)
        {
            if (Skin == null)
            {
                Container.SetActiveOptimized(false);
                return;
            }
            Sprite Icon = Skin.AlbumSmallIcon;
            // Falls back to the large album icon when the skin has no small one.
            if (Skin.AlbumSmallIcon == null)
            {
                Icon = Skin.AlbumIcon;
            }
            IconImage.sprite = Icon;
            Container.SetActiveOptimized(true);
        }

        public void OnClicked() {
            AlbumManager.OnClick(AlbumSetting);
        }
    }
}
