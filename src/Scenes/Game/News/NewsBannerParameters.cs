using System.Collections.Generic;
using UnityEngine;

namespace MelleVel.Scenes.Game.News
{
    /// <summary>
    /// Holds the download for one banner URL and the sprite built from it, which is null until the
    /// download succeeds.
    /// </summary>
    public class NewsBannerParameters
    {
        public            WWW          Client;
        public            Sprite       Sprite;
        protected         List<System.Action<Sprite>> _CallBacks;

        public            List<System.Action<Sprite>> CallBacks
        {
            get
            {
                if (_CallBacks == null)
                {
                    _CallBacks = new List<System.Action<Sprite>>();
                }
                return _CallBacks;
            }
        }
    }
}
