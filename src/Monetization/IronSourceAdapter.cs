/*
 * Connects the IronSource SDK to the game's monetization layer for rewarded videos and the
 * offerwall. BindEvents attaches handlers to the SDK's static events, and OnDisable detaches the
 * same set. The SDK itself is started only from OnPlayerIDChanged, once the first non-empty player
 * ID arrives through the subscription made in Initialize. A rewarded show starts the
 * ProcessCallBackAsync coroutine, which waits until both the closed and the rewarded callbacks
 * have set their flags before calling OnAdSuccess; a show failure stops that coroutine and reports
 * failure instead. Offerwall credits above zero are passed on through
 * TriggerCompleteOfferCallBack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelleVel.Settings;
using MelleVel.State;
using UniRx;

namespace MelleVel.Monetization
{
	public class IronSourceAdapter : BaseMonetizationOfferAdapter
	{
		public const string iOSAppKey = "YOUR_IOS_APP_KEY";
		public const string AndroidAppKey = "YOUR_ANDROID_APP_KEY";

		/// <summary>
		/// Filled lazily by SupportedPlacements on its first read.
		/// </summary>
		protected List<AdPlacement> mSupportedPlacements;
		public override string ProviderName { get { return "IronSourceAdapter"; } }

		public string AppKey { get { return AndroidAppKey; } }
		public override List<AdPlacement> SupportedPlacements
		{
			get
			{
				// Built on the first read and reused afterwards; it holds the same seven
				// placements that NativeAdsAdapter lists.
				return mSupportedPlacements ?? (mSupportedPlacements = new List<AdPlacement>
				{
					AdPlacement.DailyDouble, AdPlacement.FriendsBoost, AdPlacement.Harvest, AdPlacement.LightsBoost,
					AdPlacement.MusicBoost, AdPlacement.TurntableBoost, AdPlacement.GrowGoalSkipCooldown
				});
			}
		}

		/// <summary>
		/// Read from the game settings on every access, so a settings change takes effect without
		/// rebinding.
		/// </summary>
		public override int Priority { get { return GameSettingsManager.Setting.Defaults.IronSourcePriority; } }
		protected override bool IsEnabled { get { return true; } }

		public override void BindEvents()
		{

			IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

			IronSourceEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
			IronSourceEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
			IronSourceEvents.onOfferwallShowFailedEvent += OfferwallShowFailedEvent;
			IronSourceEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
			IronSourceEvents.onGetOfferwallCreditsFailedEvent += GetOfferwallCreditsFailedEvent;
			IronSourceEvents.onOfferwallAvailableEvent += OfferwallAvailableEvent;

			// These two calls run after all handlers are attached. With client-side callbacks on,
			// the SDK reports offerwall credits to the app, and they arrive in
			// OfferwallAdCreditedEvent.
			IronSource.Agent.validateIntegration();
			IronSourceConfig.Instance.setClientSideCallbacks(true);
		}


		public override void Initialize()
		{
			// AddTo(this) disposes the subscription when this component is destroyed, so no player
			// IDs reach OnPlayerIDChanged after that.
			PlayerStateManager.PlayerID.Subscribe(OnPlayerIDChanged).AddTo(this);
		}
		
		public override void OnPaused()
		{
			// Forwards the app's pause state to the SDK; OnResumed sends the matching false.
			IronSource.Agent.onApplicationPause(true);
		}

		public override void OnResumed()
		{
			IronSource.Agent.onApplicationPause(false);
		}

		public override void OnDisable()
		{
			// Removes exactly the handlers BindEvents added. Calling BindEvents twice without
			// OnDisable in between would register each handler twice.
			IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;

			IronSourceEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
			IronSourceEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;
			IronSourceEvents.onOfferwallShowFailedEvent -= OfferwallShowFailedEvent;
			IronSourceEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
			IronSourceEvents.onGetOfferwallCreditsFailedEvent -= GetOfferwallCreditsFailedEvent;
			IronSourceEvents.onOfferwallAvailableEvent -= OfferwallAvailableEvent;
		}

		public void OnPlayerIDChanged(string playerID)
		{
			// The IsInitialized guard means init runs at most once, so a later change to another
			// non-empty ID never reaches setUserId. Null or empty IDs are ignored, so the SDK
			// never starts without a user ID.
			if (!IsInitialized && !string.IsNullOrEmpty(playerID))
			{
				// Consent and user ID are set before init, so the SDK starts with both already
				// known.
				RefreshConsent();
				IronSource.Agent.setUserId(playerID);
				IronSource.Agent.init(AppKey);
				IsInitialized = true;
			}
		}

		protected override bool AdAvailableInternal(AdPlacement Placement)
		{
            // The Placement argument is not used; availability comes only from the SDK's
            // rewarded-video state.
            return IronSource.Agent.isRewardedVideoAvailable();
		}

		protected override void ShowRewardedVideoInternal()
		{
			// Passes AdFor's string form to the SDK as the placement name.
			IronSource.Agent.showRewardedVideo(AdFor.ToString());
		}

		/// <summary>
		/// Both flags are reset when ProcessCallBackAsync starts and set by the closed and rewarded
		/// handlers.
		/// </summary>
		protected bool RewardedVideoAdRewardedEventCompleted;
		protected bool RewardedVideoAdClosedEventCompleted;

		protected override void ShowRewardedVideoBeforeShow()
		{
			// The coroutine is started by its string name, so the StopCoroutine calls that use the
			// same string can stop it.
			StartCoroutine("ProcessCallBackAsync");
		}

		protected override void ShowRewardedVideoInitialized()
		{
			StopCoroutine("ProcessCallBackAsync");
		}

//        flow: 1) ad closed 2) ad rewarded -> 3) OnAdSuccess
		protected IEnumerator ProcessCallBackAsync()
		{
			RewardedVideoAdRewardedEventCompleted = false;
			RewardedVideoAdClosedEventCompleted = false;
			// While the game reports paused, the coroutine yields one frame at a time before it
			// begins checking the flags.
			while (PlayerStateManager.IsPaused.Value)
			{
                yield return true;
            }

			// Example: the closed callback sets its flag, and the rewarded callback follows a
			// frame later; the loop exits then and OnAdSuccess runs once. If only the closed
			// callback ever arrives, the loop keeps yielding until the coroutine is stopped.
			while (RewardedVideoAdClosedEventCompleted == false || RewardedVideoAdRewardedEventCompleted == false)
			{
                yield return true;
            }

			// Always true here, because the loop above only exits once both flags are set.
			if (RewardedVideoAdClosedEventCompleted && RewardedVideoAdRewardedEventCompleted)
			{
				OnAdSuccess();
			}
		}

		/// <summary>
		/// Availability changes are not tracked; AdAvailableInternal asks the SDK on each check.
		/// </summary>
		protected void RewardedVideoAvailabilityChangedEvent(bool canShowAd)
		{
		}

		protected void RewardedVideoAdOpenedEvent()
		{
			OnAdStarted();
		}

		protected void RewardedVideoAdClosedEvent()
		{
			// The flag is set before OnAdClosed, so the waiting coroutine sees it on its next
			// frame.
			RewardedVideoAdClosedEventCompleted = true;
			OnAdClosed();
		}

		protected void RewardedVideoAdStartedEvent()
		{
		}

		protected void RewardedVideoAdEndedEvent()
		{
		}

		protected void RewardedVideoAdShowFailedEvent(IronSourceError error)
		{
			// The waiting coroutine is stopped first, so a late flag cannot trigger OnAdSuccess
			// after a failure. The handler then reports close and failure, and logs the SDK's
			// error codes and description to analytics.
			StopCoroutine("ProcessCallBackAsync");
			OnAdClosed();
			OnAdFailed();
			AnalyticsManager.SendEvent("IronSourceAdFailed", new Dictionary<string, object>()
			{
				{"code", error.getCode()},
				{"errorCode", error.getErrorCode()},
				{"description", error.getDescription()},
			});

		}

		protected void RewardedVideoAdRewardedEvent(IronSourcePlacement ssp)
		{
			// Only the flag matters; the placement argument is not read.
			RewardedVideoAdRewardedEventCompleted = true;
		}

		public override bool OfferWallAvailableInternal { 
			get
			{
				return IronSource.Agent.isOfferwallAvailable();
			}
		}

		public override void ShowOfferWallInternal()
		{
			IronSource.Agent.showOfferwall();
		}

		/// <summary>
		/// This offerwall handler and the others left empty below are bound in BindEvents but take
		/// no action.
		/// </summary>
		protected void GetOfferwallCreditsFailedEvent(IronSourceError obj)
		{
		}

		protected void OfferwallAvailableEvent(bool obj)
		{
		}

		protected void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
		{
			// Every credit event is logged with the SDK's dictionary as received, before the
			// credits are checked.
			AnalyticsManager.SendEvent("OfferWallRewarded",dict);
			
			
			if (dict != null && dict.ContainsKey("credits"))
			{
				// Example: a "credits" value of 25 or "25" converts to 25 and is passed on; 0 or a
				// negative count is only logged. A value that Convert.ToInt32 cannot parse throws
				// here.
				var credits = Convert.ToInt32(dict["credits"]);

				if (credits > 0)
				{
					TriggerCompleteOfferCallBack(credits);
				}
			}
		}

		protected void OfferwallShowFailedEvent(IronSourceError obj)
		{
		}

		protected void OfferwallOpenedEvent()
		{
		}

		protected void OfferwallClosedEvent()
		{
		}
		
		public void RefreshConsent()
		{
		    // Consent mirrors TermsAccepted at call time. OnPlayerIDChanged calls this before
		    // init, and it can be called again later to update the value.
		    IronSource.Agent.setConsent(PlayerStateManager.TermsAccepted);            
		}
	}
}
