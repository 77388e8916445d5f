/*
 * Base for album popups: it keeps the album setting passed to Setup and the AlbumManager that
 * Zenject injects, and exposes that setting's album state, which stays null until Setup has run.
 */
using Zenject;
using MelleVel.Album.Settings;
using MelleVel.Album.States;
using MelleVel.Base;

namespace MelleVel.Album.Popups
{
    public class BaseAlbumPopup : RemotePopup
    {
        public AlbumSetting AlbumSetting { get; private set; }

        public AlbumState AlbumState
        {
            get
            {
                if (AlbumSetting != null)
                    return AlbumSetting.AlbumState;

                return null;
            }
        }

        protected AlbumManager AlbumManager;

        public void Setup(AlbumSetting Setting)
        {
            this.AlbumSetting = Setting;
        }

        /// <summary>
        /// Zenject calls this at injection, so subclasses can use AlbumManager without wiring it
        /// themselves.
        /// </summary>
        [Inject]
        protected void BaseConstruct(AlbumManager albumManager)
        {
            AlbumManager = albumManager;
        }
    }
}
