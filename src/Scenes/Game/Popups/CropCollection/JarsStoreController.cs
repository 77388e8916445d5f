using System;
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Scenes.Game.Popups.CropCollection.Elements;
using MelleVel.Extensions;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.Utils;
using TMPro;
using UnityEngine;
using UniRx;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CropCollection { 
    /// <summary>
    /// Handles the Prepare and Setup of the Jars Store - instantiate new Jar cards based on the Json Settings, link to them, listen for events, cleanup.
    /// </summary>
    public class JarsStoreController : MonoBehaviour,IJarsCardController
    {
        /// <summary>
        /// Card Prefabs
        /// </summary>
        public OpenJarCard PresetOpenJarCard;

        public OpenGoldJarCard PresetOpenGoldJarCard;

        public GetJarsByCoinsCard PresetGetJarsByCoinsCard;

        public GetJarsByGemsCard PresetGetJarsByGemsCard;

        public GetGoldenJarCard PresetGetGoldenJarCard;


        /// <summary>
        /// Controller
        /// </summary>
        public CropCollectionPopup ParentController;

        /// <summary>
        /// Container for the Cards
        /// </summary>
        public RectTransform ContainerCards;

        /// <summary>
        /// These are injected through Construct, which must run before OnEnable, because Refresh
        /// reads both managers.
        /// </summary>
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected DiContainer DiContainer;

        /// <summary>
        ///  Component Poolers - This class uses Component Poolers to create and destroy instances of the card, one per card type.
        /// </summary>
        protected Dictionary<Type, ComponentPooler> ComponentPoolers = new Dictionary<Type, ComponentPooler>();

        /// <summary>
        /// PoolerOpenJarCard
        /// </summary>
        protected ComponentPooler PoolerOpenJarCard { 
            get 
            {
                return GetPooler(PresetOpenJarCard);
            } 
        }

        /// <summary>
        /// PoolerOpenGoldJarCard
        /// </summary>
        protected ComponentPooler PoolerOpenGoldJarCard { 
            get 
            {
                return GetPooler(PresetOpenGoldJarCard);
            } 
        }
        /// <summary>
        /// PoolerGetJarsByCoinsCard
        /// </summary>
        protected ComponentPooler PoolerGetJarsByCoinsCard { 
            get 
            {
                return GetPooler(PresetGetJarsByCoinsCard);
            } 
        }

        /// <summary>
        /// PoolerGetJarsByGemsCard
        /// </summary>
        protected ComponentPooler PoolerGetJarsByGemsCard { 
            get 
            {
                return GetPooler(PresetGetJarsByGemsCard);
            } 
        }

        /// <summary>
        /// PoolerGetGoldenJarCard
        /// </summary>
        protected ComponentPooler PoolerGetGoldenJarCard { 
            get 
            {
                return GetPooler(PresetGetGoldenJarCard);
            } 
        }

        /// <summary>
        /// Cards are rebuilt every time the store opens, because the visible set depends on the
        /// current location's settings and jar counts.
        /// </summary>
        public void OnEnable()
        {
            Refresh();
        }

        /// <summary>
        /// Clear Cards and Re-Spawn them - This is need to evaluate Per location State Settings 
        /// </summary>
        protected void Refresh()
        {
            // Every pooler is batched at once, so all card types are rebuilt together in one pass.
            // The order follows the settings list.
            using(PoolerOpenJarCard.Batch())
            {
                using (PoolerOpenGoldJarCard.Batch())
                {
                    using (PoolerGetJarsByCoinsCard.Batch())
                    {
                        using (PoolerGetJarsByGemsCard.Batch())
                        {
                            using (PoolerGetGoldenJarCard.Batch())
                            {
                                List<JarStoreItem> JarCards = CurrentLocationSetting.JarStore;
                                // Card order follows the JarStore list in the location settings.
                                // Items that are filtered out or have an unknown type are skipped.
                                for (int iIndex = 0; iIndex < JarCards.Count; iIndex++)
                                {
                                    ComponentPooler mPooler = GetPoolerBySettings(JarCards[iIndex]);
                                    if(mPooler!=null)
                                        mPooler.CreateObject<BaseJarCard>((BaseJarCard Item) => { Item.Setup(JarCards[iIndex], this); });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get Predefined Pooler Component by Card Type 
        /// </summary>
        protected ComponentPooler GetPoolerBySettings(JarStoreItem Item)
        {
            // Returns null for hidden items and for any type not listed, and Refresh skips both.
            ComponentPooler Result = null;
            if (!IsValid(Item))
                return null;

            switch(Item.Type)
            {
                case JarStoreItemType.OpenJar:
                    Result = PoolerOpenJarCard;
                    break;
                case JarStoreItemType.OpenGoldJar:
                    Result = PoolerOpenGoldJarCard;
                    break;
                case JarStoreItemType.GetJarsByCoins:
                    Result = PoolerGetJarsByCoinsCard;
                    break;
                case JarStoreItemType.GetJarsByGems:
                    Result = PoolerGetJarsByGemsCard;
                    break;
                case JarStoreItemType.GetGoldJarsByGems:
                    Result = PoolerGetGoldenJarCard;
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Check if the cards is in a valid state, otherwise dont show it
        /// </summary>
        protected bool IsValid(JarStoreItem Item)
        {
            // Only the open cards have a condition. Every purchase card is always shown.
            switch(Item.Type)
            {
                //we only want Jar opening cards in the store if the player has jars in his inventory
                case JarStoreItemType.OpenJar:
                    // An open card for an empty inventory is not spawned at all. After the last
                    // jar is used, CardSuccessCallBack or the next open removes it.
                    return CurrentLocationState.Jars.Value>0;
                case JarStoreItemType.OpenGoldJar:
                    return CurrentLocationState.GoldJars.Value>0;
            }
            return true;
        }

        /// <summary>
        /// Get Pooler Factory
        /// </summary>
        protected ComponentPooler GetPooler<TCard>(TCard Prefab)  where TCard : BaseJarCard
        {
            // The key is the generic type, not the prefab's runtime type, so each preset field
            // maps to its own pooler.
            Type Key = typeof(TCard);

            if (!ComponentPoolers.ContainsKey(Key))
            {
                // Creating through the DiContainer lets pooled cards receive their [Inject]
                // members.
                ComponentPooler mPooler = ComponentPooler.Create<TCard>(DiContainer, ContainerCards, Prefab);
                ComponentPoolers.Add(Key, mPooler);
            }

            return ComponentPoolers[Key];
        }

        /// <summary>
        /// Gets a Card on Demand for External Implementations
        /// </summary>
        public BaseJarCard GetPreset(JarStoreItemType Type)
        {
            Diagnostics.LogError2("GetPreset: " + Type, new object[0]);
            BaseJarCard Result = null;
            switch (Type)
            {
                case JarStoreItemType.OpenJar:
                    Result = PresetOpenJarCard;
                    break;
                case JarStoreItemType.OpenGoldJar:
                    Result = PresetOpenGoldJarCard;
                    break;
                case JarStoreItemType.GetJarsByCoins:
                    Result = PresetGetJarsByCoinsCard;
                    break;
                case JarStoreItemType.GetJarsByGems:
                    Result = PresetGetJarsByGemsCard;
                    break;
                case JarStoreItemType.GetGoldJarsByGems:
                    Result = PresetGetGoldenJarCard;
                    break;                
                default:
                    // Unknown types throw here, whereas GetPoolerBySettings returns null and the
                    // card is skipped.
                    throw new Exception("Invalid JarCard Type: " + Type);
            }
            return Result;
        }        

        #region CardController
        /// <summary>
        /// Hides the popup to allow player to animate the card
        /// </summary>
        public void CardHideCallBack()
        {
            ParentController.CardHideCallBack();
        }

        /// <summary>
        /// After the card awards the inventory Refresh our cards to make sure we are showing the updated jar count.
        /// </summary>
        public void CardSuccessCallBack()
        {
            // The whole store is respawned, not just the one card, because a purchase can change
            // which open cards qualify.
            Refresh();
        }

        /// <summary>
        /// Shows the popup again 
        /// </summary>
        public void CardShowCallBack()
        {
            ParentController.CardShowCallBack();
        }

        /// <summary>
        /// Delegates to parent controller to show the IAP Menu
        /// </summary>
        public void CardShowIAPMenu()
        {
            ParentController.CardShowIAPMenu();
        }

        #endregion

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

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, DiContainer diContainer)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            DiContainer = diContainer;
        }
    }
}
