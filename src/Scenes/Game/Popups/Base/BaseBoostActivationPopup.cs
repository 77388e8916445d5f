/*
 * Base popup that lets the player add time to a per-location boost by watching a rewarded ad,
 * paying gems or using a cooldown-limited free activation, and that can also show the boost of an
 * equipped decoration item. OnEnable subscribes to reactive timers for boost time, free cooldown,
 * item cooldown and item boost time, and these subscriptions end when the object is disabled. The
 * boost and item callbacks store the new value and queue a full layout refresh when the active
 * state flips, or only a text refresh otherwise. Update then runs the queued work at most once per
 * frame. Subclasses supply the boost type, time limit, reward seconds, ad placement, gem price and
 * free-activation rules.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System;
using System.Linq;
using MelleVel.Base;
using MelleVel.State;
using MelleVel.State.Elements;
using MelleVel.Persisting;
using MelleVel.Monetization;
using MelleVel.Common.Layouts;
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.DataTypes;
using MelleVel.Achievement;
using MelleVel.DestinationEvent;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Elements;
using MelleVel.ItemDecoration.Settings;
using MelleVel.ItemDecoration.State;
using UnityEngine.UI;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using DG.Tweening;
using UniRx;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.Base {
	public abstract class BaseBoostActivationPopup : BasePopup {
		/// <summary>
		/// Id of the looping flicker sequence on the "on" icon. OnEnable kills any sequence left
		/// over from an earlier showing, and the IsTweening check uses the id to avoid starting a
		/// second loop.
		/// </summary>
		private const string LedBannerFlickerTweenId = "LEDBannerFlicker";
		public abstract BoostTypes BoostType { get; }
		public TextMeshProUGUI CurrentTimerText;
		public GameObject ActivateButtonText;
		public GameObject ExtendButtonText;
		public TextMeshProUGUI GemCostLabel;
		public GameObject[] AdAvailableContainers;
		public GameObject[] AdNotAvailableContainers;
		public GameObject[] BoostLimitReachedContainers;
		public GameObject[] ActivateWithGemsContainers;
		public GameObject[] ActivateForFreeContainers;
		public GameObject FreeCoolDownTimerTextContainer;
		public TextMeshProUGUI FreeCoolDownTimerText;
		public TextMeshProUGUI TextActiveMultiplier;
		public TextMeshProUGUI TextActiveTimeLeft;
		public TextMeshProUGUI TextBoostTimer;
		public TextMeshProUGUI TextBoostTimeLeft;
		public TextMeshProUGUI[] TextBoostMultiplier;
		public GameObject ContainerItemBoostReady;
		public GameObject ContainerItemBoostActive;
		public GameObject ContainerItemBoostCoolDown;
		public TextMeshProUGUI TextItemBoostTime;
		public TextMeshProUGUI TextItemBoostTimeLeft;
		public TextMeshProUGUI[] TextItemBoostMultiplier;
		public TextMeshProUGUI TextItemBoostCoolDownTimeLeft;
		public Image ImageBoostIcon;
		public Image ImageBoostIconOn;
		public Sprite DefaultBannerOn;
		public Sprite DefaultBannerOff;
		protected Sprite DefaultPopupIcon;
		/// <summary>
		/// The nullable flags stay null until the first timer value arrives, so the first callback
		/// always queues a full layout refresh.
		/// </summary>
		protected bool? IsBoostActive;
		
		protected double BoostTimeLeft;

		protected bool? IsItemBoostActive;
		protected double ItemBoostTimeLeft;

		protected bool? IsItemBoostCoolDownTimeActive;
		protected double ItemBoostCoolDownTimeLeft;

		protected bool IsBoostItemEquipped;
		protected ItemDecorationSetting EquippedItemSetting;
		protected ItemState EquippedItemState;
		protected bool QueueRefreshLayoutOnNextFrame;
		protected bool QueueRefreshTextElementsOnNextFrame;
		protected double? MultiplierValue;
		public virtual bool AllowDroneOnActivation => true;
		protected PlayerStateManager PlayerStateManager;
		protected AdsManager AdsManager;
		protected GameScene GameScene;
		protected AnalyticsManager AnalyticsManager;
		protected GameSettingsManager GameSettingsManager;
		protected AchievementManager AchievementManager;
		protected DestinationEventManager DestinationEventManager;
		protected ItemDecorationManager ItemDecorationManager;
		protected LocationManager LocationManager;

		[Inject]
		public void Construct(PlayerStateManager playerStateManager
			, AdsManager adsManager
			, GameScene gameScene
			, AnalyticsManager analyticsManager
			, GameSettingsManager gameSettingsManager
			, AchievementManager achievementManager
			, DestinationEventManager destinationEventManager
			, ItemDecorationManager itemDecorationManager
			, LocationManager locationManager) {
			PlayerStateManager = playerStateManager;
			AdsManager = adsManager;
			GameScene = gameScene;
			AnalyticsManager = analyticsManager;
			GameSettingsManager = gameSettingsManager;
			AchievementManager = achievementManager;
			DestinationEventManager = destinationEventManager;
			ItemDecorationManager = itemDecorationManager;
			LocationManager = locationManager;
		}

		protected virtual bool IsItemBoostSupported => false;
		protected virtual ItemDecorationType ItemDecorationType => ItemDecorationType.None;


		/// <summary>
		/// Gem activation is offered only when the prefab has gem containers and a cost label, and
		/// the cost is positive. The default cost of 0 turns it off.
		/// </summary>
		public virtual bool CanUseGemsToActivate => ActivateWithGemsContainers.Length > 0
											&& GemCostLabel != null && GemCostToActivate > 0;
		public virtual int GemCostToActivate => 0;

		public virtual bool AllowFree => false;
		public virtual bool AllowFreeAdsOnly => false;
		public virtual long AllowFreeCoolDownTime => 0;
		protected GrowLocationState CurrentLocationState => PlayerStateManager.CurrentLocationState;
		protected LocationGameSettings CurrentLocationSetting => GameSettingsManager.CurrentLocationSettings;
		public BoostState BoostState => CurrentLocationState.GetBoost(BoostType);
		public abstract float BoostMaxTimeLimit { get; }
		/// <summary>
		/// Reward seconds is added whenver video is successfully watched.
		/// </summary>
		public abstract float RewardSeconds { get; }
		public abstract AdPlacement AdPlacement { get; }
		protected virtual Sprite CurrentBannerOn => DefaultBannerOn;
		protected virtual Sprite CurrentBannerOff => DefaultBannerOff;

		public virtual void OnEnable() {
			DOTween.Kill(LedBannerFlickerTweenId, false);
			// TakeUntilDisable ends each subscription when the popup is disabled, so re-enabling
			// it subscribes again without stacking duplicate handlers.
			BoostState.TimeLeftReactive
				.TakeUntilDisable(gameObject)
				.SampleAsTimer()
				.Subscribe(OnBoostTimeLeftChanged)
				.AddTo(this);

			if (AllowFree) {
				BoostState.FreeCoolDownTimeLeft
					.TakeUntilDisable(gameObject)
					.SampleAsTimer()
					.Subscribe(OnFreeCoolDownTimerChanged)
					.AddTo(this);
			}

			if (ImageBoostIcon != null && CurrentBannerOff != null) {
				ImageBoostIcon.sprite = CurrentBannerOff;
			}
			if (ImageBoostIconOn != null && CurrentBannerOn != null) {
				ImageBoostIconOn.sprite = CurrentBannerOn;
			}
			// With both icons assigned, the off and on images swap according to whether the boost
			// is active. With only the off icon, that icon is always shown.
			if (ImageBoostIcon != null && ImageBoostIconOn != null) {
				ImageBoostIcon.SetActiveOptimized(!BoostState.IsActive);
				ImageBoostIconOn.SetActiveOptimized(BoostState.IsActive);
			} else if (ImageBoostIcon != null) {
				ImageBoostIcon.gameObject.SetActiveOptimized(true);
			}
			// Item boosts are wired only when the subclass supports them and
			// LocationManager.IsVisiting is false. An item counts as equipped only when both its
			// setting and its state exist.
			if (IsItemBoostSupported && !LocationManager.IsVisiting) {
				EquippedItemSetting = ItemDecorationManager.GetEquippedItemSetting(ItemDecorationType);
				EquippedItemState = ItemDecorationManager.GetEquippedItemState(ItemDecorationType);
				IsBoostItemEquipped = EquippedItemSetting != null && EquippedItemState != null;
				if (IsBoostItemEquipped) {
					EquippedItemSetting.SkinBundle.Skin
						.TakeUntilDisable(gameObject)
						.Subscribe(OnPrefabItemLoaded)
						.AddTo(this);

					EquippedItemState.CoolDownTimeLeft
						.TakeUntilDisable(gameObject)
						.SampleAsTimer()
						.Subscribe(OnItemBoostCooldownChanged)
						.AddTo(this);

					ItemDecorationManager.ItemDecorationState.GetBoostState(EquippedItemSetting.BoostType)
						.TimeLeftReactive
						.TakeUntilDisable(gameObject)
						.SampleAsTimer()
						.Subscribe(OnItemBoostTimeChanged)
						.AddTo(this);
				} else if (DefaultPopupIcon != null) {
					// With no equipped item, the off icon falls back to DefaultPopupIcon when one
					// is set.
					ImageBoostIcon.sprite = DefaultPopupIcon;
				}
			}
			SetupTextElements();
			RefreshLayoutOnNextUpdate();
		}
		/// <summary>
		/// Only LED decoration items replace the icons. Each sprite is set only when both the item
		/// sprite and the target image exist.
		/// </summary>
		protected void OnPrefabItemLoaded(RemoteDecorationItem Item) {
			if (Item != null && Item is RemoteLEDDecorationItem) {
				if (Item.IconOff != null && ImageBoostIcon != null) {
					ImageBoostIcon.sprite = (Item as RemoteLEDDecorationItem).IconOff;
				}
				if (Item.Icon != null && ImageBoostIconOn != null) {
					ImageBoostIconOn.sprite = (Item as RemoteLEDDecorationItem).Icon;
				}
			}
		}

		/// <summary>
		/// Layout is checked first. RefreshLayoutInternal queues a text refresh, so both refreshes
		/// still happen in the same frame.
		/// </summary>
		public virtual void Update() {
			if (QueueRefreshLayoutOnNextFrame) {
				QueueRefreshLayoutOnNextFrame = false;
				RefreshLayoutInternal();
			}
			if (QueueRefreshTextElementsOnNextFrame) {
				QueueRefreshTextElementsOnNextFrame = false;
				RefreshTextElementsInternal();
			}
		}
		protected void OnItemBoostCooldownChanged(double CooldownTimeLeft) {
			ItemBoostCoolDownTimeLeft = CooldownTimeLeft;
			var bIsCooldownActive = ItemBoostCoolDownTimeLeft > 0;
			// The XOR is true only when the cooldown starts or ends, which changes the visible
			// containers. Ordinary countdown ticks only update text.
			if (!IsItemBoostCoolDownTimeActive.HasValue || IsItemBoostCoolDownTimeActive.Value ^ bIsCooldownActive) {
				IsItemBoostCoolDownTimeActive = bIsCooldownActive;
				RefreshLayoutOnNextUpdate();
			} else {
				RefreshTextElementsOnNextUpdate();
			}
		}
		protected void OnItemBoostTimeChanged(double BoostTimeLeft) {
			ItemBoostTimeLeft = BoostTimeLeft;
			var bIsActive = ItemBoostTimeLeft > 0;
			if (!IsItemBoostActive.HasValue || IsItemBoostActive.Value ^ bIsActive) {
				IsItemBoostActive = bIsActive;
				RefreshLayoutOnNextUpdate();
			} else {
				RefreshTextElementsOnNextUpdate();
			}
		}
		protected void RefreshLayoutOnNextUpdate() {
			QueueRefreshLayoutOnNextFrame = true;
		}
		protected virtual void RefreshLayoutInternal() {
			if (!AllowFree && FreeCoolDownTimerTextContainer != null) {
				FreeCoolDownTimerTextContainer.gameObject.SetActive(false);
			}
			// All option containers are hidden first, so only the branch chosen below leaves its
			// containers visible.
			ToggleAdAvailableContainer(false);
			ToggleAdNotAvailableContainer(false);
			ToggleActivateWithGemsContainer(false);
			ToggleBoostLimitReachedContainer(false);
			ToggleActivateForFreeContainer(false);

			// Example: with 3000 s left, a reward of 1800 s and a maximum of 3600 s, 4800 exceeds
			// 3600. The limit-reached container is then shown and no activation option appears.
			var bIsBoostLimitReached = BoostState.TimeLeft() + RewardSeconds > BoostMaxTimeLimit;
			if (bIsBoostLimitReached) {
				ToggleBoostLimitReachedContainer(true);
			} else if (AllowFree && BoostState.FreeCoolDownTimeLeft.Value < 1) {
				if (AllowFreeAdsOnly) {
					CheckAdAvailableAndOnline();
				} else {
					ToggleActivateForFreeContainer(true);
				}
			} else if (CanUseGemsToActivate) {
				ToggleActivateWithGemsContainer(true);
				GemCostLabel.SetLocalText(GemCostToActivate.ToString());
			} else {
				CheckAdAvailableAndOnline();
			}

			// The Activate/Extend labels and the two timer texts switch only after the first boost
			// time value has been received.
			if (IsBoostActive != null) {
				ActivateButtonText.SetActive(!IsBoostActive.Value);
				ExtendButtonText.SetActive(IsBoostActive.Value);

				if (TextBoostTimer != null) {
					TextBoostTimer.gameObject.SetActiveOptimized(!IsBoostActive.Value);
				}
				if (TextBoostTimeLeft != null) {
					TextBoostTimeLeft.gameObject.SetActiveOptimized(IsBoostActive.Value);
				}
			}
			RefreshItemDecorationBoostLayout();
			RefreshTextElementsOnNextUpdate();
			RefreshPopupLayout();
		}
		/// <summary>
		/// The item panel shows Active only while the item timer runs and the main boost is active,
		/// otherwise Cooldown while the item cooldown runs, and otherwise Ready.
		/// </summary>
		protected virtual void RefreshItemDecorationBoostLayout() {
			if (IsBoostItemEquipped) {
				var bActive = false;
				var bOnCooldown = false;
				var bLocked = false;
				if (ItemBoostTimeLeft > 0 && BoostState.IsActive) {
					bActive = true;
				} else if (ItemBoostCoolDownTimeLeft > 0) {
					bOnCooldown = true;
				} else {
					bLocked = true;
				}
				if (ImageBoostIconOn != null) {
					// While the item timer runs but the main boost is off, the "on" icon loops six
					// 0.2 s fades followed by a 3 s pause, about 4.2 s per cycle.
					if (ItemBoostTimeLeft > 0 && !BoostState.IsActive) {
						if (!DOTween.IsTweening(LedBannerFlickerTweenId)) {
							ImageBoostIconOn.color = Color.white;
							ImageBoostIconOn.gameObject.SetActive(true);
							DOTween.Sequence().SetId(LedBannerFlickerTweenId).SetLoops(-1).Append(ImageBoostIconOn.DOFade(1, 0.2f)).Append(ImageBoostIconOn.DOFade(0.5f, 0.2f)).Append(ImageBoostIconOn.DOFade(1, 0.2f)).Append(ImageBoostIconOn.DOFade(0.5f, 0.2f)).Append(ImageBoostIconOn.DOFade(1, 0.2f)).Append(ImageBoostIconOn.DOFade(0, 0.2f)).AppendInterval(3).Play();
						}
					} else {
						ImageBoostIconOn.color = Color.white;
					}
				}

				ContainerItemBoostActive.SetActiveOptimized(bActive);
				ContainerItemBoostCoolDown.SetActiveOptimized(bOnCooldown);
				ContainerItemBoostReady.SetActiveOptimized(bLocked);
			} else {
				ContainerItemBoostActive.SetActiveOptimized(false);
				ContainerItemBoostCoolDown.SetActiveOptimized(false);
				ContainerItemBoostReady.SetActiveOptimized(false);
			}
		}
		protected void RefreshTextElementsOnNextUpdate() {
			QueueRefreshTextElementsOnNextFrame = true;
		}
		/// <summary>
		/// Builds the live texts. The multiplier is the base booster effect plus the item effect
		/// while the item timer runs, and the time shown is the longer of the boost and item
		/// timers.
		/// </summary>
		protected virtual void RefreshTextElementsInternal() {
			var BoosterSettings = CurrentLocationState.ActiveBoostWithMultiplyer(BoostState);
			double multiplierEffect = BoosterSettings.BoosterEffect;
			double secondsMax = 0;
			if (BoostTimeLeft > 0) {
				secondsMax = BoostTimeLeft;
				var FormatedTimeLeft = TimeSpan.FromSeconds(BoostTimeLeft).ToReadableHoursMaxString();
				TextBoostTimeLeft.SetLocalText(FormatedTimeLeft);
			}
			if (EquippedItemSetting != null) {
				if (ItemBoostTimeLeft > 0) {
					secondsMax = Math.Max(secondsMax, ItemBoostTimeLeft);
					multiplierEffect += EquippedItemSetting.BoostEffect;
					var itemFormatedTimeLeft = TimeSpan.FromSeconds(ItemBoostTimeLeft).ToReadableString(true);
					TextItemBoostTimeLeft.SetLocalText(itemFormatedTimeLeft);
				}

				if (ItemBoostCoolDownTimeLeft > 0) {
					var itemFormatedCooldownTimeLeft = TimeSpan.FromSeconds(ItemBoostCoolDownTimeLeft).ToReadableString(true);
					TextItemBoostCoolDownTimeLeft.SetLocalText(itemFormatedCooldownTimeLeft);
				}
			}
			if (multiplierEffect == 0) {
				multiplierEffect = BoosterSettings.BoosterEffect;
			}
			var textEffect = multiplierEffect;
			//adjust multiplier value only for production time (ex. change 0.5 to 2x)
			if (BoosterSettings.BoosterType == BoosterTypes.ProductionTime) {
				textEffect = Math.Round(1 / multiplierEffect);
			}
			TextActiveMultiplier.SetLocalText(textEffect + "x");

			var formatedTimeLeft = TimeSpan.FromSeconds(secondsMax).ToReadableHoursMaxString();
			TextActiveTimeLeft.SetLocalText(formatedTimeLeft);

			// MultiplierValue is cached by SetupTextElements. When the combined effect differs,
			// for example after the item timer ends, the static texts are rebuilt.
			if (MultiplierValue != null && MultiplierValue.Value != multiplierEffect) {
				// Multiplier changed. Might occur when item expired.
				SetupTextElements();
			}
		}
		/// <summary>
		/// Fills texts that change only when the multiplier changes: reward duration, multiplier
		/// labels and the "effect", "multiplier" and "time" dynamic parameters. It also caches the
		/// combined effect for the comparison in RefreshTextElementsInternal.
		/// </summary>
		protected void SetupTextElements() {
			var formatedSeconds = TimeSpan.FromSeconds(RewardSeconds).ToSingleUnit();
			TextBoostTimer.SetLocalText(formatedSeconds);

			var BoosterSettings = CurrentLocationState.ActiveBoostWithMultiplyer(BoostState);
			if (EquippedItemSetting != null) {
				if (ItemBoostTimeLeft > 0) {
					BoosterSettings.BoosterEffect += EquippedItemSetting.BoostEffect;
				}
			}
			MultiplierValue = BoosterSettings.BoosterEffect;
			double effect = BoosterSettings.BoosterEffect;
			//adjust multiplier value only for production time (ex. change 0.5 to 2x)
			if (BoosterSettings.BoosterType == BoosterTypes.ProductionTime) {
				effect = 1f / BoosterSettings.BoosterEffect;
			}
			var multiplier = effect + "x";
			TextBoostMultiplier.SetLocalText(multiplier);

			SetDynamicTextParameter("effect", effect.ToString());
			SetDynamicTextParameter("multiplier", BoosterSettings.ToReadable());
			SetDynamicTextParameter("time", formatedSeconds);

			if (IsBoostItemEquipped) {
				var itemFormatedSeconds = TimeSpan.FromSeconds(EquippedItemSetting.BoostTime).ToSingleUnit();
				TextItemBoostTime.SetLocalText(itemFormatedSeconds);

				var itemMultiplier = EquippedItemSetting.BoostEffect + "x";
				TextItemBoostMultiplier.SetLocalText(itemMultiplier);
			}

			RefreshDynamicTextElements();
		}
		protected void RefreshPopupLayout() {
			// Passing true includes inactive children, so layouts in containers that were just
			// toggled on are refreshed as well.
			var layoutAsChilds = GetComponentsInChildren<LayoutAsChild>(true);
			if (layoutAsChilds != null) {
				layoutAsChilds.ToList().ForEach(Item => { if (Item != null) { Item.Refresh(); } });
			}
		}
		protected virtual bool CheckAdAvailable() {
			return AdsManager.AdAvailable(AdPlacement, null, false);
		}
		/// <summary>
		/// An ad counts as watchable only when one is available and the device is online. If not,
		/// the gem option is shown when possible, and otherwise the not-available container. The
		/// result gates ShowRewardedVideo in OnActivateClicked.
		/// </summary>
		protected virtual bool CheckAdAvailableAndOnline() {
			var bIsInternetConnected = PlayerStateManager.IsConnectedToInternet;
			var bAvailable = CheckAdAvailable();
			var bCanWatchAd = bAvailable && bIsInternetConnected;
			ToggleAdAvailableContainer(bCanWatchAd);
			ToggleAdNotAvailableContainer(!bCanWatchAd && !CanUseGemsToActivate);
			ToggleActivateWithGemsContainer(!bCanWatchAd && CanUseGemsToActivate);
			RefreshPopupLayout();
			return bCanWatchAd;
		}
		protected void OnBoostTimeLeftChanged(double SecondsLeft) {
			BoostTimeLeft = SecondsLeft;
			var bCalculatedIsActive = SecondsLeft > 0;
			// Checks if state changed
			if (IsBoostActive == null || IsBoostActive.Value ^ bCalculatedIsActive) {
				RefreshLayoutOnNextUpdate();
			} else {
				RefreshTextElementsOnNextUpdate();
			}
			IsBoostActive = bCalculatedIsActive;
		}
		/// <summary>
		/// The cooldown text updates on every tick, while the container is toggled only when its
		/// visibility must change. When the cooldown reaches zero, the layout is queued again so
		/// the free option can appear.
		/// </summary>
		protected void OnFreeCoolDownTimerChanged(double SecondsLeft) {
			if (AllowFree) {
				if (FreeCoolDownTimerText != null) {
					FreeCoolDownTimerText.SetLocalText(TimeSpan.FromSeconds(SecondsLeft).ToReadableString(true));
				}
				if (FreeCoolDownTimerTextContainer != null) {
					var bIncoolDown = SecondsLeft > 0;
					if (bIncoolDown ^ FreeCoolDownTimerTextContainer.gameObject.activeSelf) {
						FreeCoolDownTimerTextContainer.gameObject.SetActive(bIncoolDown);
					}

				}
				if (SecondsLeft <= 0) {
					RefreshLayoutOnNextUpdate();
					RefreshPopupLayout();
				}
			}
		}
		public void OnActivateClicked() {
			if (CheckAdAvailableAndOnline()) {
				ShowRewardedVideo();
			}
		}
		protected virtual void ShowRewardedVideo() {
			AdsManager.ShowRewardedVideo(AdPlacement, RewardedVideoCallBack, RewardedVideoFail);
		}
		/// <summary>
		/// Runs after a successful ad. It starts the free cooldown, sends analytics, adds boost
		/// time, closes the popup and then calls GiveJar.
		/// </summary>
		protected virtual void RewardedVideoCallBack() {
			ResetFreeCoolDownTimer();
			PlayBoostActivationSound(ActivatedViaBoost.Ads);
			CurrentLocationState.AddBoostTime(BoostType);
			HidePopup();
			AdsManager.GiveJar();
		}
		protected virtual void RewardedVideoFail() {
			GameScene.ControllerSettings.PopupManager.ShowVideoError(true);
		}
		protected virtual void HidePopup() {
			ManualHide();
		}
		public void OnActivateFreeClicked() {
			ResetFreeCoolDownTimer();
			PlayBoostActivationSound(ActivatedViaBoost.Free);
			CurrentLocationState.AddBoostTime(BoostType);
			ManualHide();
		}
		/// <summary>
		/// If gems cannot be deducted, this popup closes and the need-more-gems popup opens.
		/// Closing that popup shows this one again, and accepting opens the purchase menu, which
		/// reopens this popup when it closes.
		/// </summary>
		public void ActivateWithGemsClick() {
			var GemCost = new Currency(GemCostToActivate);
			if (PlayerStateManager.DeductGems(GemCost)) {
				AnalyticsManager.SendEvent("Boost Activated Gems", new Dictionary<string, object> {
					{ "BoostType", BoostType.ToString() },
					{ "GemCost", GemCostToActivate }
				});
				PlayBoostActivationSound(ActivatedViaBoost.Gems);
				CurrentLocationState.AddBoostTime(BoostType);
				ManualHide();
			} else {
				ManualHide();
				GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup
				.ReleaseCallBack<NeedMoreGemsPopup>()
				.SetGeneralHideCallBack<NeedMoreGemsPopup>((BasePopup b) => { Show(false); })
				.SetAcceptCallBack<NeedMoreGemsPopup>((BasePopup b) => {
					GameScene.ToggleIAPMenu(() => { Show(false); });
				})
				.Show(true);
			}
		}
		protected void ResetFreeCoolDownTimer() {
			if (AllowFree) {
				// The cooldown is added to the remaining value rather than replacing it. With
				// AllowFreeCoolDownTime at its default of 0, nothing changes.
				BoostState.FreeCoolDownTimeLeft.Value += AllowFreeCoolDownTime;
			}
		}
		/// <summary>
		/// Shows the default drone when AllowDroneOnActivation is true, then sends the
		/// "&lt;BoostType&gt; Activated" analytics event tagged with the activation route.
		/// </summary>
		protected virtual void PlayBoostActivationSound(ActivatedViaBoost ActivatedVia) {
			if (AllowDroneOnActivation) {
				GameScene.ControllerSettings.DoopersController.ShowDefaultDrone();
			}
			AnalyticsManager.SendEvent(BoostType + " Activated", new Dictionary<string, object> { { "ActivatedVia", ActivatedVia.ToString() } });
		}
		protected void ToggleActivateForFreeContainer(bool Status) {
			ToggleContainer(ActivateForFreeContainers, Status);
		}
		protected void ToggleAdAvailableContainer(bool Status) {
			ToggleContainer(AdAvailableContainers, Status);
		}
		protected void ToggleAdNotAvailableContainer(bool Status) {
			ToggleContainer(AdNotAvailableContainers, Status);
		}
		protected void ToggleBoostLimitReachedContainer(bool Status) {
			ToggleContainer(BoostLimitReachedContainers, Status);
		}
		protected void ToggleActivateWithGemsContainer(bool Status) {
			ToggleContainer(ActivateWithGemsContainers, Status);
		}
		/// <summary>
		/// Null arrays and null entries are skipped, so unused container slots in the prefab are
		/// allowed.
		/// </summary>
		protected void ToggleContainer(GameObject[] Containers, bool Status) {
			if (Containers != null) {
				for (int a = 0; a < Containers.Length; a++) {
					if (Containers[a] != null) {
						Containers[a].gameObject.SetActive(Status);
					}
				}
			}
		}
		/// <summary>
		/// The popup closes whether or not an item boost was actually used.
		/// </summary>
		public void ActivateItemBoostClicked() {
			if (IsBoostItemEquipped && EquippedItemSetting != null) {
				ItemDecorationManager.Use(EquippedItemSetting, false);
			}
			ManualHide();
		}
	}
}
