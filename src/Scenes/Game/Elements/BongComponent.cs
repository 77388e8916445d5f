/*
 * Plays an idle smoke-and-shake animation on a decorative object while the sofa component can
 * interact and the gameplay interface is shown, and stops it otherwise. OnEnable hides the whole
 * object when visiting another location; otherwise it subscribes to sofa interactivity and
 * interface changes, each of which re-runs CheckVisibility. Its interaction members are empty.
 */
using MelleVel.Common.Interfaces;
using MelleVel.Extensions;
using MelleVel.Location;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using Zenject;
using System;
using UniRx;
using System.Collections.Generic;

namespace MelleVel.Scenes.Game.Elements {
	public class BongComponent : MonoBehaviour, IInteractable {
		public Transform BaseBong;

		public ParticleSystem BongSmoke;
		protected GameScene GameScene;
		protected DiContainer DiContainer;
		protected LocationManager LocationManager;
		public bool DisableUIWhenClicked => false;

		public void OnEnable() {
			if (LocationManager.IsVisiting) {
				gameObject.SetActiveOptimized(false);
				return;
			}
			if (GameScene.ControllerSettings.SofaComponent != null) {
				GameScene.ControllerSettings.SofaComponent.IsInteractive.TakeUntilDisable(gameObject).Subscribe(OnSofaInteractiveChanged).AddTo(this);
			}
			GameScene.GameInterface.TakeUntilDisable(gameObject).Subscribe(OnGameInterfaceChanged).AddTo(this);
			CheckVisibility();
		}

		protected void OnGameInterfaceChanged(GameInterfaceType interfaceType) {
			if (isActiveAndEnabled) {
				CheckVisibility();
			}
		}

		protected void OnSofaInteractiveChanged(bool status) {
			CheckVisibility();
		}

		protected void CheckVisibility() {
			// All four conditions must hold; a missing sofa component counts as not visible.
			bool ShouldBeVisible = GameScene.ControllerSettings.SofaComponent != null && !LocationManager.IsVisiting && GameScene.ControllerSettings.SofaComponent.CanInteract && GameScene.GameInterface.Value == GameInterfaceType.Gameplay;

			if (ShouldBeVisible) {
				StartCoroutine(StartSmoke());
			} else {
				// StopAllCoroutines cancels a pending StartSmoke delay, and the scale reset undoes
				// any distortion left by a killed shake.
				StopAllCoroutines();
				BongSmoke.Stop();
				DOTween.Kill("Booster_Bong");
				BaseBong.transform.localScale = new Vector3(1, 1, 1);
			}
		}

		protected IEnumerator StartSmoke() {
			yield return new WaitForSeconds(0.3f);
			BongSmoke.Play();

			// Looks for an existing sequence with this id, so repeated visibility checks do not
			// stack looping sequences.
			List<Tween> tweens = DOTween.TweensById("Booster_Bong");
			if (tweens == null) {
				// Loops forever: a 0.4 s scale shake, then a 1 s pause.
				DOTween.Sequence().SetLoops(-1).SetId("Booster_Bong").Append(BaseBong.transform.DOShakeScale(0.4f, 0.35f, 4, 90, true)).AppendInterval(1).Play();
			}
		}

		public void OnDisable() {
			// The subscriptions end through TakeUntilDisable, so only the tween needs killing
			// here.
			DOTween.Kill("Booster_Bong");
		}

		public void Interact(InputStates inputState, GameInterfaceType gameplayMode) {

		}

		public void Clicked(GameInterfaceType gameplayMode) {

		}

		[Inject]
		public void Construct(GameScene gameScene, DiContainer diContainer, LocationManager locationManager) {
			GameScene = gameScene;
			DiContainer = diContainer;
			LocationManager = locationManager;
		}
	}
}
