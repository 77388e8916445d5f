/*
 * Plays a flipbook by activating one of the Frames objects at a time. It advances each time more
 * than Speed seconds of smoothed frame time have built up, and wraps to the first frame after the
 * last.
 */
using UnityEngine;

namespace MelleVel.Common
{
    public class FrameAnimation : MonoBehaviour
    {
        public GameObject[] Frames;
        public float Speed = 0.03f;
        public int FrameIndex;

        protected float Step;

        public FrameAnimation() {}

        public void Update()
        {
            Step += Time.smoothDeltaTime;
            if (Step > Speed)
            {
                // Resetting to zero drops the overshoot. Example: at 60 fps each step adds about
                // 0.0167, so with Speed 0.03 the total passes it on the second frame, and the
                // image changes every other frame.
                Step = 0;
                FrameIndex++;
                if (FrameIndex > Frames.Length - 1)
                {
                    FrameIndex = 0;
                }

                for (int i = 0; i < Frames.Length; i++)
                {
                    Frames[i].SetActive(false);
                }
                Frames[FrameIndex].SetActive(true);
            }
        }
    }
}
