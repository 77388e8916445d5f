/*
 * Drives the visuals of a production element. On first enable it looks up the bud container, bud
 * template, product object and every "[Sprite] Plant" leaf under fixed child paths, then pools
 * copies of the bud. Each enable starts a looping leaf sway; when a player state manager is set,
 * it also tracks the Music and Turntable boosts so the sway runs four times faster while either is
 * on. A collect shakes the product and spawns one to three pooled buds, and IDs built from TweenID
 * let the body tween be killed before a new one starts.
 */
namespace MelleVel.Scenes.Game.Elements
{
    using MelleVel.Assets;
    using MelleVel.Common.Interfaces;
    using MelleVel.Extensions;
    using MelleVel.Scenes.Game.Elements.Base;
    using MelleVel.State;
    using MelleVel.State.Elements;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
	using System.Linq;
	using MelleVel.Utils;
	using DG.Tweening;
    using Zenject;
    using UniRx.Triggers;
    using UniRx;

    public class BusinessComponent : BaseGameSceneComponent
    {
        /// <summary>
        /// Shaken on collect and scaled out on hide; leaves are searched beneath it. It is looked
        /// up on first enable when left unassigned.
        /// </summary>
        public GameObject mProduct;
        protected Transform mBudContainer;
        protected GameObject mBudPreset;
        protected PoolManager mPoolManager;
        /// <summary>
        /// Every descendant named "[Sprite] Plant", inactive ones included, all turned together by
        /// the LeavesRotation setter.
        /// </summary>
        protected Transform[] mLeaves;
        protected Vector3 mLeavesRotation;

		/// <summary>
		/// Set after the first lookup pass, so later enables skip the searches and do not add a
		/// second PoolManager.
		/// </summary>
		protected bool isSetup;
		protected bool isAnimatingFast;
		/// <summary>
		/// The endless leaf sway; music boosts change only its timeScale.
		/// </summary>
		protected Sequence PrimarySequence;

        [HideInInspector]
        public GameScene GameScene;

        [HideInInspector]
        public PlayerStateManager PlayerStateManager;

		/// <summary>
		/// Components sharing a TweenID share the derived IDs, so DOTween.Kill on one also stops
		/// the other's tween with that ID.
		/// </summary>
		[HideInInspector]
		public string TweenID;

		/// <summary>
		/// Divides each half-swing: at 1 a half takes 1.8 s, at 2 it takes 0.9 s. It is read only
		/// when the sequence is built.
		/// </summary>
		public float FlowingSpeed = 1.00f;

        /// <summary>
        /// True while either boost of the current location is active; needs PlayerStateManager set,
        /// since CurrentLocationState dereferences it.
        /// </summary>
        protected bool IsMusicActive
        {
            get
            {
                return
                    this.CurrentLocationState.GetBoost(BoostTypes.Music).IsActiveReactive.Value ||
                    this.CurrentLocationState.GetBoost(BoostTypes.Turntable).IsActiveReactive.Value;
            }
        }

        public Vector3 LeavesRotation
        {
            set
            {
                mLeavesRotation = value;

                // While inactive only the stored value changes; leaves take a new angle on the
                // next set after reactivation.
                if (this.gameObject.activeInHierarchy)
                {
                    if (mLeaves != null)
                    {
                        for (int i = 0; i < mLeaves.Length; i++)
                        {
                            if (mLeaves[i] != null)
                            {
                                // The same Euler angles go to every leaf, so all leaves sway in
                                // step.
                                mLeaves[i].localRotation = Quaternion.Euler(value);
                            }
                        }
                    }
                }
            }

            get
            {
                return mLeavesRotation;
            }
        }

        public string BodyTweenID
        {
            get { return TweenID + "-Body"; }
        }

        public string LeavesTweenID
        {
            get { return TweenID + "-Leaves"; }
        }
#region Initialization
		protected bool isPlayingLeavesAnimation;

        private void Start()
        {
            // GetComponentsInChildren also returns triggers on this object itself, so those are
            // destroyed too.
            ObservableDestroyTrigger[] ObserverDestroyTriggerList = this.GetComponentsInChildren<ObservableDestroyTrigger>();
            foreach (ObservableDestroyTrigger DestroyTrigger in ObserverDestroyTriggerList)
            {
                GameObject.Destroy(DestroyTrigger);
            }
        }

		public void OnEnable()
		{
			if (!isSetup)
			{
				if (mBudContainer == null)
				{
					// Find returns null for a missing path, so .transform throws; the empty catch
					// leaves the field null and the second path is tried.
					try
					{
						mBudContainer = this.transform.Find("[Animator]/[Container] Bud").transform;
					}
					catch (Exception)
					{
					}

					if (mBudContainer == null)
					{
						try
						{
							mBudContainer = this.transform.Find("[Animator]/Buds Container").transform;
						}
						catch (Exception)
						{
						}
					}
				}

				if (mBudPreset == null)
				{
					try
					{
						// Throws when no container was found; the catch leaves mBudPreset null and
						// pooling below is skipped. The preset becomes whatever RigBudForAnimation
						// returns.
						mBudPreset = mBudContainer.Find("Bud").gameObject;
                        mBudPreset = BudCollectAnimation.RigBudForAnimation(mBudPreset);
                    }
					catch (Exception)
					{
					}
				}

				if (mPoolManager == null)
				{
					mPoolManager = this.gameObject.AddComponent<PoolManager>();
				}

				if (mProduct == null)
				{
					try
					{
						mProduct = this.transform.Find("[Animator]/[Container] Product").gameObject;
					}
					catch (Exception)
					{
					}

					if (mProduct == null)
					{
						try
						{
							mProduct = this.transform.Find("[Animator]/Plant Container").gameObject;
						}
						catch (Exception)
						{
						}
					}
				}

				if (mLeaves == null)
				{
					if (mProduct != null)
					{
						List<Transform> L = new List<Transform>();

						// The true argument includes inactive children, so hidden leaves still
						// rotate.
						Transform[] allLeaves = mProduct.GetComponentsInChildren<Transform>(true);
						for (int i = 0; i < allLeaves.Length; i++)
						{
							if (allLeaves[i].gameObject.name == "[Sprite] Plant")
							{
								L.Add(allLeaves[i]);
							}
						}

						mLeaves = L.ToArray();
					}
				}

				if (mBudContainer != null && mBudPreset != null)
				{
					// The template is hidden so only pulled copies appear; 20 copies are made
					// under the container.
					mBudPreset.gameObject.SetActive(false);
					mPoolManager
						.Set(mBudPreset, 20, mBudContainer)
						.GenerateObjects();
				}

				// Set even when lookups failed, so missing objects are not searched for again.
				isSetup = true;
			}

			if (mLeaves != null && mLeaves.Length > 0)
			{
				// Only the first call builds a sequence; later enables return early from
				// DOLeavesAnimation.
				DOLeavesAnimation();
			}

            if (PlayerStateManager != null)
            {
                // TakeUntilDisable ends each subscription on disable, so every enable subscribes
                // afresh without stacking handlers.
                this.CurrentLocationState.GetBoost(BoostTypes.Music).IsActiveReactive
                    .TakeUntilDisable(this.gameObject)
                    .Subscribe(this.OnMusicBoostTimeLeftChanged)
                    .AddTo(this);
                this.CurrentLocationState.GetBoost(BoostTypes.Turntable).IsActiveReactive
                    .TakeUntilDisable(this.gameObject)
                    .Subscribe(this.OnMusicBoostTimeLeftChanged)
                    .AddTo(this);
            }
        }
#endregion

#region Animation
        /// <summary>
        /// When player activate any type of music, this animation should speed up
        /// </summary>
        protected void OnMusicBoostTimeLeftChanged(bool Status)
        {
            // Status is ignored and both boosts are re-read, so one boost ending while the other
            // runs keeps the fast speed.
            if (this.IsMusicActive)
            {
                this.DoAnimationFast();
            }
            else
            {
                this.DoAnimationNormal();
            }
        }

        protected void DoAnimationFast()
        {
            // Repeated calls do nothing, and nothing happens before the sway sequence exists.
            if (isAnimatingFast || (PrimarySequence == null))
            {
                return;
            }

            this.isAnimatingFast = true;
            PrimarySequence.timeScale = 4.00f;
        }

        protected void DoAnimationNormal()
        {
            if (!isAnimatingFast || (PrimarySequence == null))
            {
                return;
            }

            this.isAnimatingFast = false;
            PrimarySequence.timeScale = 1.00f;
        }

		protected void DOLeavesAnimation()
		{
			if (isPlayingLeavesAnimation)
			{
				return;
			}

			isPlayingLeavesAnimation = true;


			// Leaves swing between +13 and -13 degrees about Z.
			Single StartRotationZ = 13.00f;
			Single FinishRotationZ = -13.00f;

			this.LeavesRotation = new Vector3(0.00f, 0.00f, StartRotationZ);

			// Loops forever through two linear halves, 13 to -13 then back; at FlowingSpeed 1 one
			// loop lasts 3.6 s.
			this.PrimarySequence = DOTween.Sequence()
				.SetId(LeavesTweenID)
				.SetLoops(-1)
				.Append(
					this.DOLeaveRotation(new Vector3(0.00f, 0.00f, FinishRotationZ), 1.8f / FlowingSpeed).SetEase(global::DG.Tweening.Ease.Linear)
				)
				.Append(
					this.DOLeaveRotation(new Vector3(0.00f, 0.00f, StartRotationZ), 1.8f / FlowingSpeed).SetEase(global::DG.Tweening.Ease.Linear)
				);

            // A random start point from 0 to 2.4 s keeps several components from swaying in
            // unison.
            Single randomTime = UnityEngine.Random.Range(0f, 2.4f);
			this.PrimarySequence.Goto(randomTime);
            this.PrimarySequence.Play();
		}

		public Tweener DOLeaveRotation(Vector3 toRotation, Single duration)
		{
			// Tweens the property, so every frame goes through the LeavesRotation setter.
			return DOTween.To(() => this.LeavesRotation, x => this.LeavesRotation = x, toRotation, duration);
		}

		public void DoCollectAnimation()
		{
			// A running shake or hide is killed first so two tweens do not fight over scale.
			DOTween.Kill(BodyTweenID);

			if (mProduct != null)
			{
				// Scale is set to 1 before and after the shake, so a collect following a hide
				// (scale 0) brings the product back.
				mProduct.transform.localScale = new Vector3(1.00f, 1.00f, 1.00f);
				mProduct.transform.DOShakeScale(0.3f, 0.5f, 10, 90.00f)
					.SetId(BodyTweenID)
					.OnComplete(() =>
					{
						mProduct.transform.localScale = new Vector3(1.00f, 1.00f, 1.00f);
					});

				// The integer upper bound is exclusive: 1, 2 or 3 buds.
				Int32 i = UnityEngine.Random.Range(1, 4);
				for (Int32 j = 0; j < i; ++j)
				{
					this.CreateBud();
				}
			}
		}

		public void DoHideAnimation()
        {
			DOTween.Kill(BodyTweenID);

			if (mProduct != null)
            {
				// Shrinks to zero in 0.2 s; only DoCollectAnimation sets scale back to 1.
				mProduct.transform.DOScale(0.00f, 0.20f)
					.SetEase(global::DG.Tweening.Ease.OutSine)
					.SetId(BodyTweenID);
			}
		}
#endregion

#region Bud management
		protected void CreateBud()
		{
			// Before the first OnEnable there is no pool, so no buds spawn.
			if (mPoolManager == null)
			{
				return;
			}

			GameObject Bud = mPoolManager.Pull();

			if (Bud != null)
			{
				// Random local offset inside the container: x from -0.74 to 0.657, y from -0.3 to
				// 0.3.
				Bud.transform.localPosition = new Vector3(UnityEngine.Random.Range(-0.74f, 0.657f), UnityEngine.Random.Range(-0.30f, 0.30f), 0.00f);
				Bud.gameObject.SetActive(true);

				// In harvesting mode the bud flies to the vehicle placeholder in world space over
				// 1 s and then fills the weed; otherwise BudCollectAnimation handles motion and
				// return.
				if (this.GameScene.GameInterface.Value == GameInterfaceType.Harvesting)
				{
					Single targetXPosition = this.GameScene.ControllerSettings.HarvestController.Vehicle.PlaceHolder.transform.position.x;
					Single targetYPosition = this.GameScene.ControllerSettings.HarvestController.Vehicle.PlaceHolder.transform.position.y;
					
					DOTween.Sequence()
						.Append(Bud.transform.DOMove(new Vector3(targetXPosition, targetYPosition, 0.00f), 1.00f))
						.AppendCallback(() =>
						{
							this.GameScene.ControllerSettings.HarvestController.DOFillWeed();
							Bud.gameObject.SetActive(false);
							// A bud that carries the collect animation went back to the pool from
							// its own OnDisable.
							if (Bud.GetComponent<BudCollectAnimation>() == null)
								mPoolManager.Put(Bud);
						})
						.Play();
				}
				else
				{
					BudCollectAnimation.CollectBud(Bud, GameScene, mPoolManager);
				}
			}
		}
#endregion

#region Protected methods
		/// <summary>
		/// Throws when PlayerStateManager is unset; OnEnable subscribes only when it is set.
		/// </summary>
		protected GrowLocationState CurrentLocationState
		{
			get
			{
				return this.PlayerStateManager.CurrentLocationState;
			}
		}
#endregion
	}
}
