/*
 * Drives a clickable scene trigger for a timed boost. On enable it subscribes to the boost's
 * remaining time and active flag, to the matching item-decoration boost timer (unless visiting
 * another location), and to the scene's interface mode. Timer ticks only raise a flag, and Update
 * redraws the countdown, progress fill and multiplier text while that flag is set. Changes in the
 * active flag swap lit and unlit objects and start or stop a hint coroutine. While the boost is
 * off and gameplay is showing, that coroutine pulses a highlight and flickering lights at random
 * intervals. Subclasses supply the boost state, popup, boost type and hint timing, and Construct's
 * injected managers must be set before OnEnable reads them.
 */
using DG.Tweening;
using MelleVel.Base;
using MelleVel.Common.Base;
using MelleVel.Common;
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.Sound;
using MelleVel.State.Elements;
using MelleVel.Settings.Elements;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.ItemDecoration;
using System;
using System.Collections;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Elements.Base {
	public abstract class BaseBoostTriggerComponent : BaseGameSceneComponent {
		public GameObject TriggerRoot;
		public GameObject[] UnlitObjects;
		public GameObject[] LitObjects;
		public GameObject DisplayContainer;
		public Image Progress;
		public TextMeshProUGUI BoostText;
		public TextMeshPro RemainingTime;
		public TextMeshProUGUI RemainingTimeUI;
		public OpacityContainer Highlight;
		/// <summary>
		/// Backing field for ItemBoostStatusChanged, created on first access.
		/// </summary>
		protected ReactiveProperty<bool> mItemBoostStatusChanged;
		protected bool QueueRefreshOnNextFrame;
		/// <summary>
		/// Null until the first EffectVisibilty call, so that first call always applies the lit and
		/// unlit state but does not raise OnEventChanged.
		/// </summary>
		protected bool? previousVisibility = null;
		/// <summary>
		/// Set on every enable so that, if the first status notification matches the visibility
		/// already applied, the hint routine that OnDisable stopped is restarted once for an
		/// inactive boost.
		/// </summary>
		protected bool ForceStartHighlightRoutine = false;
		public SpriteRenderer[] FlickeringLights;
		protected PlayerStateManager PlayerStateManager;
		protected GameScene GameScene;
		protected SoundManager SoundManager;
		protected GameSettingsManager GameSettingsManager;
		protected ItemDecorationManager ItemDecorationManager;
		protected DestinationEventManager DestinationEventManager;
		protected LocalizationManager LocalizationManager;
		protected LocationManager LocationManager;

		public bool IsEnabled { get; protected set; }
		protected string HighlightTweenID {
			get {
				// Built from the boost key so ShowHighlight and HideHighlight kill only this
				// trigger's opacity tween before starting their own.
				return BoostState.Key + "Tween";
			}
		}

		/// <summary>
		/// Created on demand so subscribers can reach it before OnEnable. OnItemBoostTimeChanged
		/// writes it only on a real change, so subscribers see transitions rather than every tick.
		/// </summary>
		public ReactiveProperty<bool> ItemBoostStatusChanged {
			get {
				if (mItemBoostStatusChanged == null) {
					mItemBoostStatusChanged = new ReactiveProperty<bool>();
				}
				return mItemBoostStatusChanged;
			}
		}

		public virtual void OnEnable() {
			IsEnabled = true;
			ForceStartHighlightRoutine = true;
			if (BoostState != null) {
				// TakeUntilDisable ends these subscriptions when the object is disabled, so each
				// re-enable subscribes afresh instead of stacking handlers.
				BoostState.TimeLeftReactive.TakeUntilDisable(gameObject).SampleAsTimer().Subscribe(OnTimeLeftChanged).AddTo(this);
				BoostState.IsActiveReactive.TakeUntilDisable(gameObject).Subscribe(OnBoostStatusChanged).AddTo(this);
			}

			// While visiting, the item-decoration timer is not watched, so ItemBoostStatusChanged
			// keeps its last value.
			if (!LocationManager.IsVisiting) {
				ItemDecorationManager.ItemDecorationState.GetBoostState(BoostType).TimeLeftReactive.TakeUntilDisable(gameObject).SampleAsTimer().Subscribe(OnItemBoostTimeChanged).AddTo(this);
			}

			GameScene.GameInterface.TakeUntilDisable(gameObject).Subscribe(OnGameInterfaceChanged).AddTo(this);
		}

		protected abstract BasePopup TriggerPopup {
			get;
		}
		protected abstract BoostState BoostState {
			get;
		}
		protected abstract ItemDecorationBoostTypes BoostType {
			get;
		}
		public abstract int HintMinTime {
			get;
		}
		public abstract int HintMaxTime {
			get;
		}

		/// <summary>
		/// The base version only toggles IsEnabled, which gates OnClicked.
		/// </summary>
		public virtual void OnGameInterfaceChanged(GameInterfaceType gameplayMode) {
			if (gameplayMode == GameInterfaceType.Gameplay) {
				Show();
			} else {
				Hide();
			}
		}

		protected void OnTimeLeftChanged(double Seconds) {
			RefreshOnNextFrame();
		}

		protected void OnBoostStatusChanged(bool Status) {
			EffectVisibilty(Status);
		}

		protected void OnItemBoostTimeChanged(double Seconds) {
			// For example, 12.5 seconds left gives true, and 0 gives false.
			bool status = Seconds > 0;
			if (ItemBoostStatusChanged.Value != status) {
				ItemBoostStatusChanged.Value = status;
			}
			RefreshOnNextFrame();
		}

		/// <summary>
		/// Several ticks in one frame collapse into a single redraw in Update.
		/// </summary>
		protected void RefreshOnNextFrame() {
			QueueRefreshOnNextFrame = true;
		}

		public void Update() {
			if (QueueRefreshOnNextFrame) {
				RefreshInternal();
			}
		}

		/// <summary>
		/// When TimeLeft is 0 or below, only the two countdown labels are hidden; Progress and
		/// BoostText keep their last values.
		/// </summary>
		protected void RefreshInternal() {
			double TimeLeft = BoostState.TimeLeftReactive.Value;
			if (TimeLeft > 0) {
				if (RemainingTime != null) {
					RemainingTime.gameObject.SetActive(true);
					RemainingTime.SetLocalText(TimeSpan.FromSeconds(TimeLeft).ToReadableHoursMaxString());
				}
				if (RemainingTimeUI != null) {
					RemainingTimeUI.gameObject.SetActive(true);
					RemainingTimeUI.SetLocalText(TimeSpan.FromSeconds(TimeLeft).ToReadableHoursMaxString());
				}
				if (Progress != null) {
					Progress.fillAmount = BoostState.PercentRemaining();
				}

				// When this lookup returns null, the multiplier text is left as it was.
				Booster booster = CurrentLocationState.ActiveBoostWithMultiplyer(BoostState);
				if (BoostText != null && booster != null) {
					string mText = booster.BoosterEffect.ToString();
					// A ProductionTime effect is a time factor, so it is shown as its reciprocal
					// rounded to a whole number: 0.5 shows "2x" and 0.25 shows "4x". Other types
					// show the raw effect, so 1.5 shows "1.5x".
					if (booster.BoosterType == BoosterTypes.ProductionTime) {
						mText = Math.Round(1 / booster.BoosterEffect).ToString();
					}
					BoostText.SetLocalText(mText + "x");
				}
			} else {
				if (RemainingTime != null) {
					RemainingTime.gameObject.SetActive(false);
				}
				if (RemainingTimeUI != null) {
					RemainingTimeUI.gameObject.SetActive(false);
				}
			}
		}

		public void OnClicked() {
			if (IsEnabled && TriggerPopup != null) {
				TriggerPopup.Show();
			}
		}

		protected virtual void Show() {
			IsEnabled = true;
		}

		protected virtual void Hide() {
			IsEnabled = false;
		}

		/// <summary>
		/// Runs on every active-flag notification. DisplayContainer follows v on every call.
		/// OnEventChanged fires only on a real change after the first call. The lit and unlit swap
		/// and OnEffectVisibilityChanged run on the first call and on each change.
		/// </summary>
		protected void EffectVisibilty(bool v) {
			if (DisplayContainer != null) {
				if (v) {
					DisplayContainer.SetActive(true);
				}
				else {
					DisplayContainer.SetActive(false);
				}
			}

			if (previousVisibility.HasValue && previousVisibility.Value != v) {
				OnEventChanged(v);
			}

			if (!previousVisibility.HasValue || previousVisibility.Value != v) {
				if (UnlitObjects != null && UnlitObjects.Length > 0) {
					for (int i = 0; i < UnlitObjects.Length; i++) {
						UnlitObjects[i].gameObject.SetActive(!v);
					}
				}
				if (LitObjects != null && LitObjects.Length > 0) {
					for (int i = 0; i < LitObjects.Length; i++) {
						LitObjects[i].gameObject.SetActive(v);
					}
				}

				OnEffectVisibilityChanged(v);
				previousVisibility = v;
			} else {
				// When the status is unchanged, the only work is a single post-enable restart of
				// the hint for an inactive boost.
				if (ForceStartHighlightRoutine) {
					ForceStartHighlightRoutine = false;
					if (!v) {
						StartHighlightRoutine();
					}
				}
			}
		}

		/// <summary>
		/// An active boost needs no hint, so its pulse stops; an inactive one starts the periodic
		/// pulse.
		/// </summary>
		protected virtual void OnEffectVisibilityChanged(bool v) {
			if (v) {
				StopHighlightRoutine();
			}
			else {
				StartHighlightRoutine();
			}
		}

		public virtual void OnDisable() {
			StopHighlightRoutine();
		}

		protected virtual void OnEventChanged(bool v) {
		}

		/// <summary>
		/// Opacity is reset to 0 before the 0.3 s fade-in, so a repeated call restarts from dark
		/// instead of continuing a half-finished fade.
		/// </summary>
		public virtual void ShowHighlight() {
			if (Highlight != null) {
				Highlight.Initialize();
				DOTween.Kill(HighlightTweenID);
				Highlight.SetOpacity = 0;
				Highlight.gameObject.SetActive(true);
				Highlight.DOOpacity(1, 0.3f).SetId(HighlightTweenID);
			}
		}

		public virtual void HideHighlight() {
			if (Highlight != null) {
				Highlight.Initialize();
				DOTween.Kill(HighlightTweenID);
				// The completion callback checks that Highlight still exists, because the object
				// can be destroyed during the 0.3 s fade.
				Highlight.DOOpacity(0, 0.3f).SetId(HighlightTweenID).OnComplete(() => {
					if (Highlight && Highlight.gameObject) {
						Highlight.gameObject.SetActive(false);
					}
				});
			}
		}

		protected void StartHighlightRoutine() {
			// Unity cannot start a coroutine on an inactive or disabled behaviour, so the call is
			// skipped then.
			if (isActiveAndEnabled) {
				// Started by name so StopHighlightRoutine can stop it by the same name.
				StartCoroutine("DOHighlightRoutine");
			}
		}

		protected void StopHighlightRoutine() {
			StopCoroutine("DOHighlightRoutine");
			HideHighlight();
			StopLightsFlickerRoutine();
		}

		public bool DoNotHighlight {
			get;
			set;
		}

		/// <summary>
		/// Waits for the gameplay interface, then waits a random number of whole seconds. Unless
		/// DoNotHighlight is set, it then runs three 1.2 s pulses and repeats. Random.Range on ints
		/// excludes the maximum, so with 10 and 20 the wait is 10 to 19 seconds.
		/// </summary>
		public IEnumerator DOHighlightRoutine() {
			yield return new WaitForEndOfFrame();
			while (true) {
				while (GameScene.GameInterface.Value != GameInterfaceType.Gameplay) {
					yield return new WaitForSeconds(1);
				}

				int waitFor = UnityEngine.Random.Range(HintMinTime, HintMaxTime);
				yield return new WaitForSeconds(waitFor);
				if (!DoNotHighlight) {
					int iIndex = 0;
					while (iIndex < 3) {
						ShowHighlight();
						StartLightsFlickerRoutine();
						yield return new WaitForSeconds(0.6f);
						HideHighlight();
						StopLightsFlickerRoutine();
						yield return new WaitForSeconds(0.6f);
						iIndex++;
					}
				}
			}
		}



		protected void StartLightsFlickerRoutine() {
			StartCoroutine("DOLightsFlicker");
		}

		/// <summary>
		/// Leaves every light hidden and reset to white, so the next flicker starts from a known
		/// state.
		/// </summary>
		protected void StopLightsFlickerRoutine() {
			StopCoroutine("DOLightsFlicker");
			if (FlickeringLights != null && FlickeringLights.Length > 0) {
				for (int i = 0; i < FlickeringLights.Length; i++) {
					if (FlickeringLights != null) {
						FlickeringLights[i].gameObject.SetActive(false);
						FlickeringLights[i].color = Color.white;
					}
				}
			}
		}

		/// <summary>
		/// Each cycle fades all lights in from clear over 0.3 s and back out over 0.3 s. With no
		/// lights assigned, it just yields once per frame.
		/// </summary>
		protected IEnumerator DOLightsFlicker() {
			while (true) {
				if (FlickeringLights != null && FlickeringLights.Length > 0) {
					for (int i = 0; i < FlickeringLights.Length; i++) {
						if (FlickeringLights != null) {
							FlickeringLights[i].gameObject.SetActive(true);
							FlickeringLights[i].color = Color.clear;
							FlickeringLights[i].DOColor(Color.white, 0.3f);
						}
					}
					yield return new WaitForSeconds(0.3f);
					for (int i = 0; i < FlickeringLights.Length; i++) {
						if (FlickeringLights != null) {
							FlickeringLights[i].DOColor(Color.clear, 0.3f);
						}
					}
					yield return new WaitForSeconds(0.3f);
				}
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Zenject supplies the managers; OnEnable and the refresh code read them, so they must be
		/// set first.
		/// </summary>
		[Inject]
		public void Construct(PlayerStateManager playerStateManager, GameScene gameScene, SoundManager soundManager, GameSettingsManager gameSettingsManager, ItemDecorationManager itemDecorationManager, DestinationEventManager destinationEventManager, LocalizationManager localizationManager, LocationManager locationManager) {
			GameScene = gameScene;
			PlayerStateManager = playerStateManager;
			SoundManager = soundManager;
			GameSettingsManager = gameSettingsManager;
			ItemDecorationManager = itemDecorationManager;
			DestinationEventManager = destinationEventManager;
			LocalizationManager = localizationManager;
			LocationManager = locationManager;
		}

		/// <summary>
		/// Shortcuts to the current location's state and settings held by the injected managers.
		/// </summary>
		protected GrowLocationState CurrentLocationState {
			get {
				return PlayerStateManager.CurrentLocationState;
			}
		}
		protected LocationGameSettings CurrentLocationSetting {
			get {
				return GameSettingsManager.CurrentLocationSettings;
			}
		}
	}
}
