/*
 * Holds the popups the game scene can show and adds the game-specific rules for opening them.
 * Popups wired in the scene are plain fields, while the rest are properties that fetch them on
 * demand through the base class's GetDynamicPopup. The boulder, event and album getters instead
 * find or build one instance per setting ID from that setting's skin prefab. The show and hide
 * overrides switch the game interface while a popup is up and restore it afterwards, sharing one
 * cached interface type. Zenject calls Construct to supply the managers, and OnEnable starts a
 * loop that keeps offering the rate-game prompt.
 */
using MelleVel.Persisting;

namespace MelleVel.Scenes.Game.Popups
{
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using Zenject;
	using Base;
	using MelleVel.Base;
	using MelleVel.Utils;

	using System.Collections;
	using Assets;
	using Scenes.Game.Popups.AdviewJar;
	using Scenes.Game.Popups.RainMultiplier;
	using MelleVel.Settings;
	using Settings.Elements;
	using ItemDecoration.Elements;
	using ItemDecoration.Popups;
	using State;
    using GameTime;
	using System.Linq;
	using Achievement.Popups;
	using Scenes.Game.Popups.AdminGift;
	using Scenes.Game.Popups.BriefcaseOpen;
	using Scenes.Game.Popups.CloudConflict;
	using Scenes.Game.Popups.CommunityCodes;
	using Scenes.Game.Popups.CrateOpen;
	using Scenes.Game.Popups.CropCollection;
	using Scenes.Game.Popups.CropInfo;
	using Scenes.Game.Popups.CurrencyConfirmation;
	using Scenes.Game.Popups.DailyReward;
	using Scenes.Game.Popups.EventReminder;
	using Scenes.Game.Popups.FacebookConnect;
	using Scenes.Game.Popups.FriendsLeaderboardUI;
	using Scenes.Game.Popups.GameStats;
	using Scenes.Game.Popups.Havest;
	using Scenes.Game.Popups.IdleIncome;
	using Scenes.Game.Popups.News;
	using Scenes.Game.Popups.NewsLetter;
	using Scenes.Game.Popups.RateGame;
	using Scenes.Game.Popups.SeedDescription;
	using Scenes.Game.Popups.StorePitch;
	using Scenes.Game.Popups.UnpaidSalaries;
	using Scenes.Game.Popups.BusinessSelection;
	using Scenes.Game.Popups.CashUpgradeWarning;
	using Scenes.Game.Popups.CashWarning;
	using Scenes.Game.Popups.ChangeLanguage;
	using Scenes.Game.Popups.DestinationEvent;
	using Scenes.Game.Popups.GoalTournament;
	using Scenes.Game.Popups.GrowGoal;
	using Scenes.Game.Popups.MustBeOnline;
	using Scenes.Game.Popups.NeedMoreGems;
	using Scenes.Game.Popups.NicknamePrompt;
	using Scenes.Game.Popups.Metacurrency;
	using Scenes.Game.Popups.NotificationPermission;
	using Scenes.Game.Popups.QuitGame;
	using Scenes.Game.Popups.ScreenshotShare;
	using Scenes.Game.Popups.SkipTutorial;
	using Scenes.Game.Popups.SpecialOffer;
	using Scenes.Game.Popups.StrainUpgrade;
	using Scenes.Game.Popups.SunMultiplier;
	using Scenes.Game.Popups.TurntableComplete;
	using Scenes.Game.Popups.TurntableMultiplier;
	using Scenes.Game.Popups.VideoError;
	using Scenes.Game.Popups.Welcome;
	using Scenes.Game.Popups.MusicComplete;
	using Newtonsoft.Json;
	using MelleVel.Location;
	using Location.Popups;
	using PlotMultiplier;
	using Boulder;
	using MelleVel.DestinationEvent;
	using AppOnboardMultiplier;
	using Album.Popups;
	using Subscription;
	using Subscription.Popup;
	
	/// <summary>
	/// Game Popup Manager contains all Popup references to Popups specifically for Game Scene,
	/// All custom Popup property for Game Logic and Function, with Game Struct are customized here
	/// </summary>
	public class GamePopupManager : BasePopupManager
	{
		/// <summary>
		/// Popups assigned in the scene; BusinessSelection also anchors DynamicPopupContainer
		/// below, so it must be set before any dynamic popup is requested.
		/// </summary>
		public BusinessSelectionPopup BusinessSelection;
		public RainMultiplierPopup RainMultiplier;
		public SunMultiplierPopup SunMultiplier;
		public SeedDescriptionPopup SeedDescription;
		public HarvestPopup Harvest;
		public CropCollectionPopup CropCollection;
		public IdleIncomePopup IdleIncome;
		public UnpaidSalariesPopup UnpaidSalaries;
		public StrainUpgradePopup StrainUpgradePopup;
		public WelcomePopup WelcomePopup;
		public CloudConflictPopup CloudConflictPopup;
		public FacebookConnectPopup FacebookConnectPopup;
		public AdviewJarPopup AdviewJarPopup;
		public NeedMoreGemsPopup NeedMoreGemsPopup;
		public SpecialOfferPopup SpecialOfferPopup;
		public RateGamePopup RateGamePopup;
		public MustBeOnlinePopup MustBeOnlinePopup;
		public QuitGamePopup QuitGamePopup;
		public AdminGiftPopup AdminGiftPopup;
		public GrowGoalPopup GrowGoalPopup;
		public CrateOpenPopup CrateOpenPopup;
		public CropInfoPopup CropInfoPopup;
		public CrateInfoPopup CrateInfoPopup;
		public VideoErrorPopup VideoErrorPopup;
		public GoalTournamentJoinPopup GoalTournamentJoinPopup;
		public GoalTournamentRewardsPopup GoalTournamentRewardsPopup;
		public GoalTournamentActivePopup GoalTournamentActivePopup;
		public GoalTournamentCollectRewardsPopup GoalTournamentCollectRewardsPopup;
		public NewsPopup NewsPopup;
		public ScreenshotSharePopup ScreenshotSharePopup;
		public MusicCompletePopup MusicCompletePopup;

		/// <summary>
		/// Each of these calls GetDynamicPopup on every read; a caller using one several times can
		/// keep the result in a local, as ShowDailyRewardPopup does.
		/// </summary>
		public FacebookPromotionalDronePopup FacebookPromotionalDronePopup => GetDynamicPopup<FacebookPromotionalDronePopup>();
		public Mellevel.Scenes.Game.Popups.TermsOfServicePopup TermsOfServicePopup => GetDynamicPopup<Mellevel.Scenes.Game.Popups.TermsOfServicePopup>();
		public NotificationPermissionPopup NotificationPermissionPopup => GetDynamicPopup<NotificationPermissionPopup>();
		public PlotMultiplierDescriptionPopup PlotMultiplierDescriptionPopup => GetDynamicPopup<PlotMultiplierDescriptionPopup>();
		public PlotMultiplierPopup PlotMultiplierPopup => GetDynamicPopup<PlotMultiplierPopup>();
		public TurntableCompletePopup TurntableCompletePopup => GetDynamicPopup<TurntableCompletePopup>();
		public TurntableMultiplierPopup TurntableMultiplierPopup => GetDynamicPopup<TurntableMultiplierPopup>();
		public GoldBarTutorialPopup GoldBarTutorialPopup => GetDynamicPopup<GoldBarTutorialPopup>();
		public CashUpgradeWarningPopup CashUpgradeWarningPopup => GetDynamicPopup<CashUpgradeWarningPopup>();
		public GoldBarRewardPopup GoldBarRewardPopup => GetDynamicPopup<GoldBarRewardPopup>();
		public DailyRewardPopup DailyRewardPopup => GetDynamicPopup<DailyRewardPopup>();
		public CashWarningPopup CashWarningPopup => GetDynamicPopup<CashWarningPopup>();
		public SkipTutorialPopup SkipTutorialPopup => GetDynamicPopup<SkipTutorialPopup>();
		public DestinationEventLoaderPopup DestinationEventLoaderPopup => GetDynamicPopup<DestinationEventLoaderPopup>();
		public GameStatsPopup GameStats => GetDynamicPopup<GameStatsPopup>();
		public AppOnboardMultiplierPopup AppOnboardMultiplier => GetDynamicPopup<AppOnboardMultiplierPopup>();
		public ItemStorePopup ItemStorePopup => GetDynamicPopup<ItemStorePopup>();
		public DecorationItemDescriptionPopup DecorationItemDescriptionPopup => GetDynamicPopup<DecorationItemDescriptionPopup>();
		public NicknamePromptPopup NicknamePromptPopup => GetDynamicPopup<NicknamePromptPopup>();
		public ItemBoostOverrideConfirmationPopup ItemBoostOverrideConfirmationPopup => GetDynamicPopup<ItemBoostOverrideConfirmationPopup>();
		public ItemDecorationPurchasePopup ItemDecorationPurchasePopup => GetDynamicPopup<ItemDecorationPurchasePopup>();
		public ItemPurchaseConfirmationPopup ItemPurchaseConfirmationPopup => GetDynamicPopup<ItemPurchaseConfirmationPopup>();
		public MetacurrencyDescriptionPopup MetacurrencyDescriptionPopup => GetDynamicPopup<MetacurrencyDescriptionPopup>();
		public ChangeLanguagePopup ChangeLanguagePopup => GetDynamicPopup<ChangeLanguagePopup>();
		public RedeemCommunityCodePopup RedeemCommunityCodePopup => GetDynamicPopup<RedeemCommunityCodePopup>();
		public RedeemCommunityCodeRewardPopup RedeemCommunityCodeRewardPopup => GetDynamicPopup<RedeemCommunityCodeRewardPopup>();
		public FriendsLeaderboardPopup FriendsLeaderboardPopup => GetDynamicPopup<FriendsLeaderboardPopup>();
		public EventReminderPopup EventReminderPopup => GetDynamicPopup<EventReminderPopup>();
		public SelectLocationPopup SelectLocationPopup => GetDynamicPopup<SelectLocationPopup>();
		public CurrencyConfirmationPopup CurrencyConfirmationPopup => GetDynamicPopup<CurrencyConfirmationPopup>();
		public AchievementsPopup AchievementsPopup => GetDynamicPopup<AchievementsPopup>();
		public StorePitchPopup StorePitchPopup => GetDynamicPopup<StorePitchPopup>();
		public SubscriptionPopup SubscriptionPopup => GetDynamicPopup<SubscriptionPopup>();
		public BriefcaseOpenPopup BriefcaseOpenPopup => GetDynamicPopup<BriefcaseOpenPopup>();
		public NewsletterRewardPopup NewsletterRewardPopup => GetDynamicPopup<NewsletterRewardPopup>();

		/// <summary>
		/// Dynamically created popups are placed next to BusinessSelection, under its parent
		/// RectTransform.
		/// </summary>
		public override RectTransform DynamicPopupContainer => BusinessSelection.transform.parent as RectTransform;

		/// <summary>
		/// Interface type that was active when the last interface-switching popup opened; only one
		/// value is kept, so a second switching popup shown before the first hides overwrites it.
		/// </summary>
		protected GameInterfaceType CachedInterfaceType;
		protected DestinationEventManager DestinationEventManager;
		protected GameSettingsManager GameSettingsManager;
		protected PlayerStateManager PlayerStateManager;
		protected LocationManager LocationManager;
		protected Facebook.FacebookManager FacebookManager;
		protected BoulderManager BoulderManager;
		protected TimeManager TimeManager;
		protected GameScene GameScene;

		public void OnEnable()
		{
			// Each enable starts a new rate-game loop.
			StartCoroutine(CheckToRateGameRoutine());
		}

		public void ShowGrowGoalPopup()
		{
			// The tab is chosen before Show, so the popup opens already on that tab.
			GrowGoalPopup.SwitchToGoalsTab();
			GrowGoalPopup.Show();
		}

		public void ShowCropCollection()
		{
			CropCollection.SwitchTabTo(CropCollectionPopup.Tabs.Crops);
			CropCollection.Show();
		}

		public void ShowCropCollectionJars()
		{
			CropCollection.SwitchTabTo(CropCollectionPopup.Tabs.Jars);
			CropCollection.Show();
		}

		public void ShowSeedDescription()
		{
			SeedDescription.Show();
		}

		public void ShowAccumulatedSeed()
		{
			Harvest.Show();
		}

		public void ShowFriendsPopup()
		{
			// The friends leaderboard needs a connection; offline players get the must-be-online
			// popup instead.
			if (PlayerStateManager.IsConnectedToInternet)
			{
				FriendsLeaderboardPopup.Show();
			}
			else
			{
				MustBeOnlinePopup.Show();
			}
		}

		public void ShowUnpaidSalaries()
		{
			UnpaidSalaries.ShowIfAvailable();
		}

		public void ShowStrainUpgradeIfAvailable(bool uniquePiece = false, bool deductJar = true, System.Action<BasePopup> hideCallBack = null)
		{
			GrowLocationState growLocationState;
			// When the current location enables its own jar store, the upgrade works on that
			// location's state; otherwise it uses the main player state.
			if (CurrentLocationSetting.Defaults.JarStoreEnable)
			{
				growLocationState = PlayerStateManager.CurrentLocationState;
			}
			else
			{
				growLocationState = PlayerStateManager.State;
			}
			// The chained calls run in order: earlier callbacks are released, then hideCallBack
			// (which may be null) is set, then ShowIfAvailable gets the chosen state and both
			// flags.
			StrainUpgradePopup
				.ReleaseCallBack<StrainUpgradePopup>()
				.SetGeneralHideCallBack<StrainUpgradePopup>(hideCallBack)
				.ShowIfAvailable(growLocationState, uniquePiece, deductJar);
		}

		protected override void OnPopupShow(BasePopup Popup)
		{
			if (Popup.SwitchInterface)
			{
				// The current interface is cached before switching so OnPopupHide can return to
				// it.
				CachedInterfaceType = GameScene.GameInterface.Value;
				GameScene.SwitchInterface(Popup.InterfaceType);
			}
		}

		protected override void OnPopupHide(BasePopup Popup)
		{
			// Both the popup and GameScene are checked for null before any interface switch.
			if (Popup != null)
			{
				if (Popup.SwitchInterface)
				{
					if (GameScene != null)
					{
						// A popup with FixedLeftInterfaceType always leaves the game on that
						// interface; without one, the interface cached in OnPopupShow is restored.
						if (!Popup.FixedLeftInterfaceType.HasValue)
						{
							GameScene.SwitchInterface(CachedInterfaceType);
						}
						else
						{
							GameScene.SwitchInterface(Popup.FixedLeftInterfaceType.Value);
						}
					}
				}
			}
		}

		public void ShowMustBeOnline()
		{
			MustBeOnlinePopup.Show(true);
		}

		protected IEnumerator CheckToRateGameRoutine()
		{
			// The condition is checked before each wait, so with a limit of 3 and 3 prompts
			// already counted the body never runs. Each pass waits the idle time and then lets the
			// popup decide whether to show.
			while (!RateGamePopup.HasRatedGame && RateGamePopup.RateGamePromptsCount < RateGamePopup.RateGamePromptsLimit)
			{
				yield return new WaitForSeconds(RateGamePopup.RateGamePromptIdleTime);
				RateGamePopup.ShowIfAvailable();
			}
		}

		public void ShowDailyRewardPopup()
		{
			// The dynamic getter is read once up front, before the online check.
			var popup = DailyRewardPopup;
			// Daily rewards need online, synced time. While visiting an event, the destination
			// event manager shows its own daily reward popup instead of the normal one.
			if (TimeManager.IsOnlineAndSynced)
			{
				if (LocationManager.IsVisitingEvent)
				{
					DestinationEventManager.ShowDailyRewardPopup();
				}
				else
				{
					popup.Show();
				}
			}
			else
			{
				MustBeOnlinePopup.Show(true);
			}
		}
		
		/// <summary>
		/// Returns the boulder popup of type T for this setting, reusing one already under the
		/// dynamic container when its BoulderID matches, else building it from the setting's skin
		/// prefab. Throws on a null setting or a null skin; logs an error and returns null when the
		/// skin has no prefab of type T.
		/// </summary>
		public T GetBoulderPopup<T>(Boulder.Setting.BoulderSetting BoulderSetting)
			where T : Boulder.Popups.BaseBoulderPopup
		{
			if (BoulderSetting == null)
			{
				throw new UnityException($"BoulderSetting Cannot be Null in GetLocationPopup");
			}
			if (BoulderSetting.SkinBundle.Skin.Value == null)
			{
				throw new UnityException($"Skin Cannot be Null in GetLocationPopup");
			}
			// Inactive children are searched too, so hidden popups are reused; the first ID match
			// is returned without calling Setup again.
			var instance = DynamicPopupContainer.GetComponentsInChildren<T>(true).Where(x =>
				x.BoulderSetting != null && x.BoulderSetting.BoulderID == BoulderSetting.BoulderID).FirstOrDefault();
			if (instance != null)
			{
				return instance;
			}
			var prefab = BoulderSetting.SkinBundle.Skin.Value.FindPrefab<T>();
			if (prefab != null)
			{
				// The prefab is deactivated before cloning so the copy is created inactive, and
				// Initialize and Setup then run on it while it is still inactive.
				prefab.gameObject.SetActive(false);
				// Instantiated through the Zenject container so the new popup's injected members
				// are filled in.
				instance = DiContainer.InstantiatePrefabForComponent<T>(prefab.gameObject, DynamicPopupContainer);
				instance.Initialize(this);
				instance.Setup(BoulderSetting);
				return instance;
			}

			Diagnostics.LogError2($"Failed to find destination popup by type: {typeof(T)}");
			return null;
		}
		
		/// <summary>
		/// Same find-or-build steps as GetBoulderPopup, matched by EventID and calling Setup with
		/// the event setting.
		/// </summary>
		public T GetEventPopup<T>(MelleVel.Settings.Elements.DestinationEvent.DestinationEventSetting EventSetting)
			where T : MelleVel.DestinationEvent.Popups.BaseDestinationEventPopup
		{
			if (EventSetting == null)
			{
				throw new UnityException($"EventSetting Cannot be Null in GetLocationPopup");
			}
			if (EventSetting.SkinBundle.Skin.Value == null)
			{
				throw new UnityException($"Skin Cannot be Null in GetLocationPopup");
			}
			var instance = DynamicPopupContainer.GetComponentsInChildren<T>(true).Where(x =>
				x.EventSetting != null && x.EventSetting.EventID == EventSetting.EventID).FirstOrDefault();
			if (instance != null)
			{
				return instance;
			}
			var prefab = EventSetting.SkinBundle.Skin.Value.FindPrefab<T>();
			if (prefab != null)
			{
				prefab.gameObject.SetActive(false);
				instance = DiContainer.InstantiatePrefabForComponent<T>(prefab.gameObject, DynamicPopupContainer);
				instance.Initialize(this);
				instance.Setup(EventSetting);
				return instance;
			}

			Diagnostics.LogError2($"Failed to find destination popup by type: {typeof(T)}");
			return null;
		}
		
		/// <summary>
		/// Same find-or-build steps again, matched by AlbumID; an existing album popup is returned
		/// as found.
		/// </summary>
		public T GetAlbumPopup<T>(Album.Settings.AlbumSetting AlbumSetting)
			where T : Album.Popups.BaseAlbumPopup
		{
			if (AlbumSetting == null)
			{
				throw new UnityException($"AlbumSetting Cannot be NULL");
			}
			if (AlbumSetting.SkinBundle.Skin.Value == null)
			{
				throw new UnityException($"Skin Cannot be NULL in AlbumSetting");
			}
			var instance = DynamicPopupContainer.GetComponentsInChildren<T>(true).Where(x =>
				x.AlbumSetting != null && x.AlbumSetting.AlbumID == AlbumSetting.AlbumID).FirstOrDefault();
			if (instance != null)
			{
				return instance;
			}
			var prefab = AlbumSetting.SkinBundle.Skin.Value.FindPrefab<T>();
			if (prefab != null)
			{
				prefab.gameObject.SetActive(false);
				instance = DiContainer.InstantiatePrefabForComponent<T>(prefab.gameObject, DynamicPopupContainer);
				instance.Initialize(this);
				instance.Setup(AlbumSetting);
				return instance;
			}

			Diagnostics.LogError2($"Failed to find destination popup by type: {typeof(T)}");
			return null;
		}
		
		public void ShowVideoError(bool force = true)
		{
			VideoErrorPopup.Show(force);
		}
		
		/// <summary>
		/// Settings for the current location, read fresh from GameSettingsManager on each access.
		/// </summary>
		protected MelleVel.Settings.LocationGameSettings CurrentLocationSetting => GameSettingsManager.CurrentLocationSettings;

		/// <summary>
		/// Called by Zenject after the object exists; until then each manager field and GameScene,
		/// which OnPopupShow uses, is null.
		/// </summary>
		[Inject]
		public void Construct(
			DestinationEventManager destinationEventManager,
			GameSettingsManager gameSettingsManager,
			PlayerStateManager playerStateManager,
			LocationManager locationManager,
			Facebook.FacebookManager facebookManager,
			BoulderManager boulderManager,
			TimeManager timeManager,
			GameScene gameScene
		)
		{
			DestinationEventManager = destinationEventManager;
			GameSettingsManager = gameSettingsManager;
			PlayerStateManager = playerStateManager;
			FacebookManager = facebookManager;
			LocationManager = locationManager;
			BoulderManager = boulderManager;
			TimeManager = timeManager;
			GameScene = gameScene;
		}
	}
}
