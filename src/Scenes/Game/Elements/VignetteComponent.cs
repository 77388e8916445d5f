/*
 * Resizes this RectTransform to 0x0 when the vignette is shown and to 400x400 when it is hidden,
 * each over 0.2 s linearly, following the scene's interface mode. Gameplay and Harvesting hide it
 * unless a music boost is playing, and every other mode shows it. Construct injects the scene, and
 * OnEnable subscribes to its GameInterface until the object is disabled.
 */
using UnityEngine;
using Zenject;
using UniRx;
using DG.Tweening;

namespace MelleVel.Scenes.Game.Elements
{
    public class VignetteComponent : MonoBehaviour
    {
        public bool IsHidden { get; protected set; }

        protected Vector2 InactiveSizeDelta = new Vector2(400, 400);
        protected Vector2 ActiveSizeDelta = new Vector2(0, 0);

        private GameScene GameScene;

        public void OnEnable()
        {
            GameScene.GameInterface.TakeUntilDisable(gameObject).Subscribe(OnGameInterfaceChanged).AddTo(this);
        }

        protected void OnGameInterfaceChanged(GameInterfaceType gameplayMode)
        {
            switch (gameplayMode)
            {
                case GameInterfaceType.Gameplay:
                case GameInterfaceType.Harvesting:
                    // While a music boost is playing, these modes leave the vignette as it is
                    // instead of hiding it.
                    if (GameScene == null || GameScene.ControllerSettings.MusicBoostComponent == null || GameScene.ControllerSettings.MusicBoostComponent.isPlaying == false)
                        HideVignette();
                    break;
                default:
                    ShowVignette();
                    break;
            }
        }

        public void ShowVignette()
        {
            // IsHidden changes at once, before the 0.2 s tween finishes.
            IsHidden = false;
            (transform as RectTransform).DOSizeDelta(ActiveSizeDelta, 0.2f).SetEase(Ease.Linear);
        }

        public void HideVignette()
        {
            IsHidden = true;
            (transform as RectTransform).DOSizeDelta(InactiveSizeDelta, 0.2f).SetEase(Ease.Linear);
        }

        [Inject]
        private void Construct(GameScene gameScene)
        {
            GameScene = gameScene;
        }
    }
}
