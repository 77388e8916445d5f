/*
 * A pooled effect object. On enable it restarts its Animation, places itself at a random local
 * offset between MinOffset and MaxOffset, and picks a random spin speed, spin direction, facing
 * and sprite. Update spins DropImageTransform about z. OnAnimationFinished hides the object and
 * returns it to poolManager once per activation.
 */
using MelleVel.Assets;
using MelleVel.Scenes.Game.Elements.Base;
using UnityEngine;

namespace MelleVel.Scenes.Game.Elements
{
    public class MachinePartAnimation : BaseGameSceneComponent
    {
        public Transform DropImageTransform;
        public Vector2   MinOffset = new Vector2(-0.74f, -0.3f);
        public Vector2   MaxOffset = new Vector2(0.657f, 0.3f);
        public float     MinRotateSpeed = 80;
        public float     MaxRotateSpeed = 140;

        public ParticleSystem SplashParticle;
        public Animation      Animation;
        public PoolManager    poolManager;
        public Sprite[]       DropImages;

        protected static Vector3 lookLeft    = new Vector3(0, 1, 0);
        protected static Vector3 lookRight   = new Vector3(0, 180, 0);

        /// <summary>
        /// Accumulates the z angle across frames. It is not reset in OnEnable, so a reused object
        /// resumes spinning from its last angle.
        /// </summary>
        private Vector3 _localEulerAngles = new Vector3(0, 0, 0);
        private float   rotateSpeed;
        private bool    hasAnimationFinished;


        private void OnEnable()
        {
            hasAnimationFinished = false;
            
            Animation.Rewind();
            Animation.Play();
            
            transform.localPosition = new Vector3(Random.Range(MinOffset.x, MaxOffset.x), Random.Range(MinOffset.y, MaxOffset.y), 0);
            // The sign is a coin flip. For example, a draw of 100 with the second roll below 0.5
            // gives -100 degrees per second, a clockwise spin.
            rotateSpeed = Random.Range(MinRotateSpeed, MaxRotateSpeed) * ((Random.Range(0f, 1f) >= 0.5f) ? 1 : -1);
            // lookRight turns 180° about y and mirrors the sprite. lookLeft is a 1° turn, which
            // looks unrotated.
            transform.localEulerAngles = Random.Range(0f, 1f) >= 0.5f? lookLeft : lookRight;
            
            // The integer Random.Range excludes its maximum, so the index runs from 0 to Length-1.
            DropImageTransform.GetComponent<SpriteRenderer>().sprite = DropImages[Random.Range(0, DropImages.Length)];
        }

        private void OnDisable()
        {
            Animation.Stop();
            OnAnimationFinished();
        }

        private void Update()
        {
            if (DropImageTransform!=null)
            {
                // smoothDeltaTime keeps the spin even across frame spikes. For example, 120°/s at
                // 60 fps adds about 2° per frame.
                _localEulerAngles.z += rotateSpeed * Time.smoothDeltaTime;
                DropImageTransform.localEulerAngles = _localEulerAngles;
            }
        }

        public void OnAnimationFinished()
        {
            if (!hasAnimationFinished)
            {
                // Setting the flag first matters. SetActive(false) below fires OnDisable, which
                // calls this method again, and the flag stops a second Put into the pool.
                hasAnimationFinished = true;

                if (SplashParticle != null)
                {
                    SplashParticle.gameObject.SetActive(false);
                }
                
                gameObject.SetActive(false);
                // Resets the child's position so the next use starts centered.
                DropImageTransform.localPosition = Vector3.zero;
                
                poolManager.Put(gameObject);
            }
        }
    }
}
