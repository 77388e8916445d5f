/*
 * Loops an idle animation while enabled. The body tips 25 degrees on Z in 0.3 s and bounces back
 * over 0.9 s while the shadow's X scale tweens alongside, then a 2 s pause follows, so each loop
 * takes 3.2 s. OnDisable kills the tweens by their shared id.
 */
using DG.Tweening;
using MelleVel.Extensions;
using UnityEngine;

namespace MelleVel.Scenes.Game.Elements
{
	public class MikeComponent : MonoBehaviour
	{
		public Transform MikeBody;
		public Transform MikeShadow;

		public void OnEnable()
		{
			var MikeAnimation= DOTween.Sequence()
                .SetId("Booster_Mike")
                .SetLoops(-1);
                MikeAnimation.Append(MikeBody.DORotate(new Vector3(0f, 0f, 25f), 0.3f).SetEase(Ease.OutSine));
                MikeAnimation.Join(MikeShadow.DOScaleX(0.9f, 0.3f).SetEase(Ease.OutSine));
                MikeAnimation.Append(MikeBody.DORotate(new Vector3(0f, 0f, 0f), 0.9f).SetEase(Ease.OutBounce));
                MikeAnimation.Join(MikeShadow.DOScaleX(0.9f, 0.9f).SetEase(Ease.OutBounce));
                MikeAnimation.AppendInterval(2f);
                MikeAnimation.Play();
		}

        public void OnDisable()
        {
            DOTween.Kill("Booster_Mike");
        }
	}
}
