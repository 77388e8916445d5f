/*
 * Each time it is enabled, moves a slide UI element under the menu manager's parent and resets its
 * anchored position, scale and size, using a GameScene injected through Zenject.
 */
namespace MelleVel.Scenes.Game.Elements
{
    using MelleVel.Scenes.Game.Elements.UI;
    using UnityEngine;
    using Zenject;

    public class PlotUpgradeModeSlideComponent : MonoBehaviour
    {
        public SlideComponent Slide;

        protected GameScene GameScene;

        /// <summary>
        /// Construct must have run before this, or GameScene is null here.
        /// </summary>
        public void OnEnable()
        {
            transform.SetParent(GameScene.ControllerSettings.MenuManager.transform.parent);
            gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
            gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
            // A zero size delta makes the rect exactly match its anchor area, so the element fills
            // the parent only if its anchors stretch.
            gameObject.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }

        [Inject]
        public void Construct(GameScene gameScene)
        {
            GameScene = gameScene;
        }
    }
}
