/*
 * Displays an admin-configured gift with an optional title and message and a list of items, then
 * grants the gifts when the player accepts. Show with a setting must run before the popup is
 * enabled, since OnEnable reads GiftSetting. On accept, saving of player state is paused, each
 * valid gift is applied and animated, and crate counts are collected in CrateGiftsRecieved. Two
 * chained coroutines then open the crates one popup at a time and show each Credit gift as a gold
 * bar popup. The popup hides itself and releases the save pause only at the end of that chain.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using DG.Tweening;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.Common.Layouts;
using MelleVel.Extensions;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.SpecialOffers;
using MelleVel.Localization;
using MelleVel.State;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Scenes.Game.Popups.Gift;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.DataTypes;
using MelleVel.State.Elements;


namespace MelleVel.Scenes.Game.Popups.AdminGift
{
    public class AdminGiftPopup : BasePopup
    {
        public GameObject ContainerTitle;

        public TextMeshProUGUI TextTitle;

        public TextMeshProUGUI TextMessage;

        public RectTransform ItemsContainer;

        public AdminGiftItem PresetItem;


        /// <summary>
        /// Backing field for ItemsPooler, built on first access.
        /// </summary>
        protected ComponentPooler mItemsPooler;

        /// <summary>
        /// Cached on the first RefreshPopupLayout call, inactive children included.
        /// </summary>
        protected LayoutAsChild[] mLayoutElements;


        protected GameSettingsManager GameSettingsManager;

		protected PlayerStateManager PlayerStateManager;

        protected AnalyticsManager AnalyticsManager;

        protected AssetResources AssetResources;

		protected DiContainer DiContainer;

        protected GameScene GameScene;


        public override InventoryFlag HasInventory
        {
            get { return InventoryFlag.All; }
        }
        
        public override GameInterfaceType? FixedLeftInterfaceType
        {
            get { return GameInterfaceType.Gameplay; }
        }

        /// <summary>
        /// Returns false; the popup closes itself through ManualHide at the end of the gold bar
        /// coroutine.
        /// </summary>
        protected override bool ManualHideTriggerAllowedDefault
        {
            get { return false; }
        }

		/// <summary>
		/// Crate counts summed per skin during OnAcceptClicked, consumed and cleared by
		/// WaitAndRewardCrate.
		/// </summary>
		protected Dictionary<CrateSkinType, int> CrateGiftsRecieved = new Dictionary<CrateSkinType, int>();


        protected AdminGiftSetting GiftSetting { get; set; }

        protected Action AcceptStartedCallBack { get; set; }

        /// <summary>
        /// Handle from pausing player state saves in OnAcceptClicked, disposed as the last step of
        /// WaitAndRewardGoldBar.
        /// </summary>
        protected IDisposable SaveLock { get; set; }


        /// <summary>
        /// Created lazily so the DiContainer injected by Construct is available when the pooler is
        /// built.
        /// </summary>
        public ComponentPooler ItemsPooler
        {
            get
            {
                if (mItemsPooler == null)
                {
                    mItemsPooler = ComponentPooler.Create<AdminGiftItem>(DiContainer, ItemsContainer, PresetItem);
                }
                return mItemsPooler;
            }
        }


        public void OnEnable()
        {
            // Sweeping first keeps items from an earlier showing from staying next to the new
            // ones.
            ItemsPooler.Sweep();

            // GiftSetting must already be set through the Show overload that takes a setting.
            bool tHasTitle = !string.IsNullOrEmpty(GiftSetting.Title);
            bool tHasMessage = !string.IsNullOrEmpty(GiftSetting.Message);

            ContainerTitle.SetActiveOptimized(tHasTitle);
            TextMessage.SetActiveOptimized(tHasMessage);

            if (tHasTitle)
            {
                TextTitle.SetLocalText(GiftSetting.Title);
            }

            if (tHasMessage)
            {
                TextMessage.SetLocalText(GiftSetting.Message);
            }

            List<AdminGiftItemSetting> tGifts = GiftSetting.ValidGifts;

            bool tHasGifts = tGifts.Count > 0;

            // With no valid gifts the whole item list is hidden rather than shown empty.
            ItemsContainer.SetActiveOptimized(tHasGifts);

            if (tHasGifts)
            {
                foreach (AdminGiftItemSetting tSetting in tGifts)
                {
                    // Each pooled item receives the popup's gift setting and its own item setting
                    // through OnItemSetup.
                    ItemsPooler.CreateObject<AdminGiftItem, AdminGiftItemSetting>(OnItemSetup, tSetting);
                }
            }

            // OnAcceptClicked deactivates the overlay and container, so each new showing turns
            // them back on.
            Overlay.gameObject.SetActive(true);
            Container.gameObject.SetActive(true);

            RefreshPopupLayout();
        }

        protected void OnItemSetup(AdminGiftItem Item, AdminGiftItemSetting Setting)
        {
            Item.Setup(GiftSetting, Setting);
        }

        protected void RefreshPopupLayout()
        {
            if (mLayoutElements == null)
                mLayoutElements = GetComponentsInChildren<LayoutAsChild>(true);

            if (mLayoutElements != null)
            {
                // Entries that are null, for example destroyed since caching, are skipped.
                mLayoutElements.ToList().ForEach((Item) =>
                {
                    if (Item != null)
                        Item.Refresh();
                });
            }
        }
        

        /// <summary>
        /// Staggers one flying animation per valid gift, each starting at screen centre with three
        /// pieces. The delay starts at 0.1 and grows by 0.4 per gift: the first gift starts at 0.2
        /// seconds, the second at 0.6, the third at 1.0. Gift types with no case here play nothing
        /// but still advance the delay.
        /// </summary>
        public void DOAnimateGifts()
        {
			float tOffsetSeconds = 0.1f;

            float tDelay = tOffsetSeconds;

			Vector3 tFromScreenPosition = GameScene.LayoutReferences.CenterScreenPosition;

            for (int i = 0; i < GiftSetting.ValidGifts.Count; i++)
            {
                AdminGiftItemSetting tSetting = GiftSetting.ValidGifts[i];

                tDelay += tOffsetSeconds;
                
				DooperParameters tParameters = new DooperParameters()
				{
					StartPosition = tFromScreenPosition,
						Count = 3,
						Delay = tDelay
				};

                switch (tSetting.Type)
                {
                    case GiftType.Coin:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(tParameters);
                        break;

                    case GiftType.Gem:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(tParameters);
                        break;

                    case GiftType.Jar:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(tParameters);
                        break;

                    case GiftType.GoldJar:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(tParameters);
                        break;

					case GiftType.Credit:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldBar(tParameters);
						break;

                    case GiftType.Seed:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(tParameters);
                        break;
                }

				tDelay += tOffsetSeconds * 3;
            }
        }

        public void OnAcceptClicked()
        {
			// Saving is paused before any state changes so the grants below are not saved
			// piecemeal while the popup runs.
			SaveLock = PlayerStateManager .PlayerStateSaveManager.Pause();

            // Runs before any gift is applied.
            AcceptStartedCallBack.Trigger();

            List<AdminGiftItemSetting> tGifts = GiftSetting.ValidGifts;


            Vector3 tFromScreenPosition = GameScene.LayoutReferences.CenterScreenPosition;


            foreach (AdminGiftItemSetting tSetting in tGifts)
            {
                // Coin and Seed need a non-null parsed currency above zero, Business needs a
                // non-empty value, and every other type needs ParsedInt above zero. An invalid
                // entry, such as a Gem with ParsedInt 0, gets neither an animation nor a grant.
                bool tValid = false;

                switch (tSetting.Type)
                {
	                    case GiftType.Coin:
	                    case GiftType.Seed:
	                        tValid = tSetting.ParsedCurrency != null && tSetting.ParsedCurrency > 0;
	                        break;
                    case GiftType.Business:
                        tValid = !string.IsNullOrEmpty(tSetting.Value);
                        break;

                    default:
                        tValid = tSetting.ParsedInt > 0;
                        break;
                }

                if (!tValid)
                    continue;


				// No delay is set, so these animations all start together, unlike the staggered
				// ones in DOAnimateGifts.
				DooperParameters tParameters = new DooperParameters()
				{
					StartPosition = tFromScreenPosition,
						Count = 3
				};

                switch (tSetting.Type)
                {
                    case GiftType.Coin:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(tParameters);
						PlayerStateManager.AddMoney(tSetting.ParsedCurrency, GiftSetting.LocationState);
                        break;

                    case GiftType.Seed:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(tParameters);
						PlayerStateManager.AddSeeds(tSetting.ParsedCurrency, GiftSetting.LocationState, true);
                        break;

                    case GiftType.Gem:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(tParameters);
						PlayerStateManager.AddGems(tSetting.ParsedInt, isPaid: false, doSave: true); 
                        break;

                    case GiftType.Jar:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(tParameters);
						PlayerStateManager.AddJar(tSetting.ParsedInt, GiftSetting.LocationState);
                        break;

                    case GiftType.GoldJar:
						GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(tParameters);
						PlayerStateManager.AddGoldJar(tSetting.ParsedInt, GiftSetting.LocationState);
                        break;

                    // Season, GemProfitMultiplier, Level and TimeSpent overwrite the stored value
                    // rather than adding to it.
                    case GiftType.Season:
						GiftSetting.LocationState.Season = tSetting.ParsedInt;
                        break;

                    case GiftType.GemProfitMultiplier:
						GiftSetting.LocationState.GemProfitMultiplier = tSetting.ParsedInt;
                        break;

                    case GiftType.Level:
						PlayerStateManager.State.PlayerLevel = tSetting.ParsedInt;

						// The experience controller reloads its levels and redraws the level
						// display so the new level shows at once.
						ExperienceController tExperienceController = GameScene.GetComponent<ExperienceController>();

						tExperienceController.LoadLevels();
						tExperienceController.DisplayUI(PlayerStateManager.State.PlayerLevel);


						GameScene.ControllerSettings.FlyingCoinController.DOAnimateStar(tParameters);

                        break;

                    case GiftType.TimeSpent:
						PlayerStateManager.State.TimeSpend = tSetting.ParsedInt;
                        break;

                    case GiftType.LEDProfit:
						GiftSetting.LocationState.GetBoost(BoostTypes.Lights).SetActiveBoostEffect(tSetting.ParsedInt);
                        break;

                    case GiftType.DJProfit:
						GiftSetting.LocationState.GetBoost(BoostTypes.Music).SetActiveBoostEffect(tSetting.ParsedInt);
						GiftSetting.LocationState.GetBoost(BoostTypes.Turntable).SetActiveBoostEffect(tSetting.ParsedInt);
                        break;

                    // Credit grants nothing here; WaitAndRewardGoldBar shows it after the crates.
                    case GiftType.Credit:
                        break;
                    case GiftType.Business:
						GiftSetting.LocationState.UnlockBusiness(tSetting.Value, UnlockedBusinessFrom.AdminGift);
                        break;
					// Crate gifts are mapped to a skin and only counted here; two WoodCrate
					// entries of 2 and 3 give Wood 5, which later opens five crate popups.
					case GiftType.WoodCrate:
					case GiftType.BronzeCrate:
					case GiftType.SilverCrate:
					case GiftType.GoldCrate:
						CrateSkinType tSkinType;
                        if (tSetting.Type == GiftType.GoldCrate)
						{
							tSkinType = CrateSkinType.Gold;
						}
						else if (tSetting.Type == GiftType.SilverCrate)
						{
							tSkinType = CrateSkinType.Silver;
						}
						else if (tSetting.Type == GiftType.BronzeCrate)
						{
							tSkinType = CrateSkinType.Bronze;
						}
						else
						{
							tSkinType = CrateSkinType.Wood;
						}
                        AddCrateReward(tSkinType, Count: tSetting.ParsedInt);
                        break;
                }
            }
			// Reported once per accept, however many gifts were valid.
			AnalyticsManager.OnAdminGiftRecieved();

            // Only the overlay and container are hidden; the popup object itself stays active,
            // which Unity needs for StartCoroutine and for the coroutines to keep running.
            Overlay.gameObject.SetActive(false);
            Container.gameObject.SetActive(false);

            StartCoroutine(WaitAndRewardCrate(waitDelay: 0.1f));
        }


        /// <summary>
        /// Adds to an existing count for the skin, or starts one.
        /// </summary>
        protected void AddCrateReward(CrateSkinType CrateType, int Count)
        {
			if (CrateGiftsRecieved.ContainsKey(CrateType))
			{
				CrateGiftsRecieved[CrateType] += Count;
			}
			else
			{
				CrateGiftsRecieved.Add(CrateType , Count);
			}
        }

		/// <summary>
		/// After the delay, opens each counted crate in turn and waits until the crate popup is no
		/// longer active before opening the next. The dictionary is cleared afterwards so a later
		/// accept starts from zero, and the gold bar coroutine is started last.
		/// </summary>
		protected IEnumerator WaitAndRewardCrate(float waitDelay)
        {            
			yield return new UnityEngine.WaitForSeconds(waitDelay);

			if(CrateGiftsRecieved.Count > 0)
			{
				foreach (KeyValuePair<CrateSkinType, int> Item in CrateGiftsRecieved)
				{
					CrateSetting tSetting = GameSettingsManager.Instance.Setting.Crates.FindByType(Item.Key);	
	                for (int iIndex = 0; iIndex < Item.Value; iIndex++)
	                {
	                    PopupManager.CrateOpenPopup.OpenCrate(
	                        CrateSetting:tSetting, 
	                            ForceShow:true,
	                            OverrideHidePreviousPopup:false, 
	                            LocationState:PlayerStateManager.State,
	                            CloseCallBack:null, 
	                            OverrideTrigger:null);
	
	                    // Gives the crate popup a frame to become active before the loop below
	                    // polls it.
	                    yield return new WaitForEndOfFrame();
	
	                    // Yielding once per frame until the crate popup closes keeps the crates
	                    // strictly one after another.
	                    while (PopupManager.CrateOpenPopup.IsActiveInHierarchy)
							yield return true;
	                }
				}

				CrateGiftsRecieved.Clear();
			}

            yield return new WaitForEndOfFrame();
            
			// Chained here so gold bar popups only appear after every crate popup has closed.
			StartCoroutine(WaitAndRewardGoldBar(waitDelay:0.1f));
        }

		protected IEnumerator WaitAndRewardGoldBar(float waitDelay)
		{
            // Each Credit entry is shown in turn through its own gold bar popup.
            List<AdminGiftItemSetting> GoldRewardsAchieved = 
                GiftSetting.ValidGifts.Where((r) => r.Type == GiftType.Credit).ToList();

			GamePopupManager PopupManager = GameScene.ControllerSettings.PopupManager;
			PopupManager.GoldBarRewardPopup.SetHidePreviousPopupOnShow(false);

			// Each gold bar popup is shown and then polled every frame until it closes, so they
			// appear one at a time.
			yield return new WaitForSeconds(waitDelay);
            foreach (AdminGiftItemSetting GoldRewardAchieved in GoldRewardsAchieved)
            {
                PopupManager.GoldBarRewardPopup.Show(RewardValue:GoldRewardAchieved.ParsedInt, ForceShow:true, 
                    EarnedFrom:GoldBarEarnedFrom.None);

                while (PopupManager.GoldBarRewardPopup.IsActiveInHierarchy)
                    yield return true;
            }
			yield return new WaitForEndOfFrame();

            // hide the popup
            ManualHide();

            // Releases the save pause taken in OnAcceptClicked, after every grant and reward popup
            // is done.
            SaveLock.SafeDispose();
		}


		/// <summary>
		/// Used by WaitAndRewardCrate; WaitAndRewardGoldBar reads the same manager into a local of
		/// the same name.
		/// </summary>
		protected GamePopupManager PopupManager
		{
			get
			{
				return GameScene.ControllerSettings.PopupManager;
			}
		}


        /// <summary>
        /// Stores the callback and setting before the base Show, because OnEnable reads GiftSetting
        /// when the popup is enabled.
        /// </summary>
        public void Show(PopupTrigger Trigger, AdminGiftSetting GiftSetting, Action AcceptStartedCallBack = null)
        {
            this.AcceptStartedCallBack = AcceptStartedCallBack;
            this.GiftSetting = GiftSetting;

            Show(Trigger);
        }


		/// <summary>
		/// Zenject calls this to inject the popup's dependencies.
		/// </summary>
		[Inject]
		public void Construct(
			PlayerStateManager playerStateManager,
			GameSettingsManager gameSettingsManager,
			AnalyticsManager analyticsManager,
			AssetResources assetResources,
			DiContainer diContainer,
			GameScene gameScene)
		{
			PlayerStateManager = playerStateManager;

			GameSettingsManager = gameSettingsManager;
			AnalyticsManager = analyticsManager;
			AssetResources = assetResources;
			DiContainer = diContainer;

            GameScene = gameScene;
		}
    }
}
