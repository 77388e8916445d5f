/*
 * Runs the harvest truck and the end-of-season flow for the current location. Market availability
 * in the location state locks or unlocks the truck, and unlocking drives it in and starts a
 * looping pulse on its highlight. Update toggles that highlight every ten seconds through
 * DOVisibilityCheck. Clicking harvest switches to the harvesting interface and captures a
 * screenshot for sharing. CheckHarvest drives the truck out and loads the prestige scene once no
 * unlocked plot is left unharvested. Returning from the market, or an instant harvest, replays the
 * truck arriving with cash, flies coins to the wallet, then may drive out and show a season slide,
 * blocking interaction meanwhile.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Zenject;
using System.Collections.Generic;
using UniRx;
using MelleVel.Achievement;
using MelleVel.Common.Interfaces;
using MelleVel.DataTypes;
using MelleVel.DestinationEvent;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Controllers.Harvest;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.Harvest;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.Scenes.Prestige;
using MelleVel.Settings;
using MelleVel.Sound;
using MelleVel.State;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using Object = System.Object;

namespace MelleVel.Scenes.Game.Controllers
{
    public class HarvestController : MonoBehaviour, IInteractable
	{
		public HarvestUISettings UISettings;
		public GameObject SwipingContainer;

		public Vector3 TruckComePosition;
		public Vector3 TruckAvailablePosition;
		public Vector3 TruckGonePosition;

		private bool _hasHarvestedThisSession;

		public HarvestVehicle Vehicle => GameSkinManager.Instance.CurrentBackground.Vehicle;

		/// <summary>
		/// Is true when the truck is on the screen and Animating and stats are being animated to the main wallet
		/// </summary>
		public bool IsAnimatingHarvestCollect { get; protected set; }

		/// <summary>
		/// A helper to determined if Harvest has been was done in this game session. It determined if UI etc should be visible.
		/// Will not reset when the market is gone. It's possible for the player to earn more than enough crops to harvest
		/// while in the market.
		/// </summary>
		public bool HasHarvestedThisSession
		{
			// Also reads true after a prestige, whatever the backing field holds.
			get { return _hasHarvestedThisSession || PrestigeScene.DidPrestige; }
			protected set { _hasHarvestedThisSession = value; }
		}

		protected bool mHasHarvestEnabled;

		/// <summary>
		/// The setter reruns DOVisibilityCheck, so the highlight fades as soon as harvesting is
		/// enabled or disabled.
		/// </summary>
		protected bool HasHarvestEnabled
		{
			get { return mHasHarvestEnabled; }
			set
			{
				mHasHarvestEnabled = value;
				DOVisibilityCheck();
			}
		}

		protected bool mHasVisibleHighlight;

		protected bool ShouldHighlight
		{
			get { return mHasVisibleHighlight; }
			set
			{
				mHasVisibleHighlight = value;
				DOVisibilityCheck();
			}
		}

		protected bool mHighlightVisible = true;

		/// <summary>
		/// Every set kills any running fade tagged HarvestHighlight before starting a new 0.2 s
		/// fade, so two fades never run on the container at once. Showing snaps the opacity to 0
		/// before fading to 1, so the fade-in always starts from fully hidden.
		/// </summary>
		protected bool HighlightVisibility
		{
			get { return mHighlightVisible; }
			set
			{
				mHighlightVisible = value;
				DOTween.Kill("HarvestHighlight");


				if (value)
				{
					Vehicle.TruckAnimator.SetTrigger("Idle");
					Vehicle.HighlightOpacityContainer.SetOpacity = 0;
					Vehicle.HighlightOpacityContainer.DOOpacity(1, 0.2f).SetId("HarvestHighlight");
				}
				else
				{
					Vehicle.HighlightOpacityContainer.DOOpacity(0, 0.2f).SetId("HarvestHighlight");
				}
			}
		}

		public ScreenshotShareButton ShareButton;
		protected HarvestInformation HarvestInformation;
		protected bool AnimatedCashCompleted = false;

		public bool DisableUIWhenClicked
		{
			get { return false; }
		}

		public bool DontAllowInteraction { get; internal set; }

		/// <summary>
		/// Seconds since the highlight phase last flipped; Update flips ShouldHighlight once this
		/// passes 10, and ResetHighlightAnimation sets it to 20 so the flip happens on the next
		/// frame.
		/// </summary>
		protected float mTimePassed = 0;
		protected bool InstantHarvestActive;
		/// <summary>
		/// Records whether the truck was already parked when an instant harvest began; it decides
		/// whether the truck drives in first and drives out afterwards.
		/// </summary>
		protected bool WasHarvestEnabled;
		protected InstantHarvestParameters Parameters;

		protected GameSettingsManager GameSettingsManager;
		protected PlayerStateManager PlayerStateManager;
		protected GameScene GameScene;
		private StageManager StageManager;
		private SoundManager SoundManager;
		private Localization.LocalizationManager LocalizationManager;
		private AnalyticsManager AnalyticsManager;
		private DestinationEventManager DestinationEventManager;
		protected DiContainer DiContainer;
		protected LocationManager LocationManager;
		protected AchievementManager AchievementManager;

		[Inject]
		public void Construct(PlayerStateManager playerStateManager, GameScene gameScene, StageManager stageManager,
		    SoundManager soundManager, LocalizationManager localizationManager, AnalyticsManager analyticsManager,
		    DestinationEventManager destinationEventManager, DiContainer diContainer,
		    LocationManager locationManager, AchievementManager achievementManager,
		    GameSettingsManager gameSettingsManager)
		{
			PlayerStateManager = playerStateManager;
			GameScene = gameScene;
			StageManager = stageManager;
			SoundManager = soundManager;
			LocalizationManager = localizationManager;
			AnalyticsManager = analyticsManager;
			DestinationEventManager = destinationEventManager;
			DiContainer = diContainer;
			LocationManager = locationManager;
			GameSettingsManager = gameSettingsManager;
			AchievementManager = achievementManager;
		}

		public void Start()
		{
			Refresh();
			// Refresh has already matched HasHarvestEnabled to the market value. If the
			// subscription reports the current value right away, the guard in
			// OnMarketStatusChanged therefore skips the unlock animation. AddTo ties the
			// subscription's lifetime to this component.
			CurrentLocationState.MarketAvailable.Subscribe(OnMarketStatusChanged).AddTo(this);
		}

		/// <summary>
		/// Returns the truck to an empty load and hides the swiping container and share button,
		/// then parks or hides the truck to match the market.
		/// </summary>
		public void Refresh()
		{
			Vehicle.LoadedState = HarvestVehicle.LoadedStates.Empty;
			SwipingContainer.gameObject.SetActive(false);

			if (ShareButton != null)
			{
				ShareButton.gameObject.SetActive(false);
			}

			if (CurrentLocationState.MarketAvailable.Value)
			{
				UnlockMarket();
			}
			else
			{
				LockMarket();
			}
		}

		protected void OnMarketStatusChanged(bool Available)
		{
			// Only a change from disabled to available animates: enabled false with Available true
			// plays the unlock; every other combination does nothing, so losing the market is not
			// handled here.
			if (HasHarvestEnabled != Available && Available)
			{
				DOUnlockMarketAnimation();
			}
		}

		public void DOUnlockMarketAnimation()
		{
			// LockMarket first puts the truck at its start position so the move-in begins there;
			// UnlockMarket runs only after the move-in completes.
			LockMarket();
			Vehicle.DOMoveIn().AppendCallback(() => { UnlockMarket(); }).Play();
			DestinationEventManager.ShowEventHarvestPopup();
		}

		public void DOClickableAnimation()
		{
			var Sequence = DOTween.Sequence();
			Sequence.SetId("Harvest-Clickable");
			// Loops forever, scaling the highlight 1 to 0.9 and back over 0.6 s each way, a 1.2 s
			// cycle.
			Sequence.SetLoops(-1);
			Sequence.Append(Vehicle.Highlight.transform.DOScale(.9f, .6f));
			Sequence.Append(Vehicle.Highlight.transform.DOScale(1f, .6f));
			Sequence.Play();
		}

		public void UnlockMarket()
		{
			HasHarvestEnabled = true;
			// Sets ShouldHighlight false, hiding any visible highlight, and primes the timer so
			// the next Update turns it on; it then alternates 10 s on and 10 s off.
			ResetHighlightAnimation();
			DOClickableAnimation();

			Vehicle.LoadedState = HarvestVehicle.LoadedStates.Empty;
			Vehicle.SetPosition(HarvestVehicle.Positions.Available);
		}

		public void LockMarket()
		{
			HasHarvestEnabled = false;
			Vehicle.LoadedState = HarvestVehicle.LoadedStates.Empty;
			Vehicle.SetPosition(HarvestVehicle.Positions.Start);
		}

		public void Harvest_Clicked()
		{
			SoundManager.TriggerEvent("OnHarvestStarted");

			// Disabling here fades the highlight out. It also lets a later change of the market to
			// available replay the unlock animation.
			HasHarvestEnabled = false;
			GameScene.SwitchInterface(GameInterfaceType.Harvesting);
			GameScene.LayoutReferences.GrowGoalsButton.gameObject.SetActive(false);
			GameScene.LayoutReferences.ItemDecorationButton.ParentContainer.SetActive(false);
			// Keeps the profit rate as it stood when this harvest started.
			CurrentLocationState.ProfitPerSecondLastHarvest = CurrentLocationState.ProfitPerSecond;

			StartCoroutine(HarvestAsync());
		}

		protected IEnumerator HarvestAsync()
		{
			SwipingContainer.gameObject.SetActive(true);
			// Waits 0.4 s after activating the swiping container before capturing the screen.
			yield return new WaitForSeconds(.4f);

			GameScene.CaptureController.CaptureScreen(OnCaptureComplete, new Transform[]
			{
				SwipingContainer.transform
			});
		}

		protected void OnCaptureComplete(Sprite processedSprite)
		{
			// A null sprite leaves the share button hidden, as Refresh left it.
			if (ShareButton != null && processedSprite != null)
			{
				ShareButton.Setup(processedSprite);
				ShareButton.gameObject.SetActive(true);
			}
		}

		public bool IsTruckMoving { get; private set; }

		public void CheckHarvest()
		{
			// Counts plots that are either locked or unlocked and harvested. Example: 4 plots with
			// 1 locked and 3 unlocked, 2 of them harvested, give 3, which is not 4, so nothing
			// happens.
			var AllPlotsAreHarvested = 0;
			for (var Index = 0; Index < GameScene.Plots.Length; Index++)
			{
				if (GameScene.Plots[Index].IsUnlocked)
				{
					if (GameScene.Plots[Index].HarvestComplete)
					{
						AllPlotsAreHarvested++;
					}
				}
				else
				{
					AllPlotsAreHarvested++;
				}
			}

			if (AllPlotsAreHarvested == GameScene.Plots.Length && !IsTruckMoving)
			{
				// Set before the sequence starts so repeated calls during the departure cannot
				// start a second one.
				IsTruckMoving = true;

				DOTween.Sequence()
					.AppendInterval(.3f)
					.Append(Vehicle.DOMoveOut())
					.AppendCallback(() =>
					{
						GameScene.ControllerSettings.FadeBlackComponent.Show(() =>
						{
							// Stops every running tween, including the endless highlight pulse,
							// before the prestige scene loads.
							DOTween.KillAll();
							StageManager.LoadPrestigeScene(PrestigeScene.BucketAction.Prestige,
							    new PrestigeScene.PrestigeBucket());
						});
					}).Play();
			}
		}

		public void DOGetBackFromMarketAnimation(HarvestInformation harvestInfo)
		{
			// Cleared so DOAnimateCash builds its coin animation again for this collection.
			AnimatedCashCompleted = false;

			IsAnimatingHarvestCollect = true;
			HasHarvestedThisSession = true;
			HarvestInformation = harvestInfo;

			AnalyticsManager.OnHarvestComplete(HarvestInformation);

			// The screen goes black instantly; once it fades back, the return plays with the slide
			// and the truck driving out.
			GameScene.ControllerSettings.FadeBlackComponent.ShowInstant().Hide(() =>
			{
				DOGetBackFromMarketAnimationInternal(HarvestInformation.Cash, true, true);
			});
		}

		protected void DOGetBackFromMarketAnimationInternal(Currency Cash, bool DOShowSlide, bool DOTruckMovesOut,
		    TweenCallback CallBack = null)
		{
			// Stays set until a callback near the end of the return sequence clears it.
			DontAllowInteraction = true;
			Vehicle.LoadedState = HarvestVehicle.LoadedStates.Cash;
			Vehicle.SetPosition(HarvestVehicle.Positions.Start);

			if (DOShowSlide)
			{
				// The truck is lifted to the HUD sorting layer while the slide is involved;
				// DOGetBackFromMarketAnimationComplete restores it.
				Vehicle.TruckSortingOrder.SwitchToLayer(new Dictionary<string, string>
				{
					{"Gameplay", "Gameplay [UI] [Hud]"}
				});
			}

			// The inner sequence is built here, immediately, so DOAnimateCash checks
			// AnimatedCashCompleted now rather than when the coins would play.
			DOTween.Sequence()
				.Append(Vehicle.DOMoveIn())
				.Append(DOGetBackFromMarketAnimationAsync(Cash, DOShowSlide, DOTruckMovesOut, CallBack))
				.Play();

			// The sound and the achievement fire when the return starts, not when its animation
			// ends.
			SoundManager.TriggerEvent("OnHarvestComplete");

			AchievementManager.Processor.OnHarvest();
		}

		protected Tween DOAnimateCash(bool CashFromCenterOfScreen = false)
		{
			var Sequence = DOTween.Sequence();
			// Once coins have been animated, later calls get an empty sequence, so coins do not
			// fly twice and the cash lock is not released twice.
			if (AnimatedCashCompleted)
			{
				return Sequence;
			}

			// Five coins launched 0.1 s apart; the interval Count * Delay = 0.5 s passes before
			// the cash display lock is released.
			var Count = 5;
			var Delay = .1f;


			Sequence.AppendCallback(() =>
			{
				// Read inside the callback, so the coins start from where the truck's placeholder
				// is when the sequence plays.
				Vector2 StartPosition = Vehicle.PlaceHolder.transform.position;

				if (CashFromCenterOfScreen)
				{
					StartPosition = GameScene.LayoutReferences.CenterScreenPosition;
				}

				var FlyingCashParams = new DooperParameters
				{
					StartPosition = StartPosition,
					Count = Count,
					Delay = Delay
				};

				GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(FlyingCashParams);

				//Only animate gold coins when visiting a Destination Event
				if (LocationManager.IsVisitingEvent)
				{
					GameScene.ControllerSettings.FlyingCoinController.DOAnimateDestinationEventCash(FlyingCashParams);
				}
			}).AppendInterval(Count * Delay).AppendCallback(() =>
			{
				PlayerStateManager.ReleaseCashDisplayLock();
				AnimatedCashCompleted = true;
			});

			return Sequence;
		}

		protected void DOGetBackFromMarketAnimationComplete()
		{
			// Stops the truck animation, restores its sorting layer and clears
			// IsAnimatingHarvestCollect, which lets Clicked show the accumulated-seed popup again.
			Vehicle.TruckAnimator.SetTrigger("Stop");

			Vehicle.TruckSortingOrder.RestoreLayer();

			IsAnimatingHarvestCollect = false;

			DestinationEventManager.ShowEventStrainsEarned();
		}

		protected Sequence DOGetBackFromMarketAnimationAsync(Currency Cash, bool DOShowSlide, bool DOTruckMovesOut,
		    TweenCallback CallBack = null)
		{
			var Sequence = DOTween.Sequence()
			    .AppendCallback(() =>
			    {
				    SoundManager.TriggerEvent("OnHarvestTruckComeBackFromMarket");
				    Vehicle.LoadedState = HarvestVehicle.LoadedStates.Empty;
			    })
			    //Animate in the cash
			    .Append(DOAnimateCash());

			// When false, as in an instant harvest with the truck already parked, the truck stays
			// put and interaction is re-enabled right after completion.
			if (DOTruckMovesOut)
			{
				Sequence.Append(Vehicle.DOMoveOut()).AppendCallback(DOGetBackFromMarketAnimationComplete)
				    .AppendCallback(() =>
				    {
					    if (DOShowSlide)
					    {
						    // With a slide, interaction returns only when the slide's Show
						    // completes.
						    ShowSlide(Cash, () => { DontAllowInteraction = false; });
					    }
					    else
					    {
						    DontAllowInteraction = false;
					    }
				    });
			}
			else
			{
				Sequence.AppendCallback(DOGetBackFromMarketAnimationComplete).AppendCallback(() =>
				{
					DontAllowInteraction = false;
				});
			}

			// The caller's callback runs last, right after the slide starts showing rather than
			// when it finishes; an instant harvest passes InstantHarvestCompleted.
			Sequence.AppendCallback(CallBack);

			return Sequence;
		}

		protected void ShowSlide(Currency Cash, TweenCallback CallBack = null)
		{
			// A per-seed bonus of 1 or less shows only the no-profit text; above 1, for example
			// 1.5, shows the message and cash-received texts instead.
			var getPerSeedbonus = PlayerStateManager.CurrentLocationState.PerSeedBonus.Value;

			// Seasons are counted from zero, so season 0 displays as 1.
			string SeasonNumber = (CurrentLocationState.Season + 1).ToString();
			string Title = LocalizationManager.Resolve("[#Interface.Harvest.Slide.Title]");
			string CashReceived = LocalizationManager.Resolve("[#Interface.Harvest.Slide.CashReceived]");

			var NoProfit = LocalizationManager.Resolve("[#Interface.Harvest.Slide.CashReceivedNoProfit]");

			NoProfit = LocalizationManager.Resolve(NoProfit);



			// Fills in the received cash and the location's name for many units of cash.
			NoProfit = NoProfit.Replace("{cash}", Cash.ToString(true)).Replace("{cash.many}", GameSettingsManager.CurrentLocationSettings.CashManyName);

			CashReceived =  LocalizationManager.Resolve(CashReceived);
			CashReceived = CashReceived.Replace("{cash}", Cash.ToString(true));

			// handle CashReceived and NoProfit Text visibility
			UISettings.NoProfitText.gameObject.SetActive(getPerSeedbonus <= 1);
			UISettings.MessageText.gameObject.SetActive(getPerSeedbonus > 1);
			UISettings.CashReceivedText.gameObject.SetActive(getPerSeedbonus > 1);
			
			
			string SeasonText = Title.Replace("{season}", SeasonNumber);

			UISettings.NoProfitText.SetLocalText(NoProfit);
			UISettings.SeasonText.SetLocalText(SeasonText);
			UISettings.CashReceivedText.SetLocalText(CashReceived);

			// The callback is optional and runs after the slide's Show completes.
			UISettings.Slide.Show(() =>
			{
				if (CallBack != null)
				{
					CallBack();
				}
			});
		}

		public void DOFillWeed()
		{
			Vehicle.LoadedState = HarvestVehicle.LoadedStates.Weed;
		}

		public void Clicked(GameInterfaceType gameplayMode)
		{
			// Clicks are ignored while the debug controller is visible.
			if (DebugController.IsVisible)
			{
				return;
			}

			//Only allow accumulated popup on gameplay
			if (gameplayMode == GameInterfaceType.Gameplay && !IsAnimatingHarvestCollect)
			{
				// The popup opens only in plain gameplay, never while harvested cash is being
				// collected.
				GameScene.ControllerSettings.PopupManager.ShowAccumulatedSeed();
			}
		}

		public void Interact(InputStates inputState, GameInterfaceType gameplayMode)
		{
		}

		protected void DOVisibilityCheck()
		{
			// The highlight is shown only when harvesting is enabled and the highlight phase is
			// on, and hidden otherwise. Checking the current visibility first avoids restarting a
			// fade when nothing changes. Since mHighlightVisible starts true, the first check with
			// harvesting disabled fades it out.
			if (HasHarvestEnabled && ShouldHighlight && !HighlightVisibility)
			{
				HighlightVisibility = true;
			}
			else if (!HasHarvestEnabled || !ShouldHighlight)
			{
				if (HighlightVisibility)
				{
					HighlightVisibility = false;
				}
			}
		}

		public void Update()
		{
			mTimePassed += Time.deltaTime;

			// Frames longer than one second are left out of the time since the last harvest, as is
			// time before the player state is loaded.
			if (PlayerStateManager != null && PlayerStateManager.IsStateLoaded && Time.deltaTime <= 1)
			{
				CurrentLocationState.GameTimeSinceHarvest += Time.deltaTime;
			}

			if (mTimePassed > 10)
			{
				ShouldHighlight = !ShouldHighlight;
				mTimePassed = 0;
			}
		}

		protected void ResetHighlightAnimation()
		{
			ShouldHighlight = false;
			mTimePassed = 20;
		}

		public void InstantHarvest(InstantHarvestParameters pParameters)
		{
			AnimatedCashCompleted = false;

			// The skip overlay calls InstantHarvestSkipComplete if the player skips.
			InstantHarvestSkipController.Show(DiContainer, InstantHarvestSkipComplete);
			InstantHarvestActive = true;
			WasHarvestEnabled = HasHarvestEnabled;
			Parameters = pParameters;

			SoundManager.TriggerEvent("OnHarvestStarted");
			GameScene.SwitchInterface(GameInterfaceType.InstantHarvest);

			var Sequence = DOTween.Sequence();
			// The tag lets InstantHarvestSkipComplete kill this sequence.
			Sequence.SetId("InstantHarvestAnimation");
			Vehicle.LoadedState = HarvestVehicle.LoadedStates.Empty;

			// A truck that was not parked starts at its start position and drives in first.
			if (!WasHarvestEnabled)
			{
				Vehicle.SetPosition(HarvestVehicle.Positions.Start);

				Sequence.AppendInterval(.1f)
					.Append(Vehicle.DOMoveIn());
			}

			// Unless hidden, plot glitter plays with 1.3 s allowed before the truck loads.
			if (!Parameters.HidePlotsGlitter)
			{
				Sequence.AppendCallback(() =>
				{
					InstantHarvestAnimationComponent.Show();
				}).AppendInterval(1.3f);
			}

			Sequence.AppendCallback(() =>
				{
					Vehicle.LoadedState = HarvestVehicle.LoadedStates.Weed;
				})
				.AppendInterval(.3f)
				.Append(Vehicle.DOMoveOut())
				.AppendInterval(.1f)
				.AppendCallback(() =>
				{
					// The return has no slide, and the truck drives out again only if it was not
					// parked before; InstantHarvestCompleted runs at the end.
					DOGetBackFromMarketAnimationInternal(Parameters.HarvestParams.Cash, false, !WasHarvestEnabled, (InstantHarvestCompleted));
				}).Play();
		}

		public void InstantHarvestSkipComplete()
		{
			// Calls after the harvest has completed do nothing beyond the kill, because
			// InstantHarvestCompleted clears InstantHarvestActive.
			DOTween.Kill("InstantHarvestAnimation");

			if (InstantHarvestActive)
			{
				//Show cash here cause OnComplete will not be called after killing the animation
				DOAnimateCash(true).Play();

				// Resets the truck to match the market, then runs both completion steps that the
				// killed sequence would have reached.
				Refresh();
				DOGetBackFromMarketAnimationComplete();
				InstantHarvestCompleted();
			}
		}

		public void InstantHarvestCompleted()
		{
			// Returns to gameplay, plays the completion sound, hides the skip overlay and clears
			// InstantHarvestActive.
			GameScene.SwitchInterface(GameInterfaceType.Gameplay);
			SoundManager.TriggerEvent("OnHarvestComplete");
			InstantHarvestSkipController.Hide();
			InstantHarvestActive = false;
		}

		public bool CanShowPopup
		{
			get
			{
				// True only in plain gameplay with no truck departure or motion, no slide visible
				// and no popup open.
				return GameScene.GameInterface.Value == GameInterfaceType.Gameplay && !IsTruckMoving &&
				       !Vehicle.IsMoving &&
				       !UISettings.Slide.gameObject.activeInHierarchy && !GameScene.ControllerSettings.PopupManager.IsVisible;
			}
		}


		protected LocationGameSettings CurrentLocationSetting
		{
			get { return GameSettingsManager.CurrentLocationSettings; }
		}

		protected GrowLocationState CurrentLocationState
		{
			get { return PlayerStateManager.CurrentLocationState; }
		}
	}
}
