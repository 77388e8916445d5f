/*
 * Keeps a sprite, a force flag and an optional callback set by Setup. A click runs the callback
 * first and then opens the scene's screenshot share popup with the stored sprite and flag.
 */
using MelleVel.DataTypes;
using MelleVel.State;
using UnityEngine;
using Zenject;
using UnityEngine.Events;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Elements.UI
{
    public class ScreenshotShareButton : MonoBehaviour
    {
        protected Sprite Sprite;
        protected bool ForceShow;
        protected UnityAction ClickCallBack;

        [Inject, HideInInspector]
        public GameScene GameScene;

        public void Setup(Sprite processedSprite, bool forceShow = false, UnityAction clickCallBack = null)
        {
            Sprite = processedSprite;
            ForceShow = forceShow;
            ClickCallBack = clickCallBack;
        }

        public void Clicked()
        {
            if (ClickCallBack != null)
                ClickCallBack();

            // Without a sprite, a click only runs the callback; the popup is not opened.
            if (Sprite != null)
            {
                GameScene.ControllerSettings.PopupManager.ScreenshotSharePopup.Show(Sprite, ForceShow);
            }
        }
    }
}
