/*
 * A pooled splash effect. On enable it replays its Animation, takes a random local offset between
 * MinOffset and MaxOffset, and picks a random facing. OnAnimationFinished hides it and hands it
 * back to poolManager once per activation.
 */
using MelleVel.Assets;
using MelleVel.Scenes.Game.Elements.Base;
using UnityEngine;

namespace MelleVel.Scenes.Game.Elements
{
    public class WaterDropAnimation : BaseGameSceneComponent
    {
        public Transform DropImageTransform;
        public Vector2   MinOffset       = new Vector2(-0.74f, -0.3f);
        public Vector2   MaxOffset       = new Vector2(0.657f,  0.3f);
        public float     MinRotateSpeed = 80;
        public float     MaxRotateSpeed = 140;
        
        public ParticleSystem SplashParticle;
        public Animation      Animation;
        public PoolManager    poolManager;

        protected static Vector3 lookLeft    = new Vector3(0, 1, 0);
        protected static Vector3 lookRight   = new Vector3(0, 180, 0);
        /// <summary>
        /// Cleared in OnEnable and set on the first finish, so one activation yields one Put.
        /// </summary>
        private          bool    hasAnimationFinished;


        private void OnEnable()
        {
            hasAnimationFinished = false;
            
            Animation.Rewind();
            Animation.Play();
            transform.localPosition = new Vector3(Random.Range(MinOffset.x, MaxOffset.x), Random.Range(MinOffset.y, MaxOffset.y), 0);
            transform.localEulerAngles = Random.Range(0f, 1f) >= 0.5f? lookLeft : lookRight;
        }

        private void OnDisable()
        {
            Animation.Stop();
            OnAnimationFinished();
        }

        public void OnAnimationFinished()
        {
            if (!hasAnimationFinished)
            {
                // Set before SetActive(false), because that call fires OnDisable, which re-enters
                // this method and would otherwise pool the object twice.
                hasAnimationFinished = true;
                // SplashParticle is dereferenced without a check here, so it must be assigned.
                SplashParticle.gameObject.SetActive(false);
                gameObject.SetActive(false);
                DropImageTransform.localPosition = Vector3.zero;
                
                poolManager.Put(gameObject);
            }
        }
    }
}
