using System;
using System.Collections.Generic;
using MelleVel.DataTypes;
using MelleVel.Location;
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements
{
	public class DefaultSettings
	{
		#region Settings
		
		#region Settings that will be sent to the server

		#region Gameplay
		[JsonProperty("localSaveInterval_v2")]
		public float mLocalSaveInterval { get; set; }

		[JsonIgnore]
		public float LocalSaveInterval
		{
			get
			{
				if( mLocalSaveInterval < 10f )
				{
					mLocalSaveInterval = 10f;
				}
				return mLocalSaveInterval;
			}
		}

		/// <summary>
		/// This is the raw value from the settings. It can never be less than 10 seconds!
		/// Use the properly wrapped cloud save interval that uses this in the code!
		/// </summary>
		[JsonProperty("cloudSaveInterval_v3")]
		protected float mCloudSaveInterval { get; set; }
		[JsonIgnore]
		public float CloudSaveInterval
		{
			get
			{
				if( mCloudSaveInterval < 10f )
				{
					mCloudSaveInterval = 10f;
				}
				return mCloudSaveInterval;
			}
		}
		[JsonProperty("dailyDoubleAvailableAfter")]
		public long DailyDoubleAvailableAfter { get; set; }
		[JsonProperty("harvestDivisor")]
		public string HarvestDivisor { get; set; }
		[JsonProperty("harvestPower")]
		public float HarvestPower { get; set; }
		[JsonProperty("harvestConstant")]
		public float HarvestConstant { get; set; }
		[JsonProperty("automatedIncomeSecondsMax")]
		public float? AutomatedIncomeSecondsMax { get; set; }
		[JsonProperty("minimumHarvestCoins")]
		public Currency MinimumHarvestCoins { get; set; }
		[JsonProperty("badgeNumberDeltaFromPn")]
		public int BadgeNumberDeltaFromPn { get; set; }
		[JsonProperty("levelUpGems")]
		public int mLevelUpGems { get; set; }
		[JsonIgnore]
		public int LevelUpGems
		{
			get
			{
				if (mLevelUpGems == 0)
				{
					mLevelUpGems = 14;
				}
				return mLevelUpGems;
			}
		}
		[JsonProperty( "weedShopGeneralIAPCard" )]
		public int WeedShopGeneralIAPCard {get;set;}
		[JsonProperty( "specialOfferCooldown" )]
		public int SpecialOfferCooldown { get; set; }
		[JsonProperty( "xpSwipeCount" )]
		public long XPSwipeCount { get; set; }
		[JsonProperty("xpSwipeChances")]
		public float XPSwipeChances { get; set; }
		[JsonProperty("xpAwardAmountMin")]
		public int XPAwardAmountMin { get; set; }
		[JsonProperty("xpAwardAmountMax")]
		public int XPAwardAmountMax { get; set; }
		[JsonProperty("harvestSwipeCount")]
		public int HarvestSwipeCount { get; set; }
		[JsonProperty( "duplicatePieceLimitMin" )]
		public int DuplicatePieceLimitMin { get; set; }
		[JsonProperty("duplicatePieceLimitMax")]
		public int DuplicatePieceLimitMax { get; set; }
		[JsonProperty( "duplicatePieceGemCount" )]
		public int DuplicatePieceGemCount { get; set; }
		[JsonProperty( "getJarCost" )]
		public int GetJarCost { get; set; }
		[JsonProperty( "getJarCount" )]
		public int GetJarCount { get; set; }
		[JsonProperty("goldenJarCost")]
		public int GoldenJarCount { get; set; }
		[JsonProperty( "jarDropFromHarvestChances" )]
		public float jarDropFromHarvestChances { get; set; }
		[JsonProperty( "tutorialWater" )]
		public int tutorialWater {get; set;}
		[JsonProperty( "tutorialCoins1" )]
		public long tutorialCoins1 { get; set; }
		[JsonProperty( "tutorialCoins2" )]
		public long tutorialCoins2 { get; set; }
		[JsonProperty( "tutorialCoins3" )]
		public long tutorialCoins3 { get; set; }
		[JsonProperty( "tutorialCoins4" )]
		public long tutorialCoins4 { get; set; }

		[JsonProperty("tutorialUpgradeLevelsForWateringPrompt")]
		public int tutorialUpgradeLevelsForWateringPrompt { get; set; }
		[JsonProperty( "tutorialNoWateringPromptAfterPlantLevel" )]
		public int tutorialNoWateringPromptAfterPlantLevel { get; set; }
		public Dictionary<string, object> GetTutorialElements()
		{
			return new Dictionary<string, object>()
			{
				{"tutorialWater", tutorialWater },
				{"tutorialCoins1", tutorialCoins1 },
				{"tutorialCoins2", tutorialCoins2 },
				{"tutorialCoins3", tutorialCoins3 },
				{"tutorialCoins4", tutorialCoins4 }
			};
		}
		[JsonProperty( "getJarFromCoinsCount" )]
		public int GetJarFromCoinsCount { get; set; }
		[JsonProperty( "jarDropFromCoinChances" )]
		public float jarDropFromCoinChances { get; set; }
		[JsonProperty( "jarDropFromAdView" )]
		public float jarDropFromAdView { get; set; }
		[JsonProperty( "jarsButtonShowAfterPlot" )]
		public int JarsButtonShowAfterPlot { get; set; }
		[JsonProperty( "jarsRewardGiveAfterPlot" )]
		public int JarsRewardGiveAfterPlot { get; set; }
		[JsonProperty( "jarStoreEnable" )]
		public bool JarStoreEnable {get;set;}
		[JsonProperty("jarsStoreEnableAfterPlot")]
		public int JarsStoreEnableAfterPlot { get; set; }
		[JsonProperty( "marketAvailableAfterPlot" )]
		public int MarketAvailableAfterPlot { get; set; }
		[JsonProperty("marketOpenIn")]
		public float MarketOpenIn { get; set; }
		[JsonProperty("ambientAudioVolume")]
		public float AmbientAudioVolume { get; set; }
		[JsonProperty( "showReturnAdBonus" )]
		public bool ShowReturnAdBonus { get; set; }
		[JsonProperty( "returnAdBonusMultiplier" )]
		public long ReturnAdBonusMultiplier { get; set; }
		[JsonProperty( "returnGemBonusMultiplier" )]
		public long ReturnGemBonusMultiplier { get; set; }
		[JsonProperty( "returnGemBonusValue" )]
		public long ReturnGemBonusPrice { get; set; }
		[JsonProperty("friendDroneMinWaitDelay")]
		public float FriendDroneMinWaitDelay { get; set; }
		[JsonProperty("friendDroneMaxWaitDelay")]
		public float FriendDroneMaxWaitDelay { get; set; }
		[JsonProperty("droneMinWaitDelay")]
		public float DroneMinWaitDelay { get; set; }
		[JsonProperty("droneMaxWaitDelay")]
		public float DroneMaxWaitDelay { get; set; }
		[JsonProperty("droneIncomeTimeMin")]
		public float DroneIncomeTimeMin { get; set; }
		[JsonProperty("droneIncomeTimeMax")]
		public float DroneIncomeTimeMax { get; set; }
		[JsonProperty("droneIncomeMin")]
		public float DroneIncomeMin { get; set; }
		[JsonProperty("dataSaveOnGotJar")]
		public int DataSaveOnGotJar { get; set; }
		[JsonProperty("tournamentWoodScore")]
		public int TournamentWoodGoalScore { get; set; }
		[JsonProperty("tournamentBronzeScore")]
		public int TournamentBronzeGoalScore { get; set; }
		[JsonProperty("tournamentSilverScore")]
		public int TournamentSilverGoalScore { get; set; }
		[JsonProperty("tournamentGoldScore")]
		public int TournamentGoldGoalScore { get; set; }
		[JsonProperty("tournamentNicknameMaxLen")]
		public int TournamentNicknameMaxLen { get; set; }
		[JsonProperty("tournamentLimitJoinTime")]
		public long TournamentLimitJoinTime { get; set; }
		[JsonProperty("settingsDownloadCooldown")]
		public int SettingsDownloadCooldown { get; set; }
		[JsonProperty("freeGemsMenu")]
		public bool FreeGemsInMenu { get; set; }
		[JsonProperty("freeGemsIAP")]
		public bool FreeGemsInIAP { get; set; }
		#endregion	//#region Gameplay

		#region Features

		#region Contactframework
		[JsonProperty("facebookPageUrl")]
		public string FacebookPageUrl { get; set; }
		[JsonProperty("twitterPageUrl")]
		public string TwitterPageUrl { get; set; }
		[JsonProperty("instagramPageUrl")]
		public string InstagramPageUrl { get; set; }
		[JsonProperty("plotsInUseForFacebook")]
		public int PlotsInUseForFacebook { get; set; }
		[JsonProperty("redditPageUrl")]
		public string RedditPageUrl { get; set; } 
		[JsonProperty("facebookLikeGemsReward")]
		public int FacebookLikeGemsReward { get; set; }
		[JsonProperty("twitterFollowGemsReward")]
		public int TwitterFollowGemsReward { get; set; }
		[JsonProperty("instagramFollowGemsReward")]
		public int InstagramFollowGemsReward { get; set; }
		[JsonProperty("achievementIconActive")]
		public bool AchievementIconActive { get; set; }
		[JsonProperty("itemDecorationIconActive")]
		public bool ItemDecorationIconActive { get; set; }
		[JsonProperty("merchandiseStoreActive")]
		public bool MerchandiseStoreActive { get; set; }
		[JsonProperty("merchandiseStoreUrl")]
		public string MerchandiseStoreUrl { get; set; }
		[JsonProperty("creditsUrl")]
		public string CreditsUrl { get; set; }
		[JsonProperty("rateGameiOSUrl")]
		public string RateGameiOSUrl { get; set; }
		[JsonProperty("rateGameAndroidUrl")]
		public string RateGameAndroidUrl { get; set; }
		[JsonProperty("rateGameBugsUrl")]
		public string RateGameBugsUrl { get; set; }
		[JsonProperty("rateGamePromptsLimit")]
		public int RateGamePromptsLimit { get; set; }
		[JsonProperty("rateGamePromptInterval")]
		public int RateGamePromptInterval { get; set; }
		[JsonProperty("rateGameAfterPlot")]
		public int RateGamePromptAfterPlot { get; set; }
		[JsonProperty("rateGamePromptIdleTime")]
		public int RateGamePromptIdleTime { get; set; }
		[JsonProperty("facebookGiftObjectID")]
		public string FacebookGiftObjectID { get; set; }
		[JsonProperty("supportEmail")]
		public string SupportEmail { get; set; }
		[JsonProperty( "dailyRewardDuration" )]
		protected long? mDailyRewardDuration { get; set; }

		[JsonIgnore]
		public long DailyRewardDuration
		{
			get
			{
				return mDailyRewardDuration ?? 86400L;
			}
		}
		[ JsonProperty( "dailyRewardCalenderCount" ) ]
		protected int? mDailyRewardCalenderCount { get; set; }

		[JsonIgnore]
		public int DailyRewardCalenderCount
		{
			get
			{
				return mDailyRewardCalenderCount ?? 30;
			}
		}

		[JsonProperty("freeGemsEnableMain")]
		public bool FreeGemsEnableMain { get; set; }
		[JsonProperty("freeGemsEnablePlot")]
		public int FreeGemsEnablePlot { get; set; }
		[JsonProperty("friendsSyncDelay")]
		protected int mFriendsSyncDelay { get; set; }

		[JsonIgnore]
		public int FriendsSyncDelay
		{
			get {
				return Math.Max( mFriendsSyncDelay, 30 );
			}
		}
		[JsonProperty("perFriendBonus")]
		protected float mPerFriendBonus { get; set; }

		/// <summary>
		/// Value that will be pushed as friend bonus per friend from the server
		/// Raw values less than 0.01 are raised to 0.01
		/// </summary>
		[JsonIgnore]
		public float PerFriendBonus
		{
			get
			{
				if (mPerFriendBonus < 0.01f)
				{
					mPerFriendBonus = 0.01f;
				}
				return mPerFriendBonus;
			}
		}

		[JsonProperty("enableLandingPage")]
		public bool EnableLandingPage { get; set; }
		[JsonProperty("landingPageURL")]
		public string LandingPageURL { get; set; }
		[JsonProperty("shareMessage")]
		public string ShareMessage { get; set; }
		#endregion	//#region Contactframework

		#region Hourly Events
		[JsonProperty("droneRewardExpireTime")]
		public float DroneRewardExpireTime { get; set; }
		[JsonProperty("eventReminderCoolDown")]
		protected long mEventReminderCoolDown { get; set; }
		/// <summary>
		/// Minimum value for event reminder cooldown is 3600 seconds
		/// </summary>
		[JsonIgnore]
		public long EventReminderCoolDown
		{
			get 
			{
				return Math.Max( 3600L, mEventReminderCoolDown );
			}
		}
		[JsonProperty( "autoShowSpecialOfferIdleTime" )]
		protected float mAutoShowSpecialOfferIdleTime { get; set; }
		[JsonIgnore]
		public float AutoShowSpecialOfferIdleTime
		{
			get
			{
				return Math.Max(1f, mAutoShowSpecialOfferIdleTime);
			}
		}
		[JsonProperty("autoEventTeaserIdleTime")]
		protected float mAutoEventTeaserIdleTime { get; set; }

		[JsonProperty("friendsSyncTimerDuration")]
		public float FriendsSyncTimerDuration { get; set; }
		[JsonIgnore]
		public float AutoEventTeaserIdleTime
		{
			get
			{
				return Math.Max( 2f, mAutoEventTeaserIdleTime );
			}
		}
		[JsonProperty("hideEventFriends")]
		public bool HideEventFriends { get; set; }
		#endregion	//#region Hourly Events

		[JsonProperty("subscriptionAppStoreURL")]
		protected string SubscriptionAppStoreURL { get; set; }
		[JsonProperty("subscriptionPlayStoreURL")]
		protected string SubscriptionPlayStoreURL { get; set; }
		[JsonIgnore]
		public string SubscriptionStoreURL
		{
			get
			{
				string url = null;
	#if UNITY_IOS
				url = SubscriptionAppStoreURL;
	#else
				url = SubscriptionPlayStoreURL;
	#endif
				return url;
			}
		}
		[JsonProperty("autoShowSubscription")]
		protected float mAutoShowSubscription { get; set; }
		[JsonIgnore]
		public float AutoShowSubscription
		{
			get
			{
				return Math.Max(1f, mAutoShowSubscription);
			}
		}
		#region Newsletter
		[JsonProperty("newsLetterSubscriptionReward")]
		public RewardType NewsletterSubscriptionReward { get; set; }
		[JsonProperty("newsLetterSubscriptionRewardValue")]
		public string NewsletterSubscriptionRewardValue { get; set; }
		[JsonProperty("newsLetterSubscriptionRewardLocation")]
		public string NewsletterSubscriptionRewardLocation { get; set; }

		[JsonProperty("newsLetterEnableMain")]
		public bool NewsletterEnableMain { get; set; }
		[JsonProperty("newsLetterURL")]
		public string NewsletterUrl { get; set; }
		#endregion	//#region Newsletter

		[JsonProperty("plotsInUseForAchievements")]
		public int PlotsInUseForAchievements { get; set; }
		[JsonProperty("plotsInUseForOfferWall")]
		public int PlotsInUseForOfferWall { get; set; }
		[JsonProperty("plotsInUseForItemDecoration")]
		public int PlotsInUseForItemDecoration { get; set; }
		[JsonProperty("growGoalSlotCooldownGemCost")]
		public int GrowGoalSlotCooldownGemCost { get; set; }
		[JsonProperty("growGoalCooldownVideoSeconds")]
		public int GrowGoalCooldownVideoSeconds { get; set; }
		#region New Plot Progression
		[JsonProperty("plotsInUseForGrowGoal")]
		public int PlotsInUseForGrowGoal { get; set; }
		[JsonProperty("plotsInUseForDailyRewards")]
		public int PlotsInUseForDailyRewards { get; set; }
		[JsonProperty("growGoalSkipCooldown")]
		public float GrowGoalSkipCooldown { get; set; }
		[JsonProperty("growGoalSlotCooldown")]
		public float GrowGoalSlotCooldown { get; set; }
		[JsonProperty("coinSwipeGrowGoalMinIncomeRate")]
		public float CoinSwipeGrowGoalMinIncomeRate { get; set; }
		[JsonProperty("destinationCashRewardMin")]
		public float DestinationEventCashRewardMinBalance { get; set; }
		#endregion	//#region New Plot Progression
		#region Special Offers V2 (Jun 2015
		[JsonProperty("cashGrowGoalMinTarget")]
		public double CashGrowGoalMinTarget { get; set; }
		[JsonProperty("minCoinsForIdleIncomeDoubleOffer")]
		public double MinCoinsForIdleIncomeDoubleOffer { get; set; }
		#endregion	//#region Special Offers V2 (Jun 2015
		#region New Boost Unlocks
		[JsonProperty("ledBoostHintMin")]
		public int LEDBoostHintMin { get; set; }
		[JsonProperty("ledBoostHintMax")]
		public int LEDBoostHintMax { get; set; }
		[JsonProperty("djBoostHintMin")]
		public int DJBoostHintMin { get; set; }
		[JsonProperty("djBoostHintMax")]
		public int DJBoostHintMax { get; set; }
		#endregion	//#region New Boost Unlocks

		#endregion	//#region Features

		#region Retention
		#region Sales
		[JsonProperty( "sale2xFirstPurchaseStartTime" )]
		public long Sale2xFirstPurchaseStartTime { get; set; }
		[JsonProperty( "sale2xFirstPurchaseDuration" )]
		public long Sale2xFirstPurchaseDuration { get; set; }
		[JsonProperty( "sale2xResetsAtMidnight" )]
		public bool Sale2xResetsAtMidnight { get; set; }
		#endregion	//#region Sales
		#endregion	//#region Retention

		#region Ads
		[JsonProperty("idleIncomeDialogCooldown")]
		public int IdleIncomeDialogCooldown { get; set; }

		#region Event sync
		[JsonProperty("maxTimeDeltaFromUpdate")]
		public float MaxTimeDeltaFromUpdate { get; set; }
		/// <summary>
		/// When the master timer is expired, we synchronize for new time and events.
		/// In this case, we check if time sync is complete or not. If this flag is on,
		/// we expect time sync to fail and drone events to get cancelled. When time
		/// sync fails, after this flag/ value is finished, we stop the master timer,
		/// cancel all events and retry the sync multiple times with exponential delay.
		/// 
		/// If time sync doesnot complete in this amount of time, we cancel all events
		/// and retry immediately.
		/// </summary>
		[JsonProperty("timeSyncTimeout")]
		public int TimeSyncTimeout { get; set; }
		#endregion	//#region Event sync
		#endregion Ads

		#region Native Ads
		[JsonProperty("nativeAdsEnabled")]
		public bool NativeAdsEnabled { get; set; }
		[JsonProperty("ironSourcePriority")]
		public int IronSourcePriority { get; set; }

		[JsonProperty("nativeAdsPriority")]
		public int NativeAdsPriority { get; set; }

		#endregion	//#region Native Ads
		#region App Onboard
		[JsonProperty("appOnboardEnabled")]
		public bool AppOnboardEnabled { get; set; }
		[JsonProperty("appOnboardPriority")]
		public int AppOnboardPriority { get; set; }

		[JsonProperty("appOnboardPerPlayerDailyLimit")]
		public int AppOnboardPerPlayerDailyLimit { get; set; }
		[JsonProperty("appOnboardLedBoostEnabled")]
		public bool AppOnboardLedBoostEnabled { get; set; }
		[JsonProperty("appOnboardDjBoostEnabled")]
		public bool AppOnboardDjBoostEnabled { get; set; }
		[JsonProperty("appOnboardMainFarmButtonEnabled")]
		public bool AppOnboardMainFarmButtonEnabled{ get; set; }
		[JsonProperty("plotsInUseForApponBoard")]
		public int PlotsInUseForApponBoard { get; set; }
		[JsonProperty("appOnboardBoostProfitMultiplier")]
		public float AppOnboardBoostProfitMultiplier { get; set; }
		[JsonProperty("appOnboardBoostTime")]
		public float AppOnboardBoostTime { get; set; }
		[JsonProperty("appOnboardBoostType")]
		public string AppOnboardBoostType { get; set; }
		[JsonProperty("minNoOfHarvestForApponBoard")]
		public int MinNoOfHarvestForApponBoard { get; set; }
		#endregion	//#region App Onboard

		#region Event Leaderboard
		[JsonProperty("enableEventLeaderboard")]
		public bool EnableEventLeaderboard { get; set; }
		#endregion	//#region Event Leaderboard


		#region Ads Guard
		[JsonProperty("adsGuardShow")]
		public bool mAdsGuardShow { get; set; }

		[JsonIgnore]
		public bool AdsGuardShow
		{
			get 
			{
				if( AdsGuardTime > 5 )
					return mAdsGuardShow;
				return false;
			}
		}

		[JsonProperty("adsGuardTime")]
		public float AdsGuardTime { get; set; }

		#endregion	//#region Ads Guard

		#region Merged into GameConfig
		[JsonProperty("hideFriendsButtonOnVersion")]
		public string HideFriendsButtonOnVersion { get; set; }
		[JsonProperty("freeCrateCardEnabled")]
		public bool FreeCrateCardEnabled { get; set; }
		[JsonProperty("freeCrateId")]
		public string FreeCrateId { get; set; }
		[JsonProperty("freeCrateCoolDownTime")]
		public int FreeCrateCoolDownTime { get; set; }
		[JsonProperty("freeCrateIndex")]
		public int FreeCrateIndex { get; set; }
		[JsonProperty("plotsInUseForFreeCrate")]
		public int PlotsInUseForFreeCrate { get; set; }
		[JsonProperty("minNoOfHarvestForEvent")]
		public int MinNoOfHarvestForEvent { get; set; }
		[JsonProperty("minNoOfHarvestForMaxWater")]
		public int MinNoOfHarvestForMaxWater { get; set; }
		[JsonProperty("maxOptionRevisedTutorial")]
		public string MaxOptionRevisedTutorial { get; set; }
		[JsonProperty("eventButtonRevisedTutorial")]
		public string EventButtonRevisedTutorial { get; set; }
		[JsonProperty("freeCrateNotificationEnabled")]
		public bool FreeCrateNotificationEnabled { get; set; }

		[JsonProperty("freeCrateStartVersion")]
		protected string mFreeCrateStartVersion { get; set; }
		[JsonIgnore]
		public string FreeCrateStartVersion
		{
			get
			{
				if (!string.IsNullOrEmpty(mFreeCrateStartVersion))
				{
					return mFreeCrateStartVersion;
				}
				return "2.0.3";
			}
		}
		[JsonProperty("extraTimeAllowedWithIn")]
		public long ExtraTimeAllowedWithIn { get; set; }
		[JsonProperty("redeemCodeIconActive")]
		public bool RedeemCodeIconActive { get; set; }
		[JsonProperty("startingPerSeedBonus")]
		public float? mStartingPerSeedBonus { get; set; }
		/// <summary>
		/// Every plant will apply this value as bonus of value from next plant. 
		/// Defaults to 1.02 when no value is set.
		/// </summary>
		[JsonIgnore]
		public float StartingPerSeedBonus
		{
			get
			{
				if( !mStartingPerSeedBonus.HasValue )
				{
					mStartingPerSeedBonus = 1.02f;
				}
				return mStartingPerSeedBonus.Value;
			}
		}
		#endregion	//#region Merged into GameConfig
		[JsonProperty("turntableBoostEnabled")]
		public bool TurntableBoostEnabled { get; set; }
		[JsonProperty("turntableBoostProfitMultiplier")]
		public float TurntableBoostProfitMultiplier { get; set; }
		[JsonProperty("turntableBoostType")]
		public string TurntableBoostType { get; set; }
		[JsonProperty("turntableBoostTime")]
		public float TurntableBoostTime { get; set; }
		[JsonProperty("turntableBoostMaxTime")]
		public float TurntableBoostMaxTime { get; set; }
		[JsonProperty("turntableBoostMaxTimeForceEnd")]
		public long TurntableBoostMaxTimeForceEnd { get; set; }
		[JsonProperty("turntableBoostTapSeconds")]
		public float TurntableBoostTapSeconds { get; set; }
		[JsonProperty("turntableBoostCooldown")]
		public long TurntableBoostCooldown { get; set; }
		[JsonProperty("turntableBoostAllowFree")]
		public bool TurntableBoostAllowFree { get; set; }
		[JsonProperty("turntableBoostWatchAds")]
		public bool TurntableBoostWatchAds { get; set; }
		[JsonProperty("turntableBoostTimeDecreaseMultiplier")]
		public float TurntableBoostTimeDecreaseMultiplier { get; set; }
		[JsonProperty("turntableBoostCoolDownSkipWithGemsEnable")]
		public bool TurntableBoostCoolDownSkipWithGemsEnable { get; set; }
		[JsonProperty("turntableBoostCoolDownSkipWithGemsCost")]
		public int TurntableBoostCoolDownSkipWithGemsCost { get; set; }
		[JsonProperty("harvestBonusCardTime")]
		public double HarvestBonusCardTime { get; set; }
		[JsonProperty("musicBoostType")]
		public string MusicBoostType { get; set; }
		[JsonProperty("musicBoostProfitMultiplier")]
		public float MusicBoostProfitMultiplier { get; set; }
		[JsonProperty("musicBoostGemCost")]
		public int MusicBoostGemCost { get; set; }
		[JsonProperty("musicBoostTime")]
		public float MusicBoostTime { get; set; }
		[JsonProperty("musicBoostMaxTime")]
		public long MusicBoostMaxTime { get; set; }
		[JsonProperty("musicBoostAllowFree")]
		public bool MusicBoostAllowFree { get; set; }
		[JsonProperty("musicBoostCooldown")]
		public long MusicBoostCooldown { get; set; }
		[JsonProperty("musicBoostWatchAds")]
		public bool MusicBoostWatchAds { get; set; }
		[JsonProperty("lightBoostType")]
		public string LightBoostType { get; set; }
		[JsonProperty("lightsBoostProfitMultiplier")]
		public float LightsBoostProfitMultiplier { get; set; }
		[JsonProperty("lightBoostTime")]
		public float LightBoostTime { get; set; }
		[JsonProperty("lightBoostMaxTime")]
		public long LightBoostMaxTime { get; set; }
		[JsonProperty("friendsBoostType")]
		public string FriendsBoostType { get; set; }
		[JsonProperty("friendsBoostTime")]
		public float FriendsBoostTime { get; set; }
		[JsonProperty("friendsPerBoostMultiplier")]
		public float FriendsPerBoostMultiplier { get; set; }
		[JsonProperty("supportPageUrl")]
		public string SupportPageUrl { get; set; }

		#region TOS
		[JsonProperty( "termsOfServicePageUrl" )]
		public string TermsOfServicePageUrl { get; set; }
		[JsonProperty( "privacyPolicyPageUrl" )]
		public string PrivacyPolicyPageUrl { get; set; }
		[JsonProperty( "termsVersion" )]
		protected string mTermsVersion { get; set; }
		[JsonIgnore]
		public DateTime TermsVersion
		{
			get
			{
				DateTime result = DateTime.MinValue;
				DateTime.TryParse( mTermsVersion, out result );
				return result;
			}
		}
		[JsonProperty( "termsDisabled" )]
		public bool TermsDisabled { get; set; }

		#endregion	//#region TOS

		[JsonProperty( "locationButtonEnableOn" )]
		public LocationUnlockTypes LocationButtonEnabledType { get; set; }
		[JsonProperty( "locationButtonEnableOnValue" )]
		protected int mLocationButtonEnabledOnValue { get; set; }
		[JsonIgnore]
		public int LocationButtonEnabledOnValue 
		{
			get 
			{
				if( mLocationButtonEnabledOnValue < 1 )
				{
					mLocationButtonEnabledOnValue = 1;
				}
				return mLocationButtonEnabledOnValue;
			}
		}

		#region Tutorial

		[JsonProperty("tutorialNotificationPermissionStatus")]
		public bool TutorialNotificationPermissionStatus { get; set; }
		[JsonProperty("tutorialStepNotificationPermission")]
		protected int? mTutorialStepNotificationPermission { get; set; }

		[JsonIgnore]
		public int TutorialStepNotificationPermission
		{
			get
			{
				if (mTutorialStepNotificationPermission.HasValue)
				{
					return mTutorialStepNotificationPermission.Value;
				}
				return 2;
			}
		}
		#endregion Tutorial

		#endregion	//#region Settings that will be sent to the server
	
		#endregion	//#region Settings

		#region Cloning
		/// <summary>
		/// Return a copy of this object.
		/// </summary>
		/// <returns>A Default Settings object with the same values as this one.</returns>
		public DefaultSettings Copy()
		{
			return (DefaultSettings)this.MemberwiseClone();
		}

		#endregion	//#region Cloning

		// This is going to show event cash reward milestone progression while it's true.
		[JsonProperty("showEventCashMilestones")]
		public bool mShowEventCashMilestones = true;
		
		[JsonIgnore]
		public bool ShowEventCashMilestones
		{
			get { return mShowEventCashMilestones; }
			set { mShowEventCashMilestones = value; }
		}

		[JsonProperty("eventRewardCollectPushNoteTime")]
		public long EventRewardCollectPushNoteTime { get; set; }

		[JsonProperty("showTimePlayedInGameStats")]
		public bool ShowTimePlayedInGameStats { get; set; }
	}
}
