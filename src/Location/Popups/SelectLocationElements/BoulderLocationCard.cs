/*
 * Card for a boulder location that chooses between an unlock, a visit and a cooldown boost state
 * once its skin has loaded. SetAvailability decides the state from the coming-soon, joined and
 * cooldown flags. A cooldown timer subscription updates the boost text and countdown, and re-runs
 * these checks when the time runs out. A click opens the unlock popup, travels to the boulder, or
 * offers a cooldown skip paid in gems, routing to the gem shop when gems are short.
 */
using System;
using UniRx;
using Zenject;
using MelleVel.Boulder;
using MelleVel.Boulder.Setting;
using MelleVel.Boulder.State;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Popups;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.Settings.Elements;
using UnityEngine;

using BoulderManager = MelleVel.Boulder.BoulderManager;

namespace MelleVel.Location.Popups.SelectLocationElements
{
	public class BoulderLocationCard : BaseRemoteLocationCard<BoulderSkin>
	{
		public				GameObject				TextUnlockButton;
		public				GameObject				TextVisitButton;
		public				GameObject				ContainerComingSoon;
		public				TMPro.TextMeshProUGUI	TextBoost;
		public				TMPro.TextMeshProUGUI	TextTimer;
		public				TMPro.TextMeshProUGUI	TextNotAvailable;

		protected 			IDisposable				TimerSubscriber;
		protected			AnalyticsManager		AnalyticsManager;
		protected			BoulderManager			BoulderManager;
		protected			GameScene				GameScene;

		[Inject]
		public void Construct(AnalyticsManager analyticsManager, BoulderManager boulderManager, GameScene gameScene)
		{
			AnalyticsManager		= analyticsManager;
			BoulderManager			= boulderManager;
			GameScene				= gameScene;
		}

		protected BoulderSetting	BoulderSetting			{ get{ return BaseSetting as BoulderSetting; }}
		protected override string	LocationID				{ get{ return BoulderSetting.LocationID;}}
		
		public void Setup(BoulderSetting boulderSetting)
		{
			base.Setup(boulderSetting);
		}
		
		protected override void Refresh()
		{
			TextTimer				.SetActiveOptimized(	false);
			SetTitle( BoulderSetting.Title);
			
			base.Refresh();
			
			// The loader stays visible only while the skin is missing and the boulder is not
			// marked as coming soon.
			ContainerLoader			.SetActiveOptimized(	!BoulderSetting.ComingSoon && !IsSkinLoaded);
			ContainerComingSoon		.SetActiveOptimized(	BoulderSetting.ComingSoon);
		}
		
		protected override void OnSkinLoaded(BoulderSkin Skin)
		{
			base.OnSkinLoaded(Skin);
			InitializeTimers();
		}
		
		protected void InitializeTimers()
		{
			TextTimer.SetActiveOptimized(false);
			TextNotAvailable.SetLocalText("[#Popups.SelectLocation.Button.NotAvailable.Visit]");
			// The previous timer subscription is disposed so that repeated calls keep only one.
			TimerSubscriber.SafeDispose();

			if (BoulderSetting.HasPlayerJoined &&
			    BoulderSetting.BoulderState.IsUnlockCoolDownTimeLeft)
			{
				// Made only for joined boulders still on cooldown; the subscription ends when the
				// GameObject is disabled.
				TimerSubscriber = BoulderSetting.BoulderState.UnlockCoolDownTimeLeft.TakeUntilDisable(gameObject).Subscribe(OnUnlockTimeChanged).AddTo(this);
			}
			RefreshAvailabilityContainers();
		}
		
		protected void OnUnlockTimeChanged(double TimeLeft)
		{
			// Example: 3725 seconds is 1 hour, 2 minutes and 5 seconds, shown as readable text.
			TimeSpan TimeSpan = System.TimeSpan.FromSeconds(TimeLeft);
			
			if (TimeSpan.TotalSeconds > 0)
			{
				TextBoost.SetLocalText(CoolDownButtonText);
				TextTimer.SetLocalText( TimeSpan.ToReadableString(true));
				TextTimer.SetActiveOptimized(true);
			}
			else
			{
				TextTimer.SetActiveOptimized(false);
				// At zero, the timers are re-evaluated and availability is refreshed, which moves
				// the card out of the boost state.
				InitializeTimers();
			}
		}
		
		protected override void SetAvailability(bool Availability)
		{
			// No container is shown until the skin has loaded.
			if ( !IsSkinLoaded)
			{
				ContainerAvailable		.SetActiveOptimized(	false);
				ContainerNotAvailable	.SetActiveOptimized(	false);
				ContainerComingSoon.SetActiveOptimized(false);
				return;
			}

			if ( BoulderSetting.ComingSoon)
			{
				ContainerAvailable.SetActiveOptimized(false);
				ContainerNotAvailable.SetActiveOptimized(false);
				ContainerComingSoon.SetActiveOptimized(true);
				return;
			}
			
			bool HasPlayerJoinedEvent = BoulderSetting.HasPlayerJoined;
			// Not joined shows the unlock label; joined with no cooldown shows the visit label;
			// joined during a cooldown shows the boost label.
			bool CanUnlockEvent = BoulderSetting.HasPlayerJoined && !BoulderSetting.BoulderState.IsUnlockCoolDownTimeLeft;
			
			TextUnlockButton.SetActiveOptimized( !HasPlayerJoinedEvent);
			TextVisitButton.SetActiveOptimized(	 HasPlayerJoinedEvent && CanUnlockEvent);
			TextBoost.SetActiveOptimized( HasPlayerJoinedEvent && !CanUnlockEvent);
			
			ContainerComingSoon		.SetActiveOptimized(	false);
			
			base.SetAvailability(Availability);

			if ( CanUnlockEvent)
			{
				// A flag on the boulder state makes the unlock animation play only once, after a
				// 0.2 second delay.
				if ( !BoulderSetting.BoulderState.UnlockAnimationPlayed)
				{
					GameScene.Wait(() =>
					{
						PlotMultiplierAnimationComponent.Show(transform.position);
					}, 0.2f);
					BoulderSetting.BoulderState.UnlockAnimationPlayed = true;
				}
			}
		}
		
		public override void OnClicked()
		{
			if ( IsSkinLoaded)
			{
				if (BoulderSetting.HasPlayerJoined)
				{
					if (BoulderSetting.BoulderState.IsUnlockCoolDownTimeLeft)
					{
						BoulderCoolDownState cooldownState = BoulderSetting.BoulderState.CoolDownState;
						// Gems are checked before confirming and deducted again on accept, so the
						// skip applies only when that deduction succeeds.
						if (PlayerStateManager.HasGems(cooldownState.SkipGemPrice))
						{
							GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup.SetAcceptCallBack(() =>
							{
								if (PlayerStateManager.DeductGems(cooldownState.SkipGemPrice))
								{
									PlotMultiplierAnimationComponent.Show(transform.position);
									// Passes the skippable time to BoulderManager, then reports
									// the skip to analytics.
									BoulderManager.OnAddSeconds(BoulderSetting, cooldownState.TimeSkippable);
									AnalyticsManager.OnBoulderUnlockTimeSkip(cooldownState);
								}
							})
								.Show(CoolDownSkipConfirmation, cooldownState.SkipGemPrice, CurrencyTypes.Gem);
						}
						else
						{
							SelectLocationPopup ParentPopup = GameScene.ControllerSettings.PopupManager.SelectLocationPopup;
							GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup
								.ReleaseCallBack<NeedMoreGemsPopup>()
								.SetAcceptCallBack<NeedMoreGemsPopup>(b =>
								{
									// The select-location popup is hidden while the purchase menu
									// is open, and the menu's callback shows it again.
									ParentPopup.ManualHide();
	
									GameScene.ToggleIAPMenu(() =>
									{
										ParentPopup.Show(false, null);
									});
								})
								.Show(true, null);
						}
					}
					else
					{
						BoulderManager.TravelTo(BoulderSetting);
					}
				}
				else
				{
					// Not joined yet, so the unlock popup opens instead of travel.
					BoulderManager.ShowBoulderUnlockPopup(BoulderSetting, true);
				}
			}
		}

		protected LocalizedTextParameters	CoolDownButtonText
		{
			get
			{
				LocalizedTextParameters Parameters = new LocalizedTextParameters();
				Parameters.SetText("[#Popups.SelectLocation.Button.Available.Boost]");
				// Fills the time, gem icon and gem price placeholders of the boost label from the
				// current cooldown state.
				Parameters.SetParameters(new System.Collections.Generic.Dictionary<string, string>() {
					{ "time", BoulderSetting.BoulderState.CoolDownState.TimeSkippableSpan.ToReadableHoursMaxString() },
					{ "icon", "<sprite name=gems>"},
					{ "gems", BoulderSetting.BoulderState.CoolDownState.SkipGemPrice.ToString() }
				});

				return Parameters;
			}
		}
		
		protected LocalizedTextParameters	CoolDownSkipConfirmation
		{
			get
			{
				LocalizedTextParameters Parameters = new LocalizedTextParameters();
				Parameters.SetText("[#Popups.SelectLocation.Button.Available.Confirmation]");
				Parameters.SetParameters(new System.Collections.Generic.Dictionary<string, string>() {
					{ "time", BoulderSetting.BoulderState.CoolDownState.TimeSkippableSpan.ToReadableHoursMaxString() }
				});

				return Parameters;
			}
		}
	}
}
