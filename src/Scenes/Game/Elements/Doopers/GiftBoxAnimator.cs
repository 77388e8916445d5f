/*
 * Makes its object pulse while enabled. OnEnable resets the scale and starts an endless sequence
 * that stretches to 1.05 by 1.1 and back, taking 0.3 seconds each way with sine easing, and
 * OnDisable kills that sequence by its id.
 */
using DG.Tweening;

namespace MelleVel.Scenes.Game.Elements.Doopers
{
    public class GiftBoxAnimator : UnityEngine.MonoBehaviour
    {
        public void OnEnable()
        {
            transform.localScale = new UnityEngine.Vector3(1, 1, 1);

            var DuritationTweenScaleIn = 0.3f;
            var DuritationTweenScaleOut = 0.3f;

            DG.Tweening.DOTween.Sequence().SetLoops(-1).SetId("GiftBoxAnimator").
                Append(transform.DOScale(new UnityEngine.Vector3(1.05f, 1.1f, 1f), DuritationTweenScaleIn).SetEase(DG.Tweening.Ease.InOutSine)).
                Append(transform.DOScale(new UnityEngine.Vector3(1, 1, 1), DuritationTweenScaleOut).SetEase(DG.Tweening.Ease.InOutSine)).Play();
        }

        public void OnDisable()
        {
            DG.Tweening.DOTween.Kill("GiftBoxAnimator");
        }
    }
}
