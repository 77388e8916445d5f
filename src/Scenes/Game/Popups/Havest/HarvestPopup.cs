/*
 * Runs the harvest popup. When enabled, it shows the equipped ride's icon unless the player is
 * visiting, builds the cash summary text, and subscribes to the location's MarketOpenIn countdown.
 * Each countdown value updates the timer text. When availability flips, the layout is rebuilt:
 * harvest type and price are chosen from the location's harvest setting and the matching
 * containers are toggled. The click handlers for ad, gem and plain harvest all end in the harvest
 * controller after the popup hides. OnEnable uses the injected managers, so Construct has to have
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Elements;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.Monetization;
using MelleVel.Notification;
using MelleVel.Persisting;
using MelleVel.Scenes.Prestige;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.Base;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.Havest
{
    public class HarvestPopup : BasePopup
    {
        /// <summary>
        /// Receives the cash breakdown text built in CalculateValues.
        /// </summary>
        public TMPro.TextMeshProUGUI AccumulatedSeeds;

        public GameObject ContainerTimer;
        public GameObject ContainerPushNotification;
        public GameObject ContainerFree;
        public GameObject ContainerGems;
        public GameObject ContainerCoins;
        public GameObject ContainerAdAvailable;
        public GameObject ContainerAdNotAvailable;
        public TMPro.TextMeshProUGUI MarketOpenInText;
        public TMPro.TextMeshProUGUI GemHarvestGemCostText;
        public TMPro.TextMeshProUGUI MininumHarvestCoinsText;
        public Button MinimumHarvestCoinsButton;
        
        protected LocalizedText[] mTextElements;
        protected Image mImageBoostIcon;
        
        protected LocationHarvestSetting CurrentHarvestSetting;
        protected HarvestTypes HarvestType;
        protected Currency HarvestPrice;
        /// <summary>
        /// Captured from the boost image the first time a ride icon replaces it, and restored in
        /// OnEnable when no ride is equipped.
        /// </summary>
        protected Sprite DefaultPopupIcon;
        /// <summary>
        /// Set once the cash.many parameter has been pushed into every text element, so that
        /// parameter is resolved only on the first enable.
        /// </summary>
        protected bool ResolvedTextCompleted = false;
        /// <summary>
        /// Null until the first countdown value arrives; OnMarketOpenInChanged compares against it
        /// so the layout is rebuilt only when availability changes.
        /// </summary>
        protected bool? WasHarvestAvailable;
        
        protected ItemDecorationManager ItemDecorationManager;
        protected GameSettingsManager GameSettingsManager;
        protected NotificationManager NotificationManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected LocationManager LocationManager;
        protected AdsManager AdsManager;
        protected GameScene GameScene;

        public override InventoryFlag HasInventory {
            get { return InventoryFlag.All; }
        }
        
        public AdPlacement AdPlacement {
            get { return AdPlacement.Harvest; }
        }

        public LocalizedText[] TextElements
        {
            get
            {
				if (mTextElements == null)
				{
					// Includes inactive children and is cached on first access, so LocalizedText
					// components added later are not picked up.
					mTextElements = GetComponentsInChildren<LocalizedText>(true);
				}
				return mTextElements;
			}
		}

        public Image ImageBoostIcon
        {
            get
            {
				if(mImageBoostIcon == null)
				{
					// Takes the first skinned sprite named "Harvest-Car-Icon", including inactive
					// ones. A null result is not cached, so the search repeats on the next access.
					mImageBoostIcon = GetComponentsInChildren<SkinnedGameSprite>(true)
						.Where(x=> x.SpriteName == "Harvest-Car-Icon")
						.Select(x=> x.GetComponent<Image>())
						.FirstOrDefault();
				}
				return mImageBoostIcon;
			}
		}

		protected bool ShowPushNotification
		{
			get
			{
                float marketOpenInSeconds = PlayerStateManager.State.MarketOpenIn.Value;
                
                bool registered = NotificationManager.RegisteredForNotifications;
				bool subscribed = NotificationManager.SubscribedForNotifications;
				// True only when the market is more than one second away and notifications are not
				// both registered and subscribed. For example, 30 seconds left, registered but not
				// subscribed, gives true.
				if (marketOpenInSeconds > 1f)
				{
					if (!registered || !subscribed) return true;
				}
				return false;
			}
		}


        public void RefreshHarvestAvailableLayout()
        {
			CurrentHarvestSetting = this.PlayerStateManager.CurrentLocationState.HarvestSetting;

			// Harvest is available once MarketOpenIn reaches the setting's Timer. For example,
			// with Timer 60 and MarketOpenIn 45 it is not available, so the timed type and price
			// below apply.
			bool isHarvestAvailable = (this.PlayerStateManager.CurrentLocationState.MarketOpenIn.Value >= CurrentHarvestSetting.Timer);
				
			HarvestType = CurrentHarvestSetting.HarvestType;
			HarvestPrice = CurrentHarvestSetting.HarvestPrice;
				
			if (!isHarvestAvailable)
			{
				HarvestType = CurrentHarvestSetting.TimedHarvestType;
				HarvestPrice = CurrentHarvestSetting.TimedHarvestPrice;
			}
				
			var price = HarvestPrice.ToString(true);
			
			ContainerTimer.SetActiveOptimized(!isHarvestAvailable);
			ContainerPushNotification.SetActiveOptimized(!isHarvestAvailable && ShowPushNotification);
			ContainerFree.SetActiveOptimized(HarvestType == HarvestTypes.Free);
			ContainerGems.SetActiveOptimized(HarvestType == HarvestTypes.Gems);
			ContainerCoins.SetActiveOptimized(HarvestType == HarvestTypes.Coins);
			// The ad containers depend on HarvestType, so this call must follow the type selection
			// above.
			CheckAdAvailableAndOnline();
			
			if (HarvestType == HarvestTypes.Gems)
			{
				GemHarvestGemCostText.SetLocalText(price);
			}
			else if(HarvestType == HarvestTypes.Coins)
			{
				MininumHarvestCoinsText.SetLocalText(price);
				// The button is enabled only when location money covers the price; this is
				// evaluated on each layout refresh.
				MinimumHarvestCoinsButton.ChangeStatus(PlayerStateManager.CurrentLocationState.Money.Value >= HarvestPrice);
			}
					
			// Runs after the containers are toggled so the fitters measure the final set of
			// visible children.
			RefreshContentFitters();
        }

		public void OnEnable()
		{
			if (!LocationManager.IsVisiting)
			{
				ItemDecorationSetting ride = ItemDecorationManager.GetEquippedItemSetting(ItemDecorationType.Ride);

				if (ride != null)
				{
					// The subscription ends when the popup is disabled; each enable subscribes
					// again.
					ride.SkinBundle.Skin.TakeUntilDisable(this.gameObject).Subscribe(OnPrefabItemLoaded)
						.AddTo(this);
				}
				else if (DefaultPopupIcon != null)
				{
					this.ImageBoostIcon.sprite = DefaultPopupIcon;
				}
			}
			RefreshHarvestAvailableLayout();
			PlayerStateManager.CurrentLocationState.MarketOpenIn.TakeUntilDisable(this.gameObject).Subscribe(OnMarketOpenInChanged).AddTo(this);
			// Harvest type and price are already resolved by the refresh above; the summary itself
			// comes from the season cash calculation.
			CalculateValues();
			
			SetupTextElements();
		}

        private void CalculateValues()
        {
	        var info = PlayerStateManager.CalculateCashFromCurrentSeason(PlayerStateManager.CurrentLocationState);
	        // The bonus is a fraction. For example, 0.25 yields the "bonus" parameter "25" because
	        // it is multiplied by 100 and formatted with no decimals.
	        var hasBonus = info.Bonus > 0;
	        var textNameParts = new List<string>();
	        var textValues = new Dictionary<string, string>{
		        { "originalCash", info.OriginalCash.ToString(true) },
		        { "bonus", (info.Bonus * 100.0).ToString("n0") },
		        { "bonusCash", info.BonusCash.ToString(true) },
		        { "totalCash", info.Cash.ToString(true) },
	        };

	        if (hasBonus)
	        {
		        textNameParts.Add("[#Popups.Harvest.Bonus.OriginalCash]");
		        textNameParts.Add("[#Popups.Harvest.Bonus.BonusPercentage]");
		        textNameParts.Add("[#Popups.Harvest.Bonus.TotalCash]");   
	        }
	        else
	        {
		        textNameParts.Add("[#Popups.Harvest.NoBonus.Text_v2]");
	        }
	        // The chosen localization keys are joined with CRLF into one text, and the
	        // placeholders are filled from textValues.
	        AccumulatedSeeds.SetLocalText(new LocalizedTextParameters().SetText(string.Join("\r\n", textNameParts.ToArray())).SetParameters(textValues));
        }

		protected void OnPrefabItemLoaded(RemoteDecorationItem Item)
		{
			// Only ride items replace the icon; other decoration items leave the current sprite.
			if (Item != null && Item is RemoteRideDecorationItem && ImageBoostIcon != null)
			{
				// Stores the original sprite only before the first override, so later loads cannot
				// overwrite it with a ride icon.
				if (DefaultPopupIcon == null)
				{
					DefaultPopupIcon = this.ImageBoostIcon.sprite;
				}
				if (Item != null && Item.Icon != null)
				{
					var rideElement = (Item as RemoteRideDecorationItem);
					ImageBoostIcon.sprite = rideElement.PopupIcon;
					ImageBoostIcon.preserveAspect = true;
				}
			}
		}

		protected void SetupTextElements()
		{
			if (!ResolvedTextCompleted)
			{
				var cashManyName = this.GameSettingsManager.CurrentLocationSettings.CashManyName;
				foreach (var textElement in this.TextElements)
				{
					textElement.SetParameter("cash.many", cashManyName);
				}
				ResolvedTextCompleted = true;
			}
		}
		
		/// <summary>
		/// Returns false for any non-ad harvest type; in that case both ad containers are hidden.
		/// </summary>
		protected bool CheckAdAvailableAndOnline()
		{
			var isAdHarvest = HarvestType == HarvestTypes.Ads;
			var adAvailable = false;

			if (isAdHarvest)
			{
				adAvailable = AdsManager.AdAvailable(AdPlacement, null, false);
			}

			ContainerAdAvailable.SetActiveOptimized(isAdHarvest && adAvailable);
			ContainerAdNotAvailable.SetActiveOptimized(isAdHarvest && !adAvailable);
			

			return adAvailable;
		}

		protected void OnMarketOpenInChanged(float secondsLeft)
		{
			var timer = PlayerStateManager.CurrentLocationState.HarvestSetting.Timer;
			var isHarvestAvailable = (secondsLeft >= timer);

			if (!isHarvestAvailable)
			{
				// Shows the time until Timer is reached, clamped at zero and rounded to whole
				// seconds. For example, Timer 60 with 45.4 seconds gives 14.6, which shows as 15
				// seconds.
				MarketOpenInText.SetLocalText(TimeSpan.FromSeconds(Mathf.RoundToInt(Mathf.Max(0, timer - secondsLeft))).ToReadableString(true));
            }

            // The first value always triggers a refresh; after that only a change in availability
            // does.
            if (!WasHarvestAvailable.HasValue || (WasHarvestAvailable.HasValue && WasHarvestAvailable.Value != isHarvestAvailable))
            {
	            WasHarvestAvailable = isHarvestAvailable;
	            RefreshHarvestAvailableLayout();
            }
        }

        public void HarvestByAds_Clicked()
        {
	        // Availability is checked again at click time, which also updates the ad containers.
	        if (CheckAdAvailableAndOnline()) 
	        {
		        AdsManager.ShowRewardedVideo(AdPlacement, AdSuccessCallBack, AdFailedCallBack);
	        }
        }
        
        /// <summary>
        /// On a rewarded view, the jar is granted and the same harvest path as a free harvest runs.
        /// </summary>
        protected void AdSuccessCallBack() {
	        AdsManager.GiveJar();
	        Harvest_Clicked();
        }
        
        protected void AdFailedCallBack() {
	        GameScene.ControllerSettings.PopupManager.ShowVideoError(true);
        }

		public void Harvest_Clicked()
		{
			ManualHide();
			GameScene.ControllerSettings.HarvestController.Harvest_Clicked();
		}

		public void Gem_Harvest_Clicked()
		{
			// Ignores the click unless the current harvest type is gems.
			if (HarvestType != HarvestTypes.Gems) return;

			if (PlayerStateManager.HasGems(HarvestPrice))
			{
				// The pending gem cost is set before the harvest controller is called; the
				// analytics event is sent afterwards.
				this.PlayerStateManager.PendingHarvestGems = HarvestPrice;
				Harvest_Clicked();
				AnalyticsManager.SendEvent("Harvest With Gems", new Dictionary<string, object> {{ "GemCost", HarvestPrice }});
				return;
			}
			else
			{
				// Without enough gems, this popup hides and the need-more-gems popup opens.
				// Closing that popup shows the harvest popup again. Accepting it opens the IAP
				// menu, and the harvest popup returns when that menu closes.
				ManualHide();
				this.GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup
					.ReleaseCallBack<Game.Popups.NeedMoreGems.NeedMoreGemsPopup>().SetGeneralHideCallBack<Game.Popups.NeedMoreGems.NeedMoreGemsPopup>(b =>
					{
						this.Show(false, null);
							})
					.SetAcceptCallBack<Game.Popups.NeedMoreGems.NeedMoreGemsPopup>(b =>
					{
						AutoHide();
						this.GameScene.ToggleIAPMenu(() =>
						{
							this.Show(false, null);
						}, null);
					}).Show(true, null);
				return;
			}
		}

		public void PN_Notify_Clicked()
		{
			// Hides first, then registers and turns on the notification subscription.
			ManualHide();
			NotificationManager.RegisterForNotifications();
			NotificationManager.SetSubscription(true);
		}
		
		protected void RefreshContentFitters() {
			// Child fitters come after their parents in the component list, so reversing it lays
			// out inner fitters before outer ones.
			GetComponentsInChildren<UnityEngine.UI.ContentSizeFitter>(true).Reverse().ToList().ForEach(Element => {
				Element.SetLayoutVertical();
			});
		}
        
        /// <summary>
        /// Called by Zenject with the dependencies used throughout the popup.
        /// </summary>
        [Inject]
        public void Construct(ItemDecorationManager itemDecorationManager, GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager
	        , NotificationManager notificationManager, MelleVel.Location.LocationManager locationManager ,AdsManager adsManager, GameScene gameScene) {
			GameScene = gameScene;
			PlayerStateManager = playerStateManager;
			AdsManager = adsManager;
			AnalyticsManager = analyticsManager;
			NotificationManager = notificationManager;
			GameSettingsManager = gameSettingsManager;
			ItemDecorationManager = itemDecorationManager;
			LocationManager = locationManager;
		}
    }
}
