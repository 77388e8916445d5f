/*
 * Serializable tutorial configuration. SlideData describes one slide. PointerAnimationData holds
 * the delays, up and down offsets, DOTween eases and durations for a pointer's motion.
 * TutorialResourcesData is the ScriptableObject asset that bundles the slide list with two such
 * animation settings.
 */
using DG.Tweening;
using UnityEngine;

namespace MelleVel.Scenes.Game.Tutorial
{
    [System.Serializable]
    public class SlideData
    {
        public string ProgrammerDescription;
        public int Index;
        public int PlotIndex;
        public bool ShowPlantingShine;
    }

    [System.Serializable]
    public class PointerAnimationData
    {
        public float StartDelay;
        public float MidDelay;
        public float EndDelay;
        public Vector3 UpData;
        public Vector3 DownData;
        public Ease UpEase;
        public Ease DownEase;
        public float UpTime;
        public float DownTime;
    }

    public class TutorialResourcesData : ScriptableObject
    {
        public SlideData[] Slides;
        public PointerAnimationData PointerAnimation;
        public PointerAnimationData JumpAnimation;
    }
}
