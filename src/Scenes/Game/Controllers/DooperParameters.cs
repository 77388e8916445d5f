/*
 * Animation options as a value struct. The nullable fields can be left unset, which differs from
 * zero, while StartPosition, ShowBefore and Delay always hold a value.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Controllers
{
    public struct DooperParameters
    {
        public Vector2 StartPosition;
        public Vector2?  EndPosition;
        public bool      ShowBefore;
        public Ease?     Easing;
        public float     Delay;
        public float?    Speed;
        public int?      Count;
        /// <summary>
        /// Receives a DOTween Sequence and a Transform; it is null unless assigned.
        /// </summary>
        public System.Action<Sequence, Transform> ProcessCompiledAnimation;
    }
}
