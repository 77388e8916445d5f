/*
 * Builds the decoration store popup's item cards once, on the first time the popup is enabled.
 * Construct receives the decoration manager, DI container, scene and player state through Zenject.
 * It must run before OnEnable, because OnEnable reads the decoration manager. For each store list,
 * and for the optional misc container, OnEnable filters the item settings by type and visibility,
 * sorts them by Order and clones CardPreset for each. Every card gets this popup, so it can call
 * ShowItemDescription. The default misc cards are only shown or hidden, not created.
 */
using MelleVel.Base;
using MelleVel.Common.Tabs;
using MelleVel.ItemDecoration;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.State;
using MelleVel.Extensions;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Settings;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.ItemDecoration.Popups
{
    public class ItemStorePopup : BasePopup
    {
        #region ATTRIBUTES
        public ItemDecorationCard CardPreset;
        public ItemStorePopupStoreList[] CardsContainer;
        public Transform MiscContainer;
        public List<DefaultItemDecorationCard> DefaultMiscCards;
        #endregion

        #region PROTECTED ATTRIBUTES
        protected bool IsSetup;
        protected DiContainer DiContainer;
        protected ItemDecorationManager ItemDecorationManager;
        protected GameScene GameScene;
        protected PlayerStateManager PlayerStateManager;
        #endregion

        #region PROPERTIES
        public override InventoryFlag HasInventory => InventoryFlag.All;
        public TabsContainer TabsContainer => gameObject.GetComponent<TabsContainer>();
        public override GameInterfaceType InterfaceType => GameInterfaceType.PopupCropCollection;
        /// <summary>
        /// A new array is built on every read, and the misc filter in OnEnable reads it once per
        /// item setting.
        /// </summary>
        public ItemDecorationType[] MiscItemTypes => new ItemDecorationType[]
                {
                    ItemDecorationType.Couch, ItemDecorationType.Kennel,
                };
        #endregion

        #region PUBLIC METHODS
        public void OnEnable()
        {
            // The update notification is cleared on every enable, including enables after the
            // cards already exist.
            ItemDecorationManager.ItemDecorationState.HasUpdatedNotification.Value = false;

            // Cards are built only on the first enable, so the type and visibility filters are
            // evaluated once, at that moment.
            if (!IsSetup)
            {
                for (int iCardIndex = 0; iCardIndex < CardsContainer.Length; iCardIndex++)
                {
                    // The visibility test reduces to "not hidden, or unlocked". A hidden item that
                    // is locked is skipped, and a hidden item that is unlocked is shown.
                    var Items = ItemDecorationManager.ItemCollectionSetting.Where(x =>
                    x.ItemType == CardsContainer[iCardIndex].ItemType)
                        .Where(x => !x.Hidden || x.Hidden && ItemDecorationManager.IsItemUnlocked(x))
                        .OrderBy(x => x.Order).ToList();

                    for (int i = 0; i < Items.Count; i++)
                    {
                        CreateCard(Items[i], CardsContainer[iCardIndex].Container);
                    }
                }

                //Setup Default Misc Cards
                foreach (var DefaultCard in DefaultMiscCards)
                {
                    // A default card stays active only when its type is Couch or Kennel.
                    bool IsActive = MiscItemTypes.Contains(DefaultCard.ItemType);
                    DefaultCard.gameObject.SetActiveOptimized(IsActive);

                }

                // The misc container is optional. With none set, Couch and Kennel items get no
                // cards.
                if (MiscContainer != null)
                {
                    var Items = ItemDecorationManager
                        .ItemCollectionSetting.Where(x => MiscItemTypes.Contains(x.ItemType))
                        .Where(x => !x.Hidden || x.Hidden && ItemDecorationManager.IsItemUnlocked(x))
                        .OrderBy(x => x.Order).ToList();

                    for (int i = 0; i < Items.Count; i++)
                    {
                        CreateCard(Items[i], MiscContainer);
                    }
                }

                IsSetup = true;
            }
        }
        #endregion

        #region PROTECTED METHODS

        /// <summary>
        /// Instantiating through the DI container lets the card's components receive injections.
        /// SetActive runs after Setup, so the clone shows even if the preset object is inactive.
        /// </summary>
        protected void CreateCard(ItemDecorationSetting itemSetting, Transform cardsContainer)
        {
            var Card = DiContainer.InstantiatePrefabForComponent<ItemDecorationCard>(
                   CardPreset.gameObject, cardsContainer);
            Card.Setup(itemSetting, this);
            Card.gameObject.SetActive(true);
        }

        /// <summary>
        /// TabsContainer is looked up with GetComponent on each access. The tab is selected by its
        /// key.
        /// </summary>
        protected void SwitchToIAPTab()
        {
            TabsContainer.SetTab("IAP");
        }

        #endregion

        public void ShowItemDescription(ItemDecorationSetting Setting)
        {
            GameScene.ControllerSettings.PopupManager.DecorationItemDescriptionPopup
            .Setup(Setting).Show();
        }

        #region INJECTION METHODS
        /// <summary>
        /// Injected construct method
        /// </summary>
        /// <param name="itemDecorationManager"></param>
        /// <param name="playerStateManager"></param>
        [Inject]
        public void Construct(ItemDecorationManager itemDecorationManager,
            DiContainer diContainer, GameScene gameScene, PlayerStateManager playerStateManager)
        {
            ItemDecorationManager = itemDecorationManager;
            DiContainer = diContainer;
            GameScene = gameScene;
            PlayerStateManager = playerStateManager;
        }
        #endregion
    }
}
