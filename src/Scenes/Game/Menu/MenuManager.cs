/*
 * Builds and refreshes the in-game shop menu. For the coins, seed, gold bar, gem, plot-gem and IAP
 * lists it gathers card settings from unlocked plots, their businesses and the current location,
 * then filters and sorts them and lays pooled card objects side by side in horizontal rows.
 * RefreshCards rebuilds a row only when that row's dirty flag is set. It then fills the General
 * tab with the first card of several rows plus one IAP card, optionally chosen at random by
 * weight. Visibility follows the scene's GameInterface stream, and tab buttons all route through
 * SwitchTab. The managers used throughout are stored by the Zenject-injected Construct method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Zenject;
using ModestTree;
using UniRx;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.Common.Tabs;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.Settings.Elements.Cards.Plot;
using MelleVel.Settings.Elements.Cards;
using MelleVel.Settings.Elements.Cards.IAP;
using MelleVel.State;
using MelleVel.DataTypes;
using MelleVel.Assets;
using MelleVel.SpecialOffers;
using MelleVel.Base;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.Persisting;
using MelleVel.Extensions;
using MelleVel.Settings.Elements.Cards.Business;
using MelleVel.State.Elements;
using MelleVel.Scenes.Game.Menu.Elements;
using MelleVel.IAP;
using MelleVel.Settings.Elements;
using MelleVel.Scenes.Game.Popups;
using MelleVel.Achievement;
using MelleVel.FreeCrate;
using MelleVel.Location;
using MelleVel.Scenes.Game.Popups.CropCollection.Elements;
using MelleVel.Settings.Helper;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Subscription;
using MelleVel.Subscription.Elements;

namespace MelleVel.Scenes.Game.Menu
{
	public class MenuManager : BaseGameSceneComponent, IJarsCardController
	{
		/// <summary>
		/// Written by SwitchTab and read by ToggleSettings to decide whether Settings toggles back
		/// to General.
		/// </summary>
		protected MenuTabs CurrentTab;

		public SettingsController SettingController;
		public TabsContainer TabContainer;

		public TabItem TabItemGeneral;
		public TabItem TabItemCoins;
		public TabItem TabItemCash;
		public TabItem TabItemGems;
		public TabItem TabItemGemsPlot;
		public TabItem TabItemGoldBar;
		public TabItem TabItemIAP;
		public TabItem TabItemSettings;

		/// <summary>
		/// Guards Show and Hide so each only changes the GameObject's active state when visibility
		/// actually changes.
		/// </summary>
		public bool IsVisible = false;

		public Transform tutorialBuyFirstItemAnchor;

		/// <summary>
		/// Each of these is the parent of one row of cards; CreateCards sets its width to the end
		/// position of the last card laid out in it.
		/// </summary>
		public RectTransform GeneralUpgradeList;
		public RectTransform MoneyUpgradeList;
		public RectTransform SeedUpgradeList;
		public RectTransform GemUpgradeList;
		public RectTransform GemsUpgradePlotList;
		public RectTransform GoldPlotList;
		public RectTransform IAPUpgradeList;

		/// <summary>
		/// Templates that pooled cards are cloned from; Initialize hides several of them so only
		/// the clones appear in the rows.
		/// </summary>
		public CardComponent CashCardComponentPreset;
		public CardComponent SeedCardComponentPreset;
		public CardComponent GemCardComponentPreset;
		public CardComponent GemCardOfferComponentPreset;
		public CardComponent GemPlotCardComponentPreset;
		public CardComponent GoldPlotCardComponentPreset;
		public CardComponent IAPCardComponentPreset;
		public HarvestBonusCard PresetHarvestBonusCard;
		protected ComponentPooler mPoolerHarvestBonusCard;
		/// <summary>
		/// Created on first access and parented under SeedUpgradeList, so the harvest bonus card
		/// shares the seed row with the seed cards.
		/// </summary>
		public ComponentPooler PoolerHarvestBonusCard
		{
			get
			{
				if(mPoolerHarvestBonusCard == null)
				{
					mPoolerHarvestBonusCard = ComponentPooler.Create<HarvestBonusCard>(DiContainer, SeedUpgradeList, PresetHarvestBonusCard, 0);
				}
				return mPoolerHarvestBonusCard;
			}
		}

		/// <summary>
		/// Rebuilt from scratch by CreateSpecificCards on every refresh; the poolable lists below
		/// instead return their cards with PutAll before a row is rebuilt.
		/// </summary>
		public List<GameObject> GeneralUpgradeCardList = new List<GameObject>();
		public PoolableCardList<CardComponent> MoneyUpgradeCardList = new PoolableCardList<CardComponent>();
		public PoolableCardList<CardComponent> SeedUpgradeCardList = new PoolableCardList<CardComponent>();
		public PoolableCardList<CardComponent> GemsUpgradeCardList = new PoolableCardList<CardComponent>();
		public PoolableCardList<CardComponent> GemsOfferUpgradeCardList = new PoolableCardList<CardComponent>();
		public PoolableCardList<CardComponent> GemsUpgradePlotCardList = new PoolableCardList<CardComponent>();
		public PoolableCardList<CardComponent> GoldUpgradePlotCardList = new PoolableCardList<CardComponent>();
		public PoolableCardList<CardComponent> IAPUpgradeCardList = new PoolableCardList<CardComponent>();

		/// <summary>
		/// All five flags start true, so the first RefreshCards builds every row; RefreshCards
		/// returns at once only when all five are false, and its seed, gold bar and money blocks
		/// clear their own flag.
		/// </summary>
		[HideInInspector]
		public bool MoneyUpgradeDirty = true;

		[HideInInspector]
		public bool SeedUpgradeDirty = true;

		[HideInInspector]
		public bool GemsUpgradeDirty = true;

		[HideInInspector]
		public bool GoldBarUpgradeDirty = true;

		[HideInInspector]
		public bool IAPUpgradeDirty = true;

		/// <summary>
		/// One pooler per jar card type, created by GetPooler on the first request for that type.
		/// </summary>
		protected Dictionary<Type, ComponentPooler> ComponentPoolers = new Dictionary<Type, ComponentPooler>();

		public GameObject FirstPurchase2xAdvert;
		public GameObject FreeGemsCardAdvert;
		public GameObject FreeGemsButton;
		public GameObject MerchandiseStoreButton;
		public GameObject GemsPlotTab;

		public TextMeshProUGUI NoMoneyCardsText;
		public TextMeshProUGUI NoSeedCardsText;
		public TextMeshProUGUI NoGemCardsText;

		/// <summary>
		/// Index into IAPUpgradeCardList.ActiveList of the IAP card copied onto the General tab; a
		/// negative value means no IAP card is shown there.
		/// </summary>
		protected int IAPCardIndex;
		/// <summary>
		/// Set in OnEnable and cleared by the next RefreshCards, so the General tab's IAP card is
		/// chosen again once per enable and kept between refreshes.
		/// </summary>
		protected bool UpdateIAPGeneralCard = false;
		/// <summary>
		/// The SpecificCard list from the last CreateSpecificCards call, kept so its generated
		/// cards can be released before the next build.
		/// </summary>
		protected List<SpecificCard> CachedCards;
		protected AchievementButtonController mButtonAchievements;
		/// <summary>
		/// Instantiated from the prefab into the left button column on first access and moved to
		/// the top of that column.
		/// </summary>
		public AchievementButtonController ButtonAchievements
		{
			get
			{
				if(mButtonAchievements == null)
				{
					GameObject Prefab = AssetResources.Instance.GetPrefab<AchievementButtonController>().gameObject;
					mButtonAchievements = DiContainer.InstantiatePrefabForComponent<AchievementButtonController>(Prefab, LeftButtonsContainer);
					mButtonAchievements.transform.SetAsFirstSibling();
				}
				return mButtonAchievements;
			}
		}
		
		protected SubscriptionMenuController mSubsciptionButtonsController;
		/// <summary>
		/// Added as a component on the left button container the first time it is read.
		/// </summary>
		public SubscriptionMenuController SubsciptionButtonsController
		{
			get
			{
				if(mSubsciptionButtonsController == null)
				{
					mSubsciptionButtonsController = DiContainer.InstantiateComponent<SubscriptionMenuController>(LeftButtonsContainer.gameObject);
				}
				return mSubsciptionButtonsController;
			}
		}
		
		/// <summary>
		/// Whether the free gems card was shown at the last IAP rebuild; Initialize compares it
		/// with the current setting to decide if the IAP row must be rebuilt.
		/// </summary>
		protected bool LastOfferWallCardStatus;

		/// <summary>
		/// Looked up by hierarchy path on every read; Transform.Find returns null if that path is
		/// not present under this object.
		/// </summary>
		public Transform LeftButtonsContainer
		{
			get
			{
				return transform.Find("[Container] Buttons/[List] Left Buttons");
			}
		}

		/// <summary>
		/// Read from the current location's defaults on each access, so these follow the active
		/// location.
		/// </summary>
		public bool ShowOfferButtonInMenu{ get { return GameSettingsManager.CurrentLocationDefaults.FreeGemsInMenu; } }
		public bool ShowOfferCardInMenu{ get { return GameSettingsManager.CurrentLocationDefaults.FreeGemsInIAP; } }

		/// <summary>
		/// Unity calls this each time the object becomes active, which includes every Show, so the
		/// rows are checked again and a new General-tab IAP card can be chosen.
		/// </summary>
		public void OnEnable()
		{
			UpdateIAPGeneralCard = true;
			Initialize();
			CheckToShowAchievements();

			MerchandiseStoreButton.SetActive(GameSettingsManager.CurrentLocationDefaults.MerchandiseStoreActive);
			SubsciptionButtonsController.Setup();
		}

		/// <summary>
		/// Hides the templates and the sale advert, updates the free gems button, and marks the IAP
		/// row dirty when the offer card's visibility would change. For example, if the card was
		/// shown last time but the location now disables it while offers are available, the two
		/// values differ and the row is rebuilt. It then refreshes the cards and subscribes to
		/// interface changes.
		/// </summary>
		public void Initialize()
		{
			CashCardComponentPreset.gameObject.SetActive(false);
			SeedCardComponentPreset.gameObject.SetActive(false);
			GemCardComponentPreset.gameObject.SetActive(false);
			GemCardOfferComponentPreset.gameObject.SetActive(false);
			GemPlotCardComponentPreset.gameObject.SetActive(false);
			IAPCardComponentPreset.gameObject.SetActive(false);

			FirstPurchase2xAdvert.SetActive(false);

			FreeGemsButton.SetActive(ShowOfferButtonInMenu && AdsManager.OfferAvailable());
			if(LastOfferWallCardStatus != ShowOfferCardInMenu && AdsManager.OfferAvailable()) IAPUpgradeDirty = true;

			GemsPlotTab.SetActive(false);

			RefreshCards();
			// Any interface type other than Menu hides the menu; the subscription is tied to this
			// component's lifetime through AddTo.
			GameScene.GameInterface
				.Subscribe(type =>
				{
					if(type == GameInterfaceType.Menu)
					{
						Show();
						return;
					}
					Hide();
				})
				.AddTo(this);
		}

		/// <summary>
		/// Reading ButtonAchievements instantiates the button on first use, so this call also
		/// creates it before its visibility is set from the unlock state.
		/// </summary>
		protected void CheckToShowAchievements()
		{
			if(ButtonAchievements != null)
			{
				bool IsUnlocked = AchievementManager.AreAchivementsUnlocked;
				ButtonAchievements.gameObject.SetActive(IsUnlocked);
				AchievementManager.OnAchievementsUnlocked();
			}
		}

		/// <summary>
		/// Detects the frame a 2x first-purchase sale ends, where it was active last frame and
		/// inactive now. It forces the IAP row to rebuild from offset zero and lets RefreshCards
		/// hide the General tab copy of the advert.
		/// </summary>
		private void Update()
		{
			if(Was2xSaleActiveLastFrame && !Sale2xFirstPurchaseManager.IsSaleActive)
			{
				IAPUpgradeDirty = true;
				RefreshCards();
			}
			Was2xSaleActiveLastFrame = Sale2xFirstPurchaseManager.IsSaleActive;
		}

		/// <summary>
		/// Starts false, so the first frame can never register a sale as ending.
		/// </summary>
		private bool Was2xSaleActiveLastFrame;
		/// <summary>
		/// Copy of FirstPurchase2xAdvert placed in the General list; created once and afterwards
		/// only shown or hidden.
		/// </summary>
		private GameObject GeneralTab2xSaleAdvert;

		private List<PlotSettingState> _PlotsSettingState;
		/// <summary>
		/// Built on first read; RefreshCards rebuilds it whenever a row that reads it is dirty.
		/// </summary>
		public List<PlotSettingState> PlotsSettingState
		{
			get
			{
				if(_PlotsSettingState == null)
				{
					RefreshUnlockedPlots();
				}
				return _PlotsSettingState;
			}
		}
		/// <summary>
		/// Pairs each plot that is both unlocked and assigned with the location's plot setting of
		/// the same Index. FirstOrDefault gives a null PlotSetting when no setting has that Index.
		/// </summary>
		protected void RefreshUnlockedPlots()
		{
			_PlotsSettingState = PlayerStateManager.CurrentLocationState.Plots
										.Where(plotState => plotState.IsUnlocked.Value && plotState.IsUnlockedAndAssigned())
										.Select(
											plotState => new PlotSettingState
											{
												PlotSetting = GameSettingsManager.CurrentLocationSettings.Plots.Where(x => x.Index == plotState.Index).FirstOrDefault(),
												PlotState = plotState
											}
										)
										.ToList();
		}

		private List<BusinessSettingState> _BusinessesSettingState;
		/// <summary>
		/// Built on first read and rebuilt by RefreshCards together with PlotsSettingState.
		/// </summary>
		public List<BusinessSettingState> BusinessesSettingState
		{
			get
			{
				if(_BusinessesSettingState == null)
				{
					RefreshUnlockedBusinesses();
				}
				return _BusinessesSettingState;
			}
		}
		/// <summary>
		/// Filters on IsUnlockedAndAssigned alone and copies each plot's business state and setting
		/// into a pair.
		/// </summary>
		protected void RefreshUnlockedBusinesses()
		{
			_BusinessesSettingState = PlayerStateManager.CurrentLocationState.Plots
										.Where(plot => plot.IsUnlockedAndAssigned())
										.Select(
											plot => new BusinessSettingState
											{
												BusinessState = plot.PlotBusinessState.BusinessState,
												BusinessSetting = plot.PlotBusinessState.BusinessSetting
											}
										)
										.ToList();
			
		}

		/// <summary>
		/// Merges three lazy sources, which are evaluated only when the result is enumerated. Plots
		/// whose business does not override plot money cards contribute their coin cards, minus the
		/// keys in the business's ignore list. Each business adds its own coin cards, and the
		/// location adds its coin cards. Every source keeps only cards its own state reports as
		/// supported.
		/// </summary>
		public IEnumerable<BaseCardSetting> GetAvailableCoinsCard()
		{
			IEnumerable<BaseCardSetting> SourcePlotFarms = PlotsSettingState
															.Where(plot => !plot.PlotState.PlotBusinessState.BusinessSetting.OverridePlotMoneyCards)
															.Select(
																plot => new
																{
																	Cards = plot.PlotSetting.CoinCards.Where(card => !plot.PlotState.PlotBusinessState.BusinessSetting.IgnorePlotMoneyCards.Contains(card.Key)),
																	Setting = plot.PlotSetting,
																	State = plot.PlotState
																}
															)
															.SelectMany(plot => plot.Cards.Where(card => plot.State.IsCardSupported(card)));
			IEnumerable<BaseCardSetting> SourceBusinessFarms = BusinessesSettingState
														.SelectMany(business => business.BusinessSetting.CoinCards.Where(card => business.BusinessState.IsCardSupported(card)));
			IEnumerable<BaseCardSetting> SourceMain = GameSettingsManager.CurrentLocationSettings.CoinCards.Where(card => PlayerStateManager.CurrentLocationState.IsCardSupported(card));
			// Union drops repeats using the settings' default equality, so a setting object
			// reachable from two sources appears once.
			return SourcePlotFarms.Union(SourceBusinessFarms).Union(SourceMain);
		}
		/// <summary>
		/// Same three-source merge as GetAvailableCoinsCard, but built from the CashCards lists and
		/// filtered by the business's seed override and seed ignore list.
		/// </summary>
		public IEnumerable<BaseCardSetting> GetAvailableSeedCard()
		{
			IEnumerable<BaseCardSetting> SourcePlotFarms = PlotsSettingState
															.Where(plot => !plot.PlotState.PlotBusinessState.BusinessSetting.OverridePlotSeedCards)
															.Select(
																plot => new
																{
																	Cards = plot.PlotSetting.CashCards.Where(card => !plot.PlotState.PlotBusinessState.BusinessSetting.IgnorePlotSeedCards.Contains(card.Key)),
																	Setting = plot.PlotSetting,
																	State = plot.PlotState
																}
															)
															.SelectMany(plot => plot.Cards.Where(card => plot.State.IsCardSupported(card)));
			IEnumerable<BaseCardSetting> SourceBusinessFarms = BusinessesSettingState
														.SelectMany(business => business.BusinessSetting.CashCards.Where(card => business.BusinessState.IsCardSupported(card)))
														.Cast<BaseCardSetting>();
			IEnumerable<BaseCardSetting> SourceMain = GameSettingsManager.CurrentLocationSettings.CashCards.Where(card => PlayerStateManager.CurrentLocationState.IsCardSupported(card));
			return SourcePlotFarms.Union(SourceBusinessFarms).Union(SourceMain);
		}
		/// <summary>
		/// Gold bar cards from plots are not filtered by any business override or ignore list; only
		/// IsCardSupported applies to them.
		/// </summary>
		public IEnumerable<BaseCardSetting> GetAvailableGoldBarCard()
		{
			IEnumerable<BaseCardSetting> SourcePlotFarms = PlotsSettingState
															.Select(
																plot => new
																{
																	Cards = plot.PlotSetting.GoldBarCards,
																	Setting = plot.PlotSetting,
																	State = plot.PlotState
																}
															)
															.SelectMany(plot => plot.Cards.Where(card => plot.State.IsCardSupported(card)));
			IEnumerable<BaseCardSetting> SourceBusinessFarms = BusinessesSettingState
																.SelectMany(business => business.BusinessSetting.GoldBarCards.Where(card => business.BusinessState.IsCardSupported(card)))
																.Cast<BaseCardSetting>();
			IEnumerable<BaseCardSetting> SourceMain = GameSettingsManager.CurrentLocationSettings.GoldBarCards.Where(card => PlayerStateManager.CurrentLocationState.IsCardSupported(card));
			return SourcePlotFarms.Union(SourceBusinessFarms).Union(SourceMain);
		}

		/// <summary>
		/// Assigned when RefreshCards builds a harvest bonus card; the seed row's empty text treats
		/// a non-null value as a card being present.
		/// </summary>
		public HarvestBonusCard HarvestBonusCard{ get; protected set; }

		/// <summary>
		/// Rebuilds each dirty row, then the General tab, the sale advert, the free crate card and
		/// the cheapest-price notifications. Each row returns its old cards to its pool before
		/// pulling new ones, so repeated calls reuse objects.
		/// </summary>
		public void RefreshCards()
		{
			if(!MoneyUpgradeDirty && !SeedUpgradeDirty && !GemsUpgradeDirty && !IAPUpgradeDirty && !GoldBarUpgradeDirty)
			{
				return;
			}
			// Only the money, seed and gold bar rows read the plot and business caches, so the gem
			// and IAP rows alone do not trigger a rebuild of them.
			if(MoneyUpgradeDirty || SeedUpgradeDirty || GoldBarUpgradeDirty)
			{
				RefreshUnlockedPlots();
				RefreshUnlockedBusinesses();
			}
			List<BaseCardSetting> AvailableMoneyCards = null;
			List<BaseCardSetting> AvailableSeedCards = null;
			List<BaseCardSetting> AvailableGemCards = null;
			List<BaseCardSetting> AvailableIAPCards = null;
			List<BaseCardSetting> AvailableGoldBarCards = null;

			if(SeedUpgradeDirty)
			{
				SeedUpgradeCardList.PutAll();
				// Keeps the ten cheapest seed cards in ascending Price order.
				AvailableSeedCards = GetAvailableSeedCard()
													.OrderBy(card => card.Price)
													.Take(10)
													.ToList();
				
				// If a harvest bonus card is placed at x = 0, the offset becomes its width so the
				// seed cards start after it; for example, a 300-wide bonus card puts the first
				// seed card at x = 300.
				float xOffset = 0.0f;
				PoolerHarvestBonusCard.Sweep();
				if(GameSettingsManager.CurrentLocationSettings.HarvestBonusCardSetting.Count > 0)
				{
					// Takes the first setting in list order whose Index is above the purchased
					// count; with 2 purchased and indices 1 to 4, that is index 3. When none
					// qualifies, it falls back to the last setting so a card still shows.
					HarvestBonusCardSetting HarvestSetting = GameSettingsManager.CurrentLocationSettings.HarvestBonusCardSetting.Where(Setting => Setting.Index > PlayerStateManager.CurrentLocationState.HarvestBonusCardPurchased).FirstOrDefault();
					if(HarvestSetting == null)
					{
						HarvestSetting = GameSettingsManager.CurrentLocationSettings.HarvestBonusCardSetting.LastOrDefault();
					}
					if(HarvestSetting != null)
					{
						HarvestBonusCard = PoolerHarvestBonusCard.CreateObject<HarvestBonusCard>(
							Item => 
							{
								(Item.transform as RectTransform).anchoredPosition = new Vector2(0.0f, 0.0f);
								Item.Setup(HarvestSetting);
							});
						xOffset += (HarvestBonusCard.transform as RectTransform).sizeDelta.x;
					}
				}

				// The empty text shows only when neither seed cards nor a harvest bonus card
				// exist.
				NoSeedCardsText.gameObject.SetActive(AvailableSeedCards.Count == 0 && HarvestBonusCard == null);
				CreateCards(SeedCardComponentPreset, SeedUpgradeList, AvailableSeedCards, SeedUpgradeCardList, xOffset);

				SeedUpgradeDirty = false;
			}

			if(GoldBarUpgradeDirty)
			{
				GoldUpgradePlotCardList.PutAll();
				// Ten cheapest gold bar cards; with none, the branch below disables the tab
				// instead of building a row.
				AvailableGoldBarCards = GetAvailableGoldBarCard()
													.OrderBy(card => card.Price)
													.Take(10)
													.ToList();
				// With no gold bar cards the tab is disabled, and it is enabled again once cards
				// exist.
				if(AvailableGoldBarCards.Count > 0)
				{
					TabItemGoldBar.IsEnabled = true;
					CreateCards(GoldPlotCardComponentPreset, GoldPlotList, AvailableGoldBarCards, GoldUpgradePlotCardList);
				}
				else
				{
					TabItemGoldBar.IsEnabled = false;
				}

				GoldBarUpgradeDirty = false;
			}

			if(MoneyUpgradeDirty)
			{
				MoneyUpgradeCardList.PutAll();
				// Ten cheapest coin cards; the first one is also used at the end of RefreshCards
				// for the purchase notification price.
				AvailableMoneyCards = GetAvailableCoinsCard()
													.OrderBy(card => card.Price)
													.Take(10)
													.ToList();
				
				NoMoneyCardsText.gameObject.SetActive(AvailableMoneyCards.Count == 0);
				CreateCards(CashCardComponentPreset, MoneyUpgradeList, AvailableMoneyCards, MoneyUpgradeCardList);

				MoneyUpgradeDirty = false;
			}

			if(GemsUpgradeDirty)
			{
				GemsUpgradeCardList.PutAll();
				GemsOfferUpgradeCardList.PutAll();
				GemsUpgradePlotCardList.PutAll();

				// Only non-excluded gem settings are considered; this query is lazy and is
				// enumerated again by each of the three splits below.
				IEnumerable<GlobalGemCardSetting> GemCardSettingValid = GameSettingsManager.CurrentLocationSettings.GemCardSettingCollection.Where(c => !c.Excluded);

				// The three splits are offer cards (GemOfferBundle booster), plot gem cards
				// (IsPlotGemCard) and regular gem cards (neither), each subject to the purchase
				// limit check.
				List<BaseCardSetting> AvailableGemOfferCards = GemCardSettingValid
					.Where(c => IsValidGemOfferCard(c))
					.Cast<BaseCardSetting>()
					.ToList();


				List<BaseCardSetting> AvailablePlotGemCards = GemCardSettingValid
					.Where(c => IsValidPlotGemCard(c))
					.Cast<BaseCardSetting>()
					.ToList();

		
				AvailableGemCards = GemCardSettingValid
					.Where(c => IsValidGemCard(c))
					.Cast<BaseCardSetting>()
					.ToList();

				// MoveTime booster cards are removed from the regular gem cards until at least one
				// plot is automated.
				if(PlayerStateManager.CurrentLocationState.PlotsAutomated < 1)
				{
					AvailableGemCards = AvailableGemCards
						.Where(x => !(x.Booster.BoosterType == BoosterTypes.MoveTime)).ToList();
				}

				// The plot-gem tab is enabled only when it has cards, and its row is built only
				// then.
				TabItemGemsPlot.IsEnabled = AvailablePlotGemCards.Count() > 0;
				if(AvailablePlotGemCards.Count() > 0)
				{
					CreateCards(GemPlotCardComponentPreset, GemsUpgradePlotList, AvailablePlotGemCards, GemsUpgradePlotCardList);
				}
				float xOffset = 0.0f;
				// All offer and override cards are laid out using the offer preset width, and each
				// block's width is added to the running offset, so the blocks follow one another
				// in the gem list.
				float GemCardOfferComponentPresetWidth = GemCardOfferComponentPreset.GetComponent<RectTransform>().sizeDelta.x;

				// Valid IAP entries that carry a gem card setting, split below by booster type
				// into offer bundles and regular gem cards.
				IEnumerable<IAPOverrideGemCardSetting> PossibleIapGemOffers = GameSettingsManager.CurrentLocationSettings.IAPCardSettingCollection
																				.Where(x => IAPManager.IsValidIAP(x) && x.CardSetting != null);
				//gem cards offer with overrides.
				IEnumerable<IAPOverrideGemCardSetting> PossibleIapGemWithOfferBoosterCards = PossibleIapGemOffers
																				.Where(x => x.CardSetting.Booster.BoosterType == BoosterTypes.GemOfferBundle)
																				.Where(x => IsValidGemOfferCard(x.CardSetting));

				// The gem row is laid out as IAP offer bundles, then configured offer cards, then
				// IAP gem cards, then plain gem cards. Each block starts at the running offset;
				// for example, two IAP bundles with a 400-wide offer preset move the next block to
				// x = 800.
				if(PossibleIapGemWithOfferBoosterCards.Count() > 0)
				{
					var CardLists = PossibleIapGemWithOfferBoosterCards.Cast<BaseCardSetting>().ToList();
					CreateCards(GemCardOfferComponentPreset, GemUpgradeList, CardLists, GemsOfferUpgradeCardList, xOffset);
					xOffset += GemCardOfferComponentPresetWidth * CardLists.Count();
				}

				//gem offers with default booster
				if(AvailableGemOfferCards.Count() > 0)
				{
					CreateCards(GemCardOfferComponentPreset, GemUpgradeList, AvailableGemOfferCards, GemsOfferUpgradeCardList, xOffset);
					xOffset += GemCardOfferComponentPresetWidth * AvailableGemOfferCards.Count();
				}

				//gem offers with overrides
				IEnumerable<IAPOverrideGemCardSetting> PossibleIapGemCardsCards = PossibleIapGemOffers
																				.Where(x => x.CardSetting.Booster.BoosterType != BoosterTypes.GemOfferBundle)
																				.Where(x => IsValidGemCard(x.CardSetting));
				if(PossibleIapGemCardsCards.Count() > 0)
				{
					var GemCardsCards = PossibleIapGemCardsCards.Cast<BaseCardSetting>().ToList();
					CreateCards(GemCardComponentPreset, GemUpgradeList, GemCardsCards, GemsUpgradeCardList, xOffset);
					xOffset += GemCardOfferComponentPresetWidth * GemCardsCards.Count();
				}
				// This final call starts at the accumulated offset, so the width it gives
				// GemUpgradeList covers every block before it as well.
				CreateCards(GemCardComponentPreset, GemUpgradeList, AvailableGemCards, GemsUpgradeCardList, xOffset);
				

				// Jar cards are pooled with GemUpgradeList as parent, so they join the gem row.
				CreateJarCards();
			}

			if(IAPUpgradeDirty)
			{
				// Uses the global IAP collection rather than the location's, keeping only entries
				// IAPManager accepts.
				AvailableIAPCards = GameSettingsManager.Setting.IAPCardSettingCollection
														.Where(c => IAPManager.IsValidIAP(c))
														.Cast<BaseCardSetting>()
														.ToList();

				IAPUpgradeCardList.PutAll();

				float IAPXOffset = 0.0f;
				// While the sale runs, its advert takes the first slot and the IAP cards start
				// after its width.
				if(Sale2xFirstPurchaseManager.IsSaleActive)
				{
					FirstPurchase2xAdvert.SetActive(true);
					IAPXOffset = FirstPurchase2xAdvert.GetComponent<RectTransform>().sizeDelta.x;
				}
				// CreateCards returns the end x of the last card, so the free gems card can be
				// placed right after it; for example, a 200-wide advert and three 300-wide cards
				// end at 1100.
				IAPXOffset = CreateCards(IAPCardComponentPreset, IAPUpgradeList, AvailableIAPCards, IAPUpgradeCardList, IAPXOffset);
				LastOfferWallCardStatus = ShowOfferCardInMenu && AdsManager.OfferAvailable();
				FreeGemsCardAdvert.SetActive(LastOfferWallCardStatus);
				if(LastOfferWallCardStatus)
				{
					RectTransform tmpRectTransform = FreeGemsCardAdvert.GetComponent<RectTransform>();
					tmpRectTransform.anchoredPosition = new Vector2(IAPXOffset, 0.0f);

					IAPXOffset += tmpRectTransform.sizeDelta.x;

					// When the free gems card is shown, the list is resized again to include it;
					// otherwise the width set by CreateCards stands.
					IAPUpgradeList.sizeDelta = new Vector2(IAPXOffset, 0.0f);
				}
			}

			// GetComponentsInChildren includes the list's own Transform and only active objects,
			// so one or fewer means the gem row has no active child.
			NoGemCardsText.SetActiveOptimized(GemUpgradeList.GetComponentsInChildren<Transform>().Count() <= 1);

			// One entry per category for the General tab; CreateSpecificCards sorts them by Order,
			// so the order in which they are added does not matter.
			List<SpecificCard> Cards = new List<SpecificCard>();
			CardComponent FirstMoneyCard = MoneyUpgradeCardList.ActiveList.FirstOrDefault();
			if(FirstMoneyCard != null)
			{
				Cards.Add( new SpecificCard()
				{
					Order = SpecificCard.Orders.Coins,
					CardSetting = FirstMoneyCard.BaseCardSetting as BaseCardSetting,
					Preset = CashCardComponentPreset,
					Pooler = MoneyUpgradeCardList
				});
			}

			CardComponent FirstSeedCard = SeedUpgradeCardList.ActiveList.FirstOrDefault();
			if(FirstSeedCard != null)
			{
				Cards.Add( new SpecificCard()
				{
					Order = SpecificCard.Orders.Cash,
					CardSetting = FirstSeedCard.BaseCardSetting as BaseCardSetting,
					Preset = SeedCardComponentPreset,
					Pooler = SeedUpgradeCardList
				});
			}

			
			CardComponent FirstGoldPlotCard = GoldUpgradePlotCardList.ActiveList.FirstOrDefault();
			if(FirstGoldPlotCard != null)
			{
				Cards.Add( new SpecificCard()
				{
					Order = SpecificCard.Orders.GoldBars,
					CardSetting = FirstGoldPlotCard.BaseCardSetting as BaseCardSetting,
					Preset = GoldPlotCardComponentPreset,
					Pooler = GoldUpgradePlotCardList
				});
			}

			// Searches every card under the gem row, including inactive ones, for an offer-bundle
			// gem card whose player limit is not reached, whether or not the card hides at its
			// limit. The found card itself becomes the template, so the General copy matches its
			// look.
			CardComponent FirstGem = GemUpgradeList.GetComponentsInChildren<CardComponent>(true)
														.Where(x => (x.CardSetting is GlobalGemCardSetting))
														.Select(x => new {Card = x, Setting = (x.CardSetting as GlobalGemCardSetting)})
														.Where(x => x.Setting.Booster.BoosterType == BoosterTypes.GemOfferBundle)
														.Where(x => IsValidGemCardLimitNotReached(x.Setting))
														.Select(x => x.Card)
														.FirstOrDefault();
			if(FirstGem != null)
			{
				Cards.Add( new SpecificCard()
				{
					Order = SpecificCard.Orders.Gems,
					CardSetting = FirstGem.BaseCardSetting as BaseCardSetting,
					Preset = FirstGem,
					Pooler = GemsOfferUpgradeCardList
				});
			}
			else
			{
				// Without a qualifying offer card, the first regular gem card represents gems on
				// the General tab instead.
				CardComponent SupposedToBeFirstGem = GemsUpgradeCardList.ActiveList.FirstOrDefault();
				if(SupposedToBeFirstGem != null)
				{
					Cards.Add( new SpecificCard()
					{
						Order = SpecificCard.Orders.Gems,
						CardSetting = SupposedToBeFirstGem.BaseCardSetting as BaseCardSetting,
						Preset = GemCardComponentPreset,
						Pooler = GemsUpgradeCardList
					});
				}
			}

			if(UpdateIAPGeneralCard)
			{
				UpdateIAPGeneralCard = false;

				// The default setting is one-based, so subtracting one gives a list index; a
				// setting of 0 yields -1, meaning no IAP card unless the weighted pick below
				// replaces it.
				IAPCardIndex = GameSettingsManager.Setting.Defaults.WeedShopGeneralIAPCard -1;
				// Indices refer to the valid IAP settings only, matching the active card list,
				// which holds only valid IAPs.
				var SortedIAPZipList = GameSettingsManager.Setting.IAPCardSettingCollection
																		.Where(c => IAPManager.IsValidIAP(c))
																		.Select( (e, i) => new { IAPCardIndex = i, Element = e })
																		.Where(x => x.Element.ShowOnGeneralTab)
																		.Where(x => IAPUpgradeCardList.ActiveList.Count > x.IAPCardIndex)
																		.ToList();
				// Only IAP entries flagged for the General tab and whose index exists in the
				// active card list take part; one is drawn by ChanceStackRequest using each
				// entry's GeneralTabChances.
				if(SortedIAPZipList.Count > 0)
				{
					ChanceStackRequest<int> PossibleCards = new Settings.Helper.ChanceStackRequest<int>();
					foreach(var x in SortedIAPZipList)
					{
						PossibleCards.Add( new Settings.Helper.ChanceStackRequestItem<int>()
						{
							Chance = x.Element.GeneralTabChances,
							Item = x.IAPCardIndex
						} );
					}
					IAPCardIndex = PossibleCards.GetChanceItemByStack().Item;
				}
			}
			// On later refreshes in the same enable, the earlier index is reused, and it is
			// skipped if the IAP row has since become shorter.
			if(IAPCardIndex >= 0)
			{
				if(IAPUpgradeCardList.ActiveList.Count > IAPCardIndex)
				{
					Cards.Add( new SpecificCard()
					{
						Order = SpecificCard.Orders.IAP,
						CardSetting = IAPUpgradeCardList.ActiveList[IAPCardIndex].BaseCardSetting as BaseCardSetting,
						Preset = IAPCardComponentPreset,
						Pooler = IAPUpgradeCardList
					});
				}
			}

			CreateSpecificCards(Cards, GeneralUpgradeList, GeneralUpgradeCardList);

			// The General-tab advert is instantiated once, moved first in the list, and only
			// hidden after the sale ends.
			if(Sale2xFirstPurchaseManager.IsSaleActive)
			{
				if(GeneralTab2xSaleAdvert == null)
				{
					GeneralTab2xSaleAdvert = DiContainer.InstantiatePrefab(FirstPurchase2xAdvert, GeneralUpgradeList.transform);
					GeneralTab2xSaleAdvert.transform.SetAsFirstSibling();
					GeneralTab2xSaleAdvert.SetActiveOptimized(true);
				}
			}
			else if(GeneralTab2xSaleAdvert != null)
			{
				GeneralTab2xSaleAdvert.SetActiveOptimized(false);
			}

			// Unity cannot start a coroutine on an inactive GameObject, so the free crate card is
			// added only while the menu is active and no tutorial is running.
			if(gameObject.activeSelf && !PlayerStateManager.CurrentLocationState.IsTutorialActive)
			{
				StartCoroutine(CreateFreeCrateCard(GemUpgradeList));
			}
			// Both lists were sorted by Price, so the first entry is the cheapest card; these stay
			// null when their row was not rebuilt in this call, and then no price is sent.
			if(AvailableMoneyCards != null && AvailableMoneyCards.Count > 0)
			{
				BaseCardSetting MoneyCard = AvailableMoneyCards.FirstOrDefault();
				GameScene.ControllerSettings.PurchasableNotificationController.SetLeastCoinCard(MoneyCard.Price);
			}
			if(AvailableSeedCards != null && AvailableSeedCards.Count > 0)
			{
				BaseCardSetting CashCard = AvailableSeedCards.FirstOrDefault();
				GameScene.ControllerSettings.PurchasableNotificationController.SetLeastCashCard(CashCard.Price);
			}
			GameScene.ControllerSettings.PurchasableNotificationController.RefreshCardsNotifications();
		}

		/// <summary>
		/// A plot gem card is valid only when it passes the purchase limit check.
		/// </summary>
		protected bool IsValidPlotGemCard(GlobalGemCardSetting c)
		{
			if(c.IsPlotGemCard)
			{
				return IsValidGemCardLimit(c);
			}
			return false;
		}

		/// <summary>
		/// An offer card must use the GemOfferBundle booster and pass the purchase limit check.
		/// </summary>
		protected bool IsValidGemOfferCard(GlobalGemCardSetting c)
		{
			if(c.Booster.BoosterType == BoosterTypes.GemOfferBundle)
			{
				return IsValidGemCardLimit(c);
			}
			return false;
		}

		/// <summary>
		/// InstantCash cards are rejected during the tutorial and when their harvest cash is below
		/// 1. Offer bundles and plot gem cards are never regular gem cards.
		/// </summary>
		protected bool IsValidGemCard(GlobalGemCardSetting c)
		{
			if(PlayerStateManager.CurrentLocationState.IsTutorialActive && c.Booster.BoosterType == BoosterTypes.InstantCash)
			{
				return false;
			}
			if(c.Booster.BoosterType == BoosterTypes.InstantCash)
			{
				if(c.HarvestInformation.Cash < 1)
				{
					return false;
				}
			}
			if(c.Booster.BoosterType != BoosterTypes.GemOfferBundle && !c.IsPlotGemCard)
			{
				return IsValidGemCardLimit(c);
			}
			return false;
		}

		/// <summary>
		/// The purchase limit hides a card only when the setting asks for it; otherwise the card
		/// stays valid.
		/// </summary>
		protected bool IsValidGemCardLimit(GlobalGemCardSetting c)
		{
			if(c.HideWhenLimitReached)
			{
				return IsValidGemCardLimitNotReached(c);
			}
			return true;
		}
		/// <summary>
		/// A LimitPlayers of zero or less means no limit; with a limit of 3 and 3 purchases, the
		/// card counts as reached.
		/// </summary>
		protected bool IsValidGemCardLimitNotReached(GlobalGemCardSetting c)
		{
			if(c.LimitPlayers > 0 && PlayerStateManager.CurrentLocationState.GetGemCardPurchaseCount(c) >= c.LimitPlayers)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Waits to the end of the frame so the row just rebuilt exists. It then adds at most one
		/// free crate card, checking inactive children too, and puts it at the sibling index given
		/// in the settings.
		/// </summary>
		protected IEnumerator CreateFreeCrateCard(RectTransform Container)
		{
			yield return new WaitForEndOfFrame();
			if(FreeCrateCardManager.CheckToShow() && Container.GetComponentInChildren<FreeCrateCardComponent>(true) == null)
			{

				// The crate is looked up by the configured id; FirstOrDefault leaves StoreItem
				// null if no crate matches.
				string FreeCrateToShow = GameSettingsManager.Setting.Defaults.FreeCrateId;
				CrateStoreItem CrateToShow = GameSettingsManager.Setting.CrateStoreItems.Where(x => x.Id == FreeCrateToShow).FirstOrDefault();
				FreeCrateCardComponent c = DiContainer.InstantiatePrefabForComponent<FreeCrateCardComponent>(Resources.Load("Prefabs/Elements/[Preset] Free Crate Card") as GameObject, Container);
				// When the crate is not yet claimable, it is marked claimable and a cooldown is
				// started only if none is running.
				if(!PlayerStateManager.State.FreeCrateClaimable)
				{
					if(PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value <= 0.0)
					{
						PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value = GameSettingsManager.Setting.Defaults.FreeCrateCoolDownTime;
					}
					PlayerStateManager.State.FreeCrateClaimable = true;
				}
				c.StoreItem = CrateToShow;
				c.Refresh();
				c.gameObject.SetActive(true);
				c.transform.SetSiblingIndex(GameSettingsManager.Setting.Defaults.FreeCrateIndex);
			}
			yield break;
		}

		/// <summary>
		/// Releases the cards from the previous call, then pulls one card per complete entry in
		/// Order sequence. Each card comes from that entry's own row pooler and template but is
		/// parented under the General list.
		/// </summary>
		protected void CreateSpecificCards(List<SpecificCard> Cards, RectTransform Container, List<GameObject> Collection)
		{
			if(CachedCards != null)
			{
				CachedCards.ForEach(Items =>
				{
					Items.ReleaseGeneratedCard();
				});
			}
			Collection.Clear();
			// Entries missing a setting, template or pooler are skipped silently.
			Cards.OrderBy(x => x.Order).Where(x => x != null && x.CardSetting != null && x.Preset != null && x.Pooler != null).ForEach(CardContainer =>
			{
				CardComponent generatedCard = CardContainer.Pooler.Pull<CardComponent>(this.DiContainer, CardContainer.Preset, Container);
				generatedCard.Setup(CardContainer.CardSetting);
				generatedCard.gameObject.SetActive(true);
				Collection.Add(generatedCard.gameObject);
				CardContainer.SetGeneratedCard(generatedCard);
			});

			// Kept so the next call can release exactly these generated cards.
			CachedCards = Cards;
		}

		/// <summary>
		/// Lays the cards left to right from startingXOffset, anchoring each at the left middle and
		/// advancing by its width. For example, a start of 0 and two 250-wide cards gives positions
		/// 0 and 250 and returns 500. A null list returns 0 and leaves the container size
		/// unchanged.
		/// </summary>
		protected float CreateCards<TCard, TCardSetting>(  TCard PresetComponent, RectTransform Container, List<TCardSetting> Cards, PoolableCardList<TCard> Collection, float startingXOffset = 0.0f) where TCard : BaseCardComponent<TCardSetting> where TCardSetting : BaseCardSetting
		{
			if(Cards == null) return 0;
			List<int> PossibleInvalids = new List<int>();
			float pX = startingXOffset;

			for(int i = 0; i < Cards.Count; i++)
			{
				// Null settings take no slot, and their indices are removed from the caller's list
				// after the loop.
				if(Cards[i] == null)
				{
					PossibleInvalids.Add(i);
					continue;
				}
				
				TCard generatedCard = Collection.Pull<TCard>(DiContainer, PresetComponent, Container);

				(generatedCard.transform as RectTransform).pivot = new Vector2(0, 0.5f);
				(generatedCard.transform as RectTransform).anchorMin = new Vector2(0, 0.5f);
				(generatedCard.transform as RectTransform).anchorMax = new Vector2(0, 0.5f);
				(generatedCard.transform as RectTransform).anchoredPosition = new Vector2(pX, 0.0f);

				// Only CardComponent cards receive Setup; other card types are positioned and
				// shown without it.
				if(generatedCard is CardComponent && i >= 0 && i < Cards.Count && Cards[i] is BaseCardSetting)
				{
					(generatedCard as CardComponent).Setup((BaseCardSetting) (object)Cards[i] );
				}
				
				generatedCard.gameObject.SetActive(true);

				pX += (generatedCard.transform as RectTransform).sizeDelta.x;
			}

			// The container width becomes the end x, so it includes any starting offset passed in.
			AdjustContaineSizeAndRemoveInvalidCards(Container, pX, Cards, PossibleInvalids);

			return pX;
		}

		protected void AdjustContaineSizeAndRemoveInvalidCards<TCardSetting>(RectTransform Container, float pX, List<TCardSetting> Cards, List<int> InvalidCards)
		{
			// Removing from the highest index down keeps the lower indices valid; for invalid
			// indices [1, 3], index 3 is removed first and then 1.
			for(int i = InvalidCards.Count - 1; i >= 0; i--)
			{
				Cards.RemoveAt(InvalidCards[i]);
			}

			Container.sizeDelta = new Vector2(pX, 0.0f);
		}

		/// <summary>
		/// Templates come from the crop collection popup's jar container, so jar cards in the gem
		/// row are cloned from the popup's presets.
		/// </summary>
		protected ComponentPooler PoolerGetJarsByGemsCard
		{
			get
			{
				return GetPooler<GetJarsByGemsCard>(GameScene.ControllerSettings.PopupManager.CropCollection.JarsUnlockedContainer.PresetGetJarsByGemsCard);
			}
		}

		protected ComponentPooler PoolerGetGoldenJarCard
		{
			get
			{
				return GetPooler<GetGoldenJarCard>(GameScene.ControllerSettings.PopupManager.CropCollection.JarsUnlockedContainer.PresetGetGoldenJarCard);
			}
		}		

		/// <summary>
		/// Keyed by the card type; the prefab is used only when that type's pooler is first
		/// created, with GemUpgradeList as its parent.
		/// </summary>
		protected ComponentPooler GetPooler<TCard>(TCard Prefab) where TCard : BaseJarCard
		{
			Type type = typeof(TCard);
			if(!ComponentPoolers.ContainsKey(type))
			{
				ComponentPooler newPooler = ComponentPooler.Create<TCard>(DiContainer, GemUpgradeList, Prefab, 0);
				ComponentPoolers.Add( type, newPooler);
			}
			return ComponentPoolers[type];
		}

		/// <summary>
		/// Runs only once the jar store is unlocked. Each gem-priced jar item is created in the
		/// pooler for its type inside both poolers' Batch scopes, which are disposed together when
		/// the loop ends.
		/// </summary>
		protected void CreateJarCards()
		{
			if(!PlayerStateManager.CurrentLocationState.JarStoreUnlocked) return;

			List<JarStoreItem> Jars = GameSettingsManager.CurrentLocationSettings.JarStore
				.Where(x => x.Type == JarStoreItemType.GetGoldJarsByGems || x.Type == JarStoreItemType.GetJarsByGems)
				.ToList();
			using(PoolerGetJarsByGemsCard.Batch())
			using(PoolerGetGoldenJarCard.Batch())
			{
				foreach(JarStoreItem item in Jars)
				{
					ComponentPooler Pooler = null;
					if(item.Type == JarStoreItemType.GetGoldJarsByGems)
					{
						Pooler = PoolerGetGoldenJarCard;
					}
					else if(item.Type == JarStoreItemType.GetJarsByGems)
					{
						Pooler = PoolerGetJarsByGemsCard;
					}
					if(Pooler != null)
					{
						Pooler.CreateObject<BaseJarCard, JarStoreItem>(
							(Item, pJarItem) =>
							{
								// Copies the regular gem template's button sprite and text styling
								// so jar cards match the gem cards next to them.
								Item.BuyButton.GetComponent<Image>().sprite = GemCardComponentPreset.BuyButton.GetComponent<Image>().sprite;
								Item.TitleText.font = GemCardComponentPreset.TitleText.font;
								Item.TitleText.fontSharedMaterial = GemCardComponentPreset.TitleText.fontSharedMaterial;
								Item.TitleText.color = GemCardComponentPreset.TitleText.color;
								Item.TitleText.rectTransform.anchoredPosition = GemCardComponentPreset.TitleText.rectTransform.anchoredPosition;

								Item.DescriptionText.font = GemCardComponentPreset.MessageText.font;
								Item.DescriptionText.fontSharedMaterial = GemCardComponentPreset.MessageText.fontSharedMaterial;
								Item.DescriptionText.color = GemCardComponentPreset.MessageText.color;

								// Passes this menu as the IJarsCardController that the card
								// receives.
								Item.Setup(pJarItem, this);
							},
							item
						);
					}
				}
			}
		}

		public void CardHideCallBack()
		{
			Hide();
		}

		/// <summary>
		/// Shows the menu and opens the Gems tab.
		/// </summary>
		public void CardShowCallBack()
		{
			Show();
			SwitchTab(MenuTabs.Gems);
		}

		public void CardShowIAPMenu()
		{
			// Releases any earlier callback on the popup before setting a new one, so accepting
			// the popup switches to the IAP tab.
			GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup.ReleaseCallBack<NeedMoreGemsPopup>().SetAcceptCallBack<NeedMoreGemsPopup>(
				b =>
				{
					SwitchTab(MenuTabs.IAP);
				}).Show();
		}

		/// <summary>
		/// Deactivating the object stops Update, so the sale-end check pauses while the menu is
		/// hidden.
		/// </summary>
		public void Hide()
		{
			if(IsVisible)
			{
				IsVisible = false;
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Activating the object runs OnEnable, which refreshes any dirty rows.
		/// </summary>
		public void Show()
		{
			if(!IsVisible)
			{
				IsVisible = true;
				gameObject.SetActive(true);
			}

		}

		public GameObject SettingsActiveSprite;
		/// <summary>
		/// From Settings this returns to General. Otherwise SwitchTab first clears the sprite, and
		/// the toggle then turns it on.
		/// </summary>
		public void ToggleSettings()
		{
			if(CurrentTab == MenuTabs.Settings)
			{
				SwitchTabToGeneral();
			}
			else
			{
				SwitchTabToSettings();
				SettingsActiveSprite.SetActive(!SettingsActiveSprite.activeSelf);
			}
		}

		/// <summary>
		/// The analytics values are read before the flag is set, so the first visit reports a
		/// reward with the configured gem count and later visits report 0. The achievement and
		/// settings hooks run only on that first visit.
		/// </summary>
		public void FacebookClicked()
		{
			GameSettingsManager.OpenURL(GameSettingsManager.CurrentLocationDefaults.FacebookPageUrl);
			Dictionary<string, object> Parameter = new Dictionary<string, object>()
			{
				{"GemsRewarded", !PlayerStateManager.State.FacebookLiked},
				{"GemsCount", PlayerStateManager.State.FacebookLiked ? 0 : GameSettingsManager.CurrentLocationDefaults.FacebookLikeGemsReward}
			};
			AnalyticsManager.SendEvent("FacebookVisted", Parameter);
			if(!PlayerStateManager.State.FacebookLiked)
			{
				PlayerStateManager.State.FacebookLiked = true;
				AchievementManager.Processor.OnFacebookLike();
				SettingController.OnFacebookLike();
			}
		}

		/// <summary>
		/// Same flow as FacebookClicked, keyed on the Twitter follow flag.
		/// </summary>
		public void TwitterClicked()
		{
			GameSettingsManager.OpenURL(GameSettingsManager.CurrentLocationDefaults.TwitterPageUrl);
			Dictionary<string, object> Parameter = new Dictionary<string, object>()
			{
				{"GemsRewarded", !PlayerStateManager.State.TwitterFollowed},
				{"GemsCount", PlayerStateManager.State.TwitterFollowed ? 0 : GameSettingsManager.CurrentLocationDefaults.TwitterFollowGemsReward}
			};
			AnalyticsManager.SendEvent("TwitterVisited", Parameter);
			if(!PlayerStateManager.State.TwitterFollowed)
			{
				PlayerStateManager.State.TwitterFollowed = true;
				AchievementManager.Processor.OnTwitterFollow();
				SettingController.OnTwitterFollow();
			}
		}

		/// <summary>
		/// Same flow as FacebookClicked, keyed on the Instagram follow flag.
		/// </summary>
		public void InstragramClicked()
		{
			GameSettingsManager.OpenURL(GameSettingsManager.CurrentLocationDefaults.InstagramPageUrl);
			Dictionary<string, object> Parameter = new Dictionary<string, object>()
			{
				{"GemsRewarded", !PlayerStateManager.State.InstagramFollowed},
				{"GemsCount", PlayerStateManager.State.InstagramFollowed ? 0 : GameSettingsManager.CurrentLocationDefaults.InstagramFollowGemsReward}
			};
			AnalyticsManager.SendEvent("InstagramVisited", Parameter);
			if(!PlayerStateManager.State.InstagramFollowed)
			{
				PlayerStateManager.State.InstagramFollowed = true;
				AchievementManager.Processor.OnInstagramFollow();
				SettingController.OnInstagramFollow();
			}
		}

		/// <summary>
		/// Opens the page and logs the visit, with no reward flag involved.
		/// </summary>
		public void RedditClicked()
		{
			GameSettingsManager.OpenURL(GameSettingsManager.CurrentLocationDefaults.RedditPageUrl);
			AnalyticsManager.SendEvent("RedditVisited");
		}

		public void MerchandiseStoreClicked()
		{
			GameSettingsManager.OpenURL(GameSettingsManager.CurrentLocationDefaults.MerchandiseStoreUrl);
		}

		/// <summary>
		/// Stops when PromptIfOffline returns true; if the offer wall cannot be shown, the video
		/// error popup is displayed instead.
		/// </summary>
		public void FreeGemsClicked()
		{
			if(PlayerStateManager.PromptIfOffline()) return;
			if(!AdsManager.ShowOfferWall())
			{
				GameScene.ControllerSettings.PopupManager.ShowVideoError(true);
				return;
			}
		}

		/// <summary>
		/// Always clears the settings sprite first; an enum value with no case still becomes
		/// CurrentTab without changing the visible tab.
		/// </summary>
		public void SwitchTab(MenuTabs Tab)
		{
			SettingsActiveSprite.SetActive(false);
			switch (Tab)
			{
			case MenuTabs.General:
				TabContainer.SetTab(TabItemGeneral);
				break;
			case MenuTabs.Coins:
				TabContainer.SetTab(TabItemCoins);
				break;
			case MenuTabs.Cash:
				TabContainer.SetTab(TabItemCash);
				break;
			case MenuTabs.Gems:
				TabContainer.SetTab(TabItemGems);
				break;
			case MenuTabs.GemsPlot:
				TabContainer.SetTab(TabItemGemsPlot);
				break;
			case MenuTabs.GoldBar:
				TabContainer.SetTab(TabItemGoldBar);
				break;
			case MenuTabs.IAP:
				TabContainer.SetTab(TabItemIAP);
				break;
			case MenuTabs.Settings:
				TabContainer.SetTab(TabItemSettings);
				break;
			}
			CurrentTab = Tab;
		}
		public void SwitchTabToGeneral()
		{
			SwitchTab(MenuTabs.General);
		}

		public void SwitchTabToCoins()
		{
			SwitchTab(MenuTabs.Coins);
		}

		public void SwitchTabToCash()
		{
			SwitchTab(MenuTabs.Cash);
		}

		public void SwitchTabToGems()
		{
			SwitchTab(MenuTabs.Gems);
		}

		public void SwitchTabToGemsPlot()
		{
			SwitchTab(MenuTabs.GemsPlot);
		}

		public void SwitchTabToGoldBar()
		{
			SwitchTab(MenuTabs.GoldBar);
		}

		public void SwitchTabToIAP()
		{
			SwitchTab(MenuTabs.IAP);
		}

		public void SwitchTabToSettings()
		{
			SwitchTab(MenuTabs.Settings);
		}

		public void CardSuccessCallBack()
		{
			GameScene.ControllerSettings.PopupManager.ShowCropCollectionJars();
		}

		/// <summary>
		/// Zenject calls this [Inject] method to hand in the managers, which are stored in the
		/// fields below and used by the rest of the menu.
		/// </summary>
		[Inject]
		public void Construct(DiContainer diContainer, PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager, GameScene gameScene, Sale2xFirstPurchaseManager sale2xManager, IAPManager iapManager, AdsManager adsManager, AchievementManager achievementManager, FreeCrateCardManager freeCrateCardManager, LocationManager locationManager, AnalyticsManager analyticsManager, SubscriptionManager SubscriptionManager)
		{
			DiContainer = diContainer;
			PlayerStateManager = playerStateManager;
			GameSettingsManager = gameSettingsManager;
			GameScene = gameScene;
			IAPManager = iapManager;
			Sale2xFirstPurchaseManager = sale2xManager;
			AdsManager = adsManager;
			AchievementManager = achievementManager;
			FreeCrateCardManager = freeCrateCardManager;
			LocationManager = locationManager;
			AnalyticsManager = analyticsManager;
			this.SubscriptionManager = SubscriptionManager;
		}

		/// <summary>
		/// Set only by Construct.
		/// </summary>
		protected DiContainer DiContainer;
		protected PlayerStateManager PlayerStateManager;
		protected GameSettingsManager GameSettingsManager;
		protected GameScene GameScene;
		protected IAPManager IAPManager;
		protected Sale2xFirstPurchaseManager Sale2xFirstPurchaseManager;
		protected AdsManager AdsManager;
		protected AchievementManager AchievementManager;
		protected FreeCrateCardManager FreeCrateCardManager;
		protected LocationManager LocationManager;
		protected AnalyticsManager AnalyticsManager;
		protected SubscriptionManager SubscriptionManager;
	}
}
