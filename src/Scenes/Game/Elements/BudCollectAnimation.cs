/*
 * Plays a pooled "bud collected" effect. RigBudForAnimation wraps a bud image in a new inactive
 * parent, and CollectBud lazily adds this component, an Animation with the configured clip and a
 * smoke particle, then plays from the start. While enabled, the first child spins at a random
 * speed and direction. OnAnimationFinished hides the object, resets the child's position and
 * returns it to the pool, at most once per enable.
 */
using MelleVel.Assets;
using MelleVel.Scenes.Game.Elements.Base;
using UnityEngine;

namespace MelleVel.Scenes.Game.Elements
{
    public class BudCollectAnimation : BaseGameSceneComponent
    {
        public float MinRotateSpeed = 80f;
        public float MaxRotateSpeed = 140f;
        float rotateSpeed;
        ParticleSystem SmokeParticle;
        PoolManager PoolManager;
        Animation Animation;

        protected static Vector3 lookLeft = new Vector3(0, 1, 0);
        protected static Vector3 lookRight = new Vector3(0, 180, 0);
        private Vector3 _localEulerAngles =
            new Vector3(0, 0, 0);

        Transform budImageTransform;
        /// <summary>
        /// The image keeps its world position because the wrapper takes its old parent and
        /// position; the returned wrapper is inactive until used.
        /// </summary>
        public static GameObject RigBudForAnimation(GameObject budImage)
        {
            var budAnimationParentGameObject = new GameObject("BudAnimation");
            budAnimationParentGameObject.transform.SetParent(budImage.transform.parent);
            budAnimationParentGameObject.transform.position = budImage.transform.position;

            budImage.SetActive(true);
            budImage.transform.SetParent(budAnimationParentGameObject.transform);
            budImage = budAnimationParentGameObject;
            budAnimationParentGameObject.SetActive(false);
            return budAnimationParentGameObject;
        }

        public static void CollectBud(GameObject bud, GameScene gameScene, PoolManager poolManager)
        {
            var collectBudAnimation = bud.GetComponent<BudCollectAnimation>();
            if (collectBudAnimation == null)
                collectBudAnimation = bud.AddComponent<BudCollectAnimation>();

            // Animation and clip are set up only the first time, so later collects on the same
            // pooled object reuse them.
            collectBudAnimation.Animation = bud.GetComponent<Animation>();
            if (collectBudAnimation.Animation == null)
            {
                collectBudAnimation.Animation = bud.gameObject.AddComponent<Animation>();
                var animationClip = gameScene.PlotsSettings.BudCollectAnimation;
                collectBudAnimation.Animation.clip = animationClip;
                collectBudAnimation.Animation.playAutomatically = false;
                collectBudAnimation.Animation.AddClip(animationClip, animationClip.name);
            }

            collectBudAnimation.SmokeParticle = bud.GetComponentInChildren<ParticleSystem>();
            if(collectBudAnimation.SmokeParticle == null)
            {
                // Requires the bud to have at least one child, which becomes the particle's
                // parent.
                collectBudAnimation.SmokeParticle = GameObject.Instantiate(gameScene.PlotsSettings.BudSmokeParticle, bud.transform.GetChild(0).transform);
                collectBudAnimation.SmokeParticle.gameObject.name = "Smoke";
                collectBudAnimation.SmokeParticle.gameObject.SetActive(false);
            }

            collectBudAnimation.PoolManager = poolManager;
            // Rewind before Play restarts the clip from its beginning even if a previous run was
            // interrupted.
            collectBudAnimation.Animation.Rewind();
            collectBudAnimation.Animation.Play();
        }

        bool hasAnimationFinished;
        void OnEnable()
        {
            hasAnimationFinished = false;
            budImageTransform = gameObject.transform.GetChild(0);
            // Speed is drawn from [MinRotateSpeed, MaxRotateSpeed] and given a random sign, e.g.
            // 100 with a negative sign spins at -100 degrees per second.
            rotateSpeed = Random.Range(MinRotateSpeed, MaxRotateSpeed) * (Random.Range(0f, 1f) >= 0.5f ? 1 : -1);
            transform.localEulerAngles = Random.Range(0f, 1f) >= 0.5f ? lookLeft : lookRight;
        }

        void OnDisable()
        {
            this.Animation.Stop();
            this.OnAnimationFinished();
        }

        void Update()
        {
            if (budImageTransform != null)
            {
                // The angle accumulates in a field that OnEnable does not reset, so each run
                // continues from the previous rotation.
                _localEulerAngles.z += rotateSpeed * Time.smoothDeltaTime;
                budImageTransform.transform.localEulerAngles = _localEulerAngles;
            }
        }

        public void OnAnimationFinished()
        {
            // Deactivating the object below triggers OnDisable, which calls this method again; the
            // flag makes that second call do nothing, so the object is put into the pool only
            // once.
            if (!hasAnimationFinished)
            {
                hasAnimationFinished = true;
                SmokeParticle.gameObject.SetActive(false);
                gameObject.SetActive(false);
                gameObject.transform.GetChild(0).transform.localPosition = Vector3.zero;
                PoolManager.Put(gameObject);
            }
        }
    }
}
