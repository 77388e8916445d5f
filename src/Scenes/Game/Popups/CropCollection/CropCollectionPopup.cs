/*
 * Runs the crop collection popup with three tabs: Crops, Jars and IAP. Each enable sets up the
 * jars panel for the locked or unlocked store, picks the Crops tab on first open, lays out one
 * BusinessSelectionItem per unlocked business in columns two items high, and fills the per-rarity
 * strain labels. Items are created once from PresetItem and reused by business key across enables.
 * It also handles the jars card callbacks, opens crop info for unlocked crops, and captures the
 * screen for sharing.
 */
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.Scenes.Game.Popups.CropCollection.Elements;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Localization;
using UnityEngine.UI;
using Zenject;

using UnityEngine;

using TMPro;
using MelleVel.Base;
using MelleVel.Scenes.Game.Popups.BusinessSelection;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;

namespace MelleVel.Scenes.Game.Popups.CropCollection
{
    public class CropCollectionPopup : BasePopup, IJarsCardController
    {
        public GameObject ShareContainer;
        public Transform ShareButton;
        public Transform CloseButton;

        public GameObject JarsLockedContainer;
        public TextMeshProUGUI JarsLockedDescriptionLabel;
        public JarsStoreController JarsUnlockedContainer;

        public Transform CropsButton;
        public Transform JarsButton;
        public Transform IAPButton;

        public GameObject[] CropsTabAssets;
        public GameObject[] JarsTabAssets;
        public GameObject[] IAPTabAssets;

        public BusinessSelectionItem PresetItem;

        public RectTransform ListContainer;

        public TextMeshProUGUI CommonCropCount;
        public TextMeshProUGUI UncommonCropCount;
        public TextMeshProUGUI RareCropCount;
        public TextMeshProUGUI EliteCropCount;
        public TextMeshProUGUI LegendaryCropCount;

        /// <summary>
        /// None means no tab has been chosen yet; OnEnable switches to Crops only in that case, so
        /// a reopened popup keeps its last tab.
        /// </summary>
        public Tabs ActiveTab;

        public override GameInterfaceType InterfaceType
        {
            get
            {
                return GameInterfaceType.PopupCropCollection;
            }
        }

        /// <summary>
        /// Maps each business key to its list item; it is filled lazily by CreatUpdateItems and
        /// never emptied here.
        /// </summary>
        public Dictionary<string, BusinessSelectionItem> BusinessItems
        {
            get; private set;
        }


        /// <summary>
        /// The chosen tab's button is drawn at full size and the others at 80 percent.
        /// </summary>
        protected Vector3 ActiveTabButtonScale = new Vector3(1f, 1f, 1f);
        protected Vector3 InactiveTabButtonScale = new Vector3(0.8f, 0.8f, 0.8f);

        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected LocationManager LocationManager;
        protected DiContainer DiContainer;
        protected GameScene GameScene;

        public override GameInterfaceType? FixedLeftInterfaceType
        {
            get
            {
                return GameInterfaceType.Gameplay;
            }
        }

        public override InventoryFlag HasInventory
        {
            get
            {
                return InventoryFlag.All;
            }
        }

        public void OnEnable()
        {
            // Exactly one of the two jar panels is active, depending on whether the jar store is
            // unlocked.
            JarsLockedContainer.SetActiveOptimized(!CurrentLocationState.JarStoreUnlocked);
            JarsUnlockedContainer.SetActiveOptimized(CurrentLocationState.JarStoreUnlocked);

            if(!CurrentLocationState.JarStoreUnlocked)
            {
                // Builds the locked-store text from the non-zero jar counts: 3 jars and 1 gold jar
                // give "3 <jar name> AND 1 <gold jar name>", and both at zero give "No Jars". The
                // result replaces {unopened-jar-count} in the localized message.
                var jarCountParts = new List<string>();

                var jarCount = CurrentLocationState.Jars.Value;
                if(jarCount > 0)
                {
                    jarCountParts.Add(jarCount + " " + LocalizationManager.Resolve("[#Names.Currency.Jar.Many]"));
                }

                var goldJarCount = CurrentLocationState.GoldJars.Value;
                if(goldJarCount > 0)
                {
                    jarCountParts.Add(goldJarCount + " " + LocalizationManager.Resolve("[#Names.Currency.GoldJar]"));
                }

                var jarCountString = "No Jars";

                if(jarCountParts.Count > 0)
                {
                    jarCountString = String.Join(" AND ", jarCountParts.ToArray());
                }

                JarsLockedDescriptionLabel.SetLocalText(LocalizationManager.Resolve("[#Popups.Jars.LockedMessage]").Replace("{unopened-jar-count}", jarCountString));
            }

            if(ActiveTab == Tabs.None)
            {
                SwitchTabTo(Tabs.Crops);
            } 

            // Sorts unlocked businesses by Order, breaks ties by their original position, and
            // pairs each with its state looked up by key.
            CreatUpdateItems(CurrentLocationState.UnlockedBusinessSettings
                .Select((e, i) => new { Element = e, Index = i })
                .OrderBy(e => e.Element.Order)
                .ThenBy(e => e.Index)
                .Select(x =>
                {
                    return new CropCollectionBusinessTuple()
                    {
                        BusinessSetting = x.Element,
                        BusinessState = CurrentLocationState.BusinessStates.GetByKey(x.Element.Key)
                    };
                })
                .ToList()
                );

           // Restores the share button, which ShareButtonClicked hides during a capture.
           ShareButton.gameObject.SetActive(true);
            
            RefreshCards();
        }

        protected void RefreshCards()
        {
        }

        void CreatUpdateItems(List<CropCollectionBusinessTuple> BusinessSettingCollection)
        {
            if (BusinessItems == null)
            {
                BusinessItems = new Dictionary<string, BusinessSelectionItem>();
            }

            var columnCount = 2f;
            var maxRight = 0f;

            for (int i = 0; i < BusinessSettingCollection.Count; i++)
            {


                var currentCropCollectionBusinessTuple = BusinessSettingCollection[i];
                var BusinessSetting = currentCropCollectionBusinessTuple.BusinessSetting;
                var BusinessState = currentCropCollectionBusinessTuple.BusinessState;
                // The first time a key is seen, an item is cloned from PresetItem into
                // ListContainer and injected so its dependencies are set; later enables reuse it.
                // Items whose business is missing from the list are left as they are.
                if (!BusinessItems.ContainsKey(BusinessSetting.Key))
                {
                    var instanceGO = Instantiate(PresetItem.gameObject, ListContainer, false);
                    DiContainer.InjectGameObject(instanceGO);

                    BusinessItems.Add(BusinessSetting.Key, instanceGO.GetComponent<BusinessSelectionItem>());
                }

                BusinessItems[BusinessSetting.Key].Setup(BusinessSetting, BusinessState, On_BusinessSelectionItemClicked, BusinessDisplayType.StrainsCollection);
                BusinessItems[BusinessSetting.Key].gameObject.SetActive(true);

                var rectTransform = BusinessItems[BusinessSetting.Key].GetComponent<RectTransform>();
                // With anchors and pivot at the top-left, anchoredPosition is the item's top-left
                // corner.
                rectTransform.anchorMin = new Vector2(0f, 1f);
                rectTransform.anchorMax = new Vector2(0f, 1f);
                rectTransform.pivot = new Vector2(0f, 1f);
                //cell size = width/height. position of first cell = 0/0
                var row = Mathf.CeilToInt((i + 1f) / columnCount) - 1;
                var column = Mathf.FloorToInt(i % columnCount);
                // Indexes 0, 1, 2, 3 give row 0, 0, 1, 1 and column 0, 1, 0, 1. Each pair is
                // stacked one above the other, and each new pair moves one item width to the
                // right: left is row times width, and top is minus column times height.
                var left = (row) * rectTransform.sizeDelta.x;
                var top = -(column) * rectTransform.sizeDelta.y;
                rectTransform.anchoredPosition = new Vector2(left, top);
                // maxRight follows the last item, so the container width becomes that item's right
                // edge. Five items of width 200 end at left 400, giving width 600; an empty list
                // gives width 0.
                maxRight = left + rectTransform.sizeDelta.x;
            }
            ListContainer.sizeDelta = new Vector2(maxRight, ListContainer.sizeDelta.y);

            // Each rarity label shows the status string that the location state reports for that
            // tier.
            var commonString = CurrentLocationState.GetStrainStatus(BusinessTreeTypes.Common);
            var uncommonString = CurrentLocationState.GetStrainStatus(BusinessTreeTypes.Uncommon);
            var rareString = CurrentLocationState.GetStrainStatus(BusinessTreeTypes.Rare);
            var eliteString = CurrentLocationState.GetStrainStatus(BusinessTreeTypes.Elite);
            var legendaryString = CurrentLocationState.GetStrainStatus(BusinessTreeTypes.Legendary);

            CommonCropCount.SetLocalText(commonString);
            UncommonCropCount.SetLocalText(uncommonString);
            RareCropCount.SetLocalText(rareString);
            EliteCropCount.SetLocalText(eliteString);
            LegendaryCropCount.SetLocalText(legendaryString);
        }

        /// <summary>
        /// Scales the tab buttons, shows only the chosen tab's assets, and shows the share area
        /// only on Crops. Passing None shrinks every button and hides the assets of every tab.
        /// </summary>
        public void SwitchTabTo(Tabs tab)
        {
            CropsButton.transform.localScale = tab == Tabs.Crops ? ActiveTabButtonScale : InactiveTabButtonScale;
            JarsButton.transform.localScale = tab == Tabs.Jars ? ActiveTabButtonScale : InactiveTabButtonScale;
            IAPButton.transform.localScale = tab == Tabs.IAP ? ActiveTabButtonScale : InactiveTabButtonScale;

            for (var i = 0; i < CropsTabAssets.Length; i++)
            {
                CropsTabAssets[i].SetActive(tab == Tabs.Crops);
            }

            for (var i = 0; i < JarsTabAssets.Length; i++)
            {
                JarsTabAssets[i].SetActive(tab == Tabs.Jars);
            }

            for (var i = 0; i < IAPTabAssets.Length; i++)
            {
                IAPTabAssets[i].SetActive(tab == Tabs.IAP);
            }

            ShareContainer.SetActive(tab == Tabs.Crops);

            ActiveTab = tab;
        }

        public void SwitchToCropsTab()
        {
            SwitchTabTo(Tabs.Crops);
        }
        
        public void SwitchToJarsTab()
        {
            SwitchTabTo(Tabs.Jars);
        }

        public void SwitchToIAPTab()
        {
            SwitchTabTo(Tabs.IAP);
        }

        public void CardHideCallBack()
        {
            ManualHide();
        }

        /// <summary>
        /// Switches to Jars before showing, so the popup opens on the jars tab when reached this
        /// way.
        /// </summary>
        public void CardShowCallBack()
        {
            SwitchTabTo(Tabs.Jars);
            Show();
        }

        public void CardShowIAPMenu()
        {
            // When the gems popup is accepted, this popup switches to its IAP tab.
            GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup.ReleaseCallBack<NeedMoreGemsPopup>().SetAcceptCallBack<NeedMoreGemsPopup>((b) =>
            {
                SwitchToIAPTab();
            }).Show(true);
        }
        
        public void CardSuccessCallBack()
        {
        }

        void On_BusinessSelectionItemClicked(BusinessSelectionItem itemClicked)
        {
            // Crops still at the Locked rarity do not open the info popup.
            if (itemClicked.BusinessState.BusinessTreeState.CurrentRarity != BusinessTreeTypes.Locked)
            {
                GameScene.ControllerSettings.PopupManager.CropInfoPopup.ShowForCrop(itemClicked.BusinessSetting);
            }
        }

        public void ShareButtonClicked()
        {
            // Hidden for the capture and shown again in OnCaptureComplete; the close and share
            // buttons and the parent canvases are passed to the capture call.
            ShareButton.gameObject.SetActive(false);
            GameScene.CaptureController.CaptureScreen(OnCaptureComplete, new Transform[] { CloseButton, ShareButton }, gameObject.GetComponentsInParent<Canvas>());
        }

        protected void OnCaptureComplete(Sprite processedSprite)
        {
            ShareButton.gameObject.SetActive(true);

            // A null sprite skips the share popup; the share button is restored either way.
            if (processedSprite != null)
            {
                GameScene.ControllerSettings.PopupManager.ScreenshotSharePopup.Show(processedSprite, true);
            }
        }

        protected LocationGameSettings CurrentLocationSetting
        {
            get
            {
                return GameSettingsManager.CurrentLocationSettings;
            }
        }

        protected GrowLocationState CurrentLocationState
        {
            get
            {
                return PlayerStateManager.CurrentLocationState;
            }
        }

        /// <summary>
        /// Zenject calls this to supply the managers used by the popup.
        /// </summary>
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, LocationManager locationManager, DiContainer diContainer, GameScene gameScene)
        {
            PlayerStateManager = playerStateManager;
            GameScene = gameScene;
            GameSettingsManager = gameSettingsManager;
            DiContainer = diContainer;
            LocationManager = locationManager;
        }

        public enum Tabs
        {
            None, Crops, Jars, IAP
        }
    }
}
