/*
 * A tabbed popup for grow goals, the crate store and in-app purchases. On enable it opens the
 * Goals tab the first time only, then syncs goal cards with the player's slots and restores
 * opacity and input. Cards are created through the DiContainer so they receive injection, then
 * every card is rebound to a slot by index. BlockInput and FadeOutContainer serve a card's claim
 * flow; Show and OnEnable undo both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Localization;
using UnityEngine;
using Zenject;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Persisting;
using MelleVel.State;
using MelleVel.DataTypes;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.Settings;
using UnityEngine.UI;
using MelleVel.Facebook;
using MelleVel.GoalTournament;
using MelleVel.Scenes.Game.Controllers;
using TMPro;
using MelleVel.State.Elements;
using MelleVel.Scenes.Base;
using MelleVel.GrowGoal;

namespace MelleVel.Scenes.Game.Popups.GrowGoal
{
    public class GrowGoalPopup : BasePopup
    {
        public override InventoryFlag HasInventory { get { return InventoryFlag.All; } }
        public override GameInterfaceType? FixedLeftInterfaceType
        {
            get { return GameInterfaceType.Gameplay; }
        }
        public override GameInterfaceType InterfaceType
        {
            get { return GameInterfaceType.PopupGrowGoals; }
        }

        /// <summary>
        /// Ties one tab to its button, which is scaled, and to its assets, which are toggled
        /// together.
        /// </summary>
        [Serializable]
        public class TabSetting
        {
            public Tabs Tab;
            public Transform ButtonTransform;
            public GameObject[] Assets;
        }

        /// <summary>
        /// None means no tab chosen yet. OnEnable uses it to pick Goals once and keep the last tab
        /// on later openings.
        /// </summary>
        [Serializable] public enum Tabs { None, Goals, CrateStore, IAP }
        public Tabs ActiveTab { get; protected set; }

        /// <summary>
        /// Active while input must be blocked, such as during a claim's fade-out.
        /// </summary>
        public GameObject BlockInputRoot;
        public List<TabSetting> TabSettings;
        public Transform GrowGoalCardRoot;
        public GrowGoalCard GrowGoalCardPreset;

        public Transform CrateStoreCardRoot;
        public CrateStoreCard CrateStoreCardPreset;

        /// <summary>
        /// Scales for the selected tab's button and for the others.
        /// </summary>
        protected Vector3 ActiveTabButtonScale = new Vector3(1, 1, 1);
        protected Vector3 InactiveTabButtonScale = new Vector3(0.8f, 0.8f, 0.8f);

        protected CanvasGroup mCanvasGroup;

        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;
        protected StageManager StageManager;
        protected AdsManager AdsManager;
        protected FacebookManager FacebookManager;
        protected GoalTournamentManager GoalTournamentManager;
        protected GrowGoalManager GrowGoalManager;
        protected DiContainer DiContainer;
        protected GameScene GameScene;

        public void OnEnable()
        {
            if (ActiveTab == Tabs.None)
            {
                SwitchTabTo(Tabs.Goals);
            }

            RefreshGoals();
            ContainerAlpha = 1;

            UnblockInput();
        }


        /// <summary>
        /// Goals are assigned first so new goals appear in the cards. Counting includes inactive
        /// cards. Any missing cards are created, then each card up to the slot count is rebound.
        /// With 4 slots and 2 cards, 2 cards are made, then cards 0–3 are bound to slots 0–3. Cards
        /// beyond the slot count keep their old binding.
        /// </summary>
        public void RefreshGoals()
        {
            GrowGoalManager.AssignAvailableGoals();
            GrowGoalSlotCollection GrowGoalSlots = PlayerStateManager.State.GrowGoalSlots;

            GrowGoalCard[] UnassignedGoalCards = GrowGoalCardRoot.GetComponentsInChildren<GrowGoalCard>(true);
            int SlotsToAdd = GrowGoalSlots.Count - UnassignedGoalCards.Length;
            for (int i = 0; i < SlotsToAdd && i < GrowGoalSlots.Count; i++)
            {
                GrowGoalSlotState SlotState = GrowGoalSlots[i];

                // Creating the card through the container makes Zenject call
                // GrowGoalCard.Construct.
                GrowGoalCard GoalCard = DiContainer.InstantiatePrefabForComponent<GrowGoalCard>(GrowGoalCardPreset, GrowGoalCardRoot);
                GoalCard.Init(SlotState);
            }



            UnassignedGoalCards = GrowGoalCardRoot.GetComponentsInChildren<GrowGoalCard>(true);
            for(int i = 0; i < UnassignedGoalCards.Length && i < GrowGoalSlots.Count; i++)
            {
                GrowGoalCard GoalCard = UnassignedGoalCards[i];
                GrowGoalSlotState SlotState = GrowGoalSlots[i];

                GoalCard.Init(SlotState);
            }
        }




        /// <summary>
        /// Works like RefreshGoals, but counts only active cards. New cards get an item, but only
        /// the second loop calls Refresh on them.
        /// </summary>
        public void RefreshCrateStore()
        {
            List<CrateStoreItem> StoreItems = GameSettingsManager.Setting.CrateStoreItems;

            CrateStoreCard[] UnassignedCards = CrateStoreCardRoot.GetComponentsInChildren<CrateStoreCard>();

            int SlotsToAdd = StoreItems.Count - UnassignedCards.Length;
            for (int i = 0; i < SlotsToAdd && i < StoreItems.Count; i++)
            {
                CrateStoreItem StoreItem = StoreItems[i];
                CrateStoreCard Card = DiContainer.InstantiatePrefabForComponent<CrateStoreCard>(CrateStoreCardPreset, CrateStoreCardRoot);
                
                Card.StoreItem = StoreItem;
            }



            UnassignedCards = CrateStoreCardRoot.GetComponentsInChildren<CrateStoreCard>();
            for (int i = 0; i < UnassignedCards.Length && i < StoreItems.Count; i++)
            {
                CrateStoreCard Card = UnassignedCards[i];
                CrateStoreItem StoreItem = StoreItems[i];


                Card.StoreItem = StoreItem;
                Card.Refresh();
            }
        }







        /// <summary>
        /// Every listed tab is set to active or inactive. A tab with no entry, such as None, leaves
        /// every tab inactive.
        /// </summary>
        public void SwitchTabTo(Tabs tabToShow)
        {
            foreach (var tab in TabSettings)
            {
                bool activeTab = tab.Tab == tabToShow;

                tab.ButtonTransform.localScale = activeTab ? ActiveTabButtonScale : InactiveTabButtonScale;

                foreach (var asset in tab.Assets)
                {
                    asset.SetActive(activeTab);
                }
            }

            ActiveTab = tabToShow;
        }

        /// <summary>
        /// The goals and crate store tabs refresh their cards on switch; the IAP tab does not.
        /// </summary>
        public void SwitchToGoalsTab()
        {
            SwitchTabTo(Tabs.Goals);
            RefreshGoals();
        }
        public void SwitchToCrateStoreTab()
        {
            SwitchTabTo(Tabs.CrateStore);
            RefreshCrateStore();
        }
        public void SwitchToIAPTab()
        {
            SwitchTabTo(Tabs.IAP);
        }


        /// <summary>
        /// Accepting the need-more-gems prompt switches this popup to the IAP tab.
        /// </summary>
        public void ShowNeedMoreGems()
        {
            GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup
                .ReleaseCallBack<NeedMoreGemsPopup>()
                .SetAcceptCallBack<NeedMoreGemsPopup>(b => SwitchToIAPTab())
                .Show(true);
        }

        public void BlockInput()
        {
            BlockInputRoot.SetActive(true);
        }

        public void UnblockInput()
        {
            BlockInputRoot.SetActive(false);
        }

        /// <summary>
        /// The container stays transparent after fading; Show and OnEnable set it back to opaque.
        /// </summary>
        public void FadeOutContainer(float duration)
        {
            StartCoroutine(Animate_ContainerAlpha(1, 0, duration));
        }

        /// <summary>
        /// Restores opacity and input before showing, undoing any earlier claim fade.
        /// </summary>
        public override void Show(bool ForceShow = false, bool? OverrideHidePreviousPopup = null)
        {
            ContainerAlpha = 1;
            UnblockInput();
            base.Show(ForceShow, OverrideHidePreviousPopup);
        }


        /// <summary>
        /// Same interpolation as GrowGoalCard.Animate_CardAlpha, applied to the container.
        /// </summary>
        private IEnumerator Animate_ContainerAlpha(float startAlpha, float targetAlpha, float fadeDuration)
        {
            float t = 0;
            while (t <= fadeDuration && fadeDuration > 0)
            {
                ContainerAlpha = Mathf.Lerp(startAlpha, targetAlpha, t / fadeDuration);

                yield return new WaitForEndOfFrame();
                t += Time.smoothDeltaTime;
            }
            ContainerAlpha = targetAlpha;
        }


        /// <summary>
        /// CanvasGroup taken from the base popup's Container, cached after first lookup.
        /// </summary>
        protected CanvasGroup ContainerCanvas
        {
            get
            {
                if (mCanvasGroup == null)
                {
                    mCanvasGroup = Container.GetComponent<CanvasGroup>();
                }
                return mCanvasGroup;
            }
        }
        protected float ContainerAlpha
        {
            get { return ContainerCanvas.alpha; }
            set { ContainerCanvas.alpha = value; }
        }

        /// <summary>
        /// Zenject injection. The DiContainer is kept so RefreshGoals and RefreshCrateStore can
        /// create injected cards.
        /// </summary>
        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager, StageManager stageManager, AdsManager adsManager,
            FacebookManager facebookManager, GoalTournamentManager goalTournamentManager, GrowGoalManager growGoalManager, DiContainer diContainer, GameScene gameScene)
        {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            StageManager = stageManager;
            AdsManager = adsManager;
            FacebookManager = facebookManager;
            GoalTournamentManager = goalTournamentManager;
            GrowGoalManager = growGoalManager;
            DiContainer = diContainer;
            GameScene = gameScene;
        }
    }
}
