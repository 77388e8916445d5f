/*
 * Fades an overlay Image between clear and white over 0.4 seconds with linear easing. Instant
 * variants set the color and active state directly. Show activates the object before fading in and
 * calls back with its state once fully white; Hide fades out, deactivates the object, and only
 * then calls back.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Elements
{
    public class FadeBlackComponent : MonoBehaviour
    {
        public static bool FadeInGameScene = false;

        public Image Overlay
        {
            get
            {
                // Looked up on every access, so the object must carry an Image component.
                return GetComponent<Image>();
            }
        }

        /// <summary>
        /// Wraps the callback so both overloads share one path; the state argument is null and
        /// ignored.
        /// </summary>
        public FadeBlackComponent Show(Action OnComplete)
        {
            Show<object>(p =>
            {
                if (OnComplete != null)
                {
                    OnComplete();
                }
            }, null);

            return this;
        }
        public FadeBlackComponent Show<T>(Action<T> OnComplete, T State)
        {
            gameObject.SetActive(true);
            Overlay.DOColor(Color.white, 0.4f).SetEase(Ease.Linear).OnComplete(() =>
            {
                if (OnComplete != null)
                {
                    OnComplete(State);
                }
            });

            return this;
        }

        public FadeBlackComponent Hide(TweenCallback OnComplete)
        {
            DOTween.Sequence().
                Append(Overlay.DOColor(Color.clear, 0.4f).SetEase(Ease.Linear)).
                AppendCallback(() =>
                    {
                        gameObject.SetActive(false);
                    }).
                AppendCallback(OnComplete).
                Play();

            return this;
        }

        public FadeBlackComponent ShowInstant()
        {
            Overlay.color = Color.white;
            gameObject.SetActive(true);

            return this;
        }

        public FadeBlackComponent HideInstant()
        {
            Overlay.color = Color.clear;
            gameObject.SetActive(false);

            return this;
        }
    }
}
