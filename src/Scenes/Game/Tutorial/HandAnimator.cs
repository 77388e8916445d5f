/*
 * Loops a tutorial hand animation that rotates for Point and moves for Jump, with timings and
 * targets taken from the tutorial asset data. OnEnable resets the pose, starts an endlessly
 * looping sequence tagged with the object's name, and keeps it so OnDisable can kill it. Each loop
 * waits, goes to the up target, pauses, triggers the hand-pointed sound event, goes to the down
 * target and waits again.
 */
using DG.Tweening;
using MelleVel.Assets;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Tutorial
{
    public class HandAnimator : MonoBehaviour
    {
        public TutorialManager TutorialManager;

        public enum AnimationType
        {
            Point,
            Jump
        }

        public AnimationType animationType;

        public void OnEnable()
        {
            // Stops a sequence left over under this name before the pose is reset.
            DOTween.Kill(gameObject.name);

            switch (animationType)
            {
                case AnimationType.Jump:
                    // Jump starts from the local origin and Point from zero rotation, so the first
                    // loop begins from a known pose.
                    transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    break;

                case AnimationType.Point:
                    transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
            }

            // Loops forever until killed on disable or by id on the next enable.
            var sequence = DOTween.Sequence().SetLoops(-1).SetId(gameObject.name);
            loopSequence = sequence;

            SetAnimation(sequence).Play();
        }

        private Sequence loopSequence;

        public void OnDisable()
        {
            if (loopSequence != null)
                loopSequence.Kill();
            loopSequence = null;
        }

        public Sequence SetAnimation(Sequence Sequence)
        {
            PointerAnimationData data;
            // Any value other than Point uses the JumpAnimation data.
            if (animationType == AnimationType.Point)
                data = AssetResources.Instance.TutorialData.PointerAnimation;
            else
                data = AssetResources.Instance.TutorialData.JumpAnimation;

            return Sequence
                .AppendInterval(data.StartDelay)
                .Append(GetTweener(data.UpData, data.UpTime).SetEase(data.UpEase))
                .AppendInterval(data.MidDelay)
                .AppendCallback(() =>
                {
                    // The sound step is skipped when injection supplied no SoundManager.
                    if (SoundManager != null)
                        SoundManager.TriggerEvent("OnTutorialHandPointed");
                })
                .Append(GetTweener(data.DownData, data.DownTime).SetEase(data.DownEase))
                .AppendInterval(data.EndDelay);
        }

        /// <summary>
        /// The Vector3 is Euler angles for Point and a local position for Jump.
        /// </summary>
        public Tweener GetTweener(Vector3 data, float duration)
        {
            if (animationType == AnimationType.Point)
                return transform.DOLocalRotate(data, duration);
            else
                return transform.DOLocalMove(data, duration);
        }

        private MelleVel.Sound.SoundManager SoundManager;

        [Inject]
        public void Construct(MelleVel.Sound.SoundManager soundManager)
        {
            SoundManager = soundManager;
        }
    }
}
