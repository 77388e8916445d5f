/*
 * Bounces a coin in an endless loop under a tween ID built from its parent plot's name.
 * DORestart_Animation records rest and jump positions on first call and starts the loop unless one
 * runs; DOStop_Animation kills it by ID and returns the coin to rest.
 */
namespace MelleVel.Scenes.Game.Elements
{
    using MelleVel.Game.Elements;
    using UnityEngine;
    using DG.Tweening;

    public class CollectibleCoinComponent : MonoBehaviour
    {
        public string       AnimationID;
        public Vector3      JumpPosition;
        public Vector3      DefaultPosition;
        protected bool      isPlaying;
        protected bool      isSetup;

        protected void DOSetup()
        {
            if (this.isSetup)
            {
                return;
            }

            DefaultPosition = this.transform.localPosition;
            JumpPosition = DefaultPosition;
            // The jump point sits 0.3 units above rest in local space.
            JumpPosition.y += 0.3f;

            // Needs a PlotComponent parent. Coins under one plot share this ID, so stopping one
            // kills every coin loop there.
            AnimationID = "Coin Anim#" + this.GetComponentInParent<PlotComponent>().gameObject.name;
            this.isSetup = true;
        }

        public void DOStop_Animation()
        {
            if (this.isPlaying == true)
            {
                this.isPlaying = false;

                DOTween.Kill(this.AnimationID);
                this.ResetPosition();
            }
        }

        public void DORestart_Animation()
        {
            this.DOSetup();

            if (this.isPlaying == false)
            {
                // Each loop: a delay of 0 to 0.1 s (drawn once), a snap to rest, a 0.36 s rise, a
                // 1.2 s bounce down and a 0.8 s pause.
                DOTween.Sequence()
                    .SetLoops(-1)
                    .SetId(this.AnimationID)
                    .AppendInterval(UnityEngine.Random.Range(0.00f, 0.1f))
                    .AppendCallback(this.ResetPosition)
                    .Append(transform.DOLocalMove(this.JumpPosition, 0.360f).SetEase(global::DG.Tweening.Ease.Linear))
                    .Append(transform.DOLocalMove(this.DefaultPosition, 1.2f).SetEase(global::DG.Tweening.Ease.OutBounce))
                    .AppendInterval(0.8f)
                    .Play();
                this.isPlaying = true;
            }
        }

        protected void ResetPosition()
        {
            try
            {
                this.transform.localPosition = this.DefaultPosition;
            }
            catch
            {

            }
        }
    }
}
