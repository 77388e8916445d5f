/*
 * Drives the destination event progress popup in one of two layouts, chosen on enable. While the
 * event is active, it shows every reward card and the time remaining. Once the event has ended
 * with uncollected rewards, it shows the earned cards with staggered appear animations. Unearned
 * cards are moved into an extra-time offer area or destroyed. Collect pauses player-state saving
 * and then chains coroutines: card collect animations, one crate-open popup per crate recorded
 * through AddCrateReward, a gold bar popup for the summed credit rewards, and finally the callback
 * given to SetupForCollect. The save lock is released only at the end of that chain.
 */
using MelleVel.Base;
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Popups;
using MelleVel.Extensions;
using MelleVel.IAP;
using MelleVel.Location;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;
using MelleVel.Assets;

namespace MelleVel.Scenes.Game.Popups.DestinationEvent
{

    public class DestinationEventProgressPopup : BaseDestinationEventPopup
    {

        public GameObject BuyExtraTimeCloseButton;

        public GameObject TimeRemainingRoot;

        public GameObject CloseButton;

        public GameObject CollectButton;

        public GameObject JarsButton;

        public GameObject BuyExtraTimeButton;

        public Transform CollectRewardCardsRoot;

        public Transform RewardCardsRoot;

        public Transform UnearnedRewardRoot;

        public Transform UnearnedRewardCardsRoot;

        public float AutoScrollRightPosition;

        public CanvasGroup PopupCanvasGroup;

        public GameObject CollectRewardsRoot;

        public Dictionary<CrateSkinType, int> CrateRewardsAchieved = new Dictionary<CrateSkinType, int>();

        public DestinationEventRewardCard RewardCardPreset;


        protected float CardsDelay = 0.1f;

        private bool WasInProgressLastFrame = true;

        protected Action<DestinationEventSetting> ContinueCallBack;

        protected DiContainer DiContainer;

        protected DestinationEventManager DestinationEventManager;

        protected GameSettingsManager GameSettingsManager;

        protected PlayerStateManager PlayerStateManager;

        protected LocationManager LocationManager;

        protected GameScene GameScene;

        protected AnalyticsManager AnalyticsManager;

        protected IAPManager IAPManager;


        public override InventoryFlag HasInventory
        {
            get
            {
                // While the event is not collectible, the inventory bar shows currency only;
                // otherwise it shows everything.
                return (!EventSetting.IsCollectible) ? InventoryFlag.InventoryCurrencyVisible : InventoryFlag.All;
            }
        }

        public override GrowLocationState InventoryState => PlayerStateManager.State;


        public void OnEnable()
        {
            // If the event is neither active nor holding uncollected rewards, neither layout is
            // built and only the later steps run.
            if (EventSetting.IsActive)
            {
                ShowInProgress();
            }
            else if (EventState.PlayerHasUncollectedReward)
            {
                ShowReadyToCollect();
            }
            BuyExtraTimeCloseButton.SetActiveOptimized(false);
            // The flag is set before the coroutine starts, so the automatic scroll happens once
            // per event state, not on every open.
            if (!EventState.HasScrolledToEndOfRewards)
            {
                EventState.HasScrolledToEndOfRewards = true;
                StartCoroutine(Wait_ScrollRight());
            }
        }


        /// <summary>
        /// Returns the popup so the call can be chained. The callback runs at the end of the
        /// collect sequence and receives the event setting.
        /// </summary>
        public DestinationEventProgressPopup SetupForCollect(Action<DestinationEventSetting> pContinueCallBack)
        {
            ContinueCallBack = pContinueCallBack;
            return this;
        }

        public bool AllowBuyExtendTime
        {
            get
            {
                bool HasSetting = EventSetting.TimeExtension != null;
                bool IsAllowed = EventSetting.EventState.IsExtendTimeAllowed;
                // True when at least one reward's cash requirement is within lifetime earnings.
                // For example, with requirements 100 and 500 and earnings of 300, the 100 reward
                // counts, so the result is true.
                bool EventHasRewards = (EventSetting.Rewards.Where((DestinationEventReward x) => x.CashRequirement <= EventState.LifeTimeCashEarning).Count() > 0);
                // Extra time can be offered only when a time extension is configured, something
                // was earned, extra time has not been bought yet, and the event state allows it.
                return HasSetting && EventHasRewards && !EventSetting.EventState.HasBoughtExtraTime && IsAllowed;
            }
        }

        private void ShowReadyToCollect()
        {
            // Refreshes every location component, including inactive ones, against the player's
            // current state before the collection screen is laid out.
            GameScene.RootElements.GetComponentsInChildren<BaseLocationComponent>(true).ToList().ForEach(delegate (BaseLocationComponent Component)
            {
                Component.ShowForLocation(PlayerStateManager.State);
            });
            TimeRemainingRoot.SetActive(false);
            CloseButton.SetActive(false);
            // Blocks manual hiding, so the player must leave through Collect.
            IsManualHideTriggerAllowed.SetValueAndForceNotify(false);
            CloseButton.SetActive(false);
            PopupCanvasGroup.gameObject.SetActive(false);
            CollectButton.SetActive(false);
            EnableButtons(false);
            JarsButton.SetActive(false);
            CollectRewardsRoot.SetActive(false);
            // Fills the collect root with cards set up as collectible. This builds the array the
            // loop below works through.
            RefreshRewardList(CollectRewardCardsRoot, true);
            DestinationEventRewardCard[] RewardCards = CollectRewardCardsRoot.GetComponentsInChildren<DestinationEventRewardCard>(includeInactive: true);
            if (AllowBuyExtendTime)
            {
                // Clears cards left in the unearned area by an earlier run before unearned cards
                // are moved there again.
                UnearnedRewardCardsRoot.GetComponentsInChildren<DestinationEventRewardCard>(includeInactive: true).ToList().ForEach(delegate (DestinationEventRewardCard Item)
                {
                    Item.gameObject.SetActiveOptimized(false);
                    Destroy(Item.gameObject);
                });
            }
            // Ends up as the appear delay of the last earned card, which times the Collect button.
            float CardsAnimationTimePassed = 0f;
            for (int iCardIndex = 0; iCardIndex < RewardCards.Length; iCardIndex++)
            {
                DestinationEventRewardCard CardItem = RewardCards[iCardIndex];
                // The action runs right away within the same iteration, so it reads the current
                // index. It shrinks the card's first child almost to zero and schedules
                // Wait_ShowCard to restore it after index × CardsDelay. Only earned cards update
                // the animation time. When CardsDelay is 0, nothing is shrunk or scheduled.
                Action<bool> PositionCardForAppear = delegate (bool Collectible)
                {
                    if (CardsDelay > 0f)
                    {
                        CardItem.transform.GetChild(0).localScale = new Vector3(0.001f, 0.001f, 0.001f);
                        StartCoroutine(Wait_ShowCard(CardItem, (float)iCardIndex * CardsDelay));
                        if (Collectible)
                        {
                            CardsAnimationTimePassed = (float)iCardIndex * CardsDelay;
                        }
                    }
                };
                CardItem.CashRequirementRoot.SetActive(false);
                CardItem.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                // A card is unearned when its requirement is above lifetime earnings. It is moved
                // to the offer area if extra time can be bought, and destroyed otherwise.
                if (CardItem.Reward.CashRequirement > EventState.LifeTimeCashEarning)
                {
                    UnearnedRewardRoot.gameObject.SetActiveOptimized(AllowBuyExtendTime);
                    if (AllowBuyExtendTime)
                    {
                        CardItem.transform.SetParent(UnearnedRewardCardsRoot);
                        PositionCardForAppear(obj: false);
                    }
                    else
                    {
                        CardItem.gameObject.SetActive(false);
                        Destroy(CardItem.gameObject);
                    }
                }
                else
                {
                    PositionCardForAppear(obj: true);
                }
            }
            RemoveHUDElements();
            CollectRewardsRoot.SetActive(true);
            // With CardsDelay 0.1 and the last earned card at index 3, the button waits 0.3 + 0.3
            // = 0.6 s. If only index 0 is earned, the time stays 0 and the button shows at once.
            float AdjustedCollectButtonDelay = 0f;
            if (CardsAnimationTimePassed > 0f)
            {
                AdjustedCollectButtonDelay = CardsAnimationTimePassed + 0.3f;
            }
            StartCoroutine(Wait_ShowCollectButton(AdjustedCollectButtonDelay));
        }

        private void ShowInProgress()
        {
            TimeRemainingRoot.SetActive(true);
            CloseButton.SetActive(true);
            RefreshRewardList(RewardCardsRoot, IsCollectible: false);
            // Location defaults can hide the cash milestone labels on the in-progress cards.
            if (!GameSettingsManager.CurrentLocationDefaults.ShowEventCashMilestones)
            {
                DestinationEventRewardCard[] EventCards = RewardCardsRoot.GetComponentsInChildren<DestinationEventRewardCard>(includeInactive: true);
                for (int b = 0; b < EventCards.Length; b++)
                {
                    EventCards[b].CashRequirementRoot.SetActive(false);
                }
            }
        }

        public void BuyExtraTimeClick()
        {
            DestinationEventManager.ShowEventTimeExtendPopup(EventSetting);
        }

        public void OnClickBuyExtraTimeCloseButton()
        {
            LocationManager.TravelTo();
        }


        protected void EnableButtons(bool Status)
        {
            BuyExtraTimeCloseButton.SetActiveOptimized(Status);
            BuyExtraTimeButton.SetActiveOptimized(Status);
        }

        /// <summary>
        /// After the delay, this shows Collect and decides whether the extra-time buttons appear.
        /// They appear only if unearned cards actually ended up in the offer area. The analytics
        /// event fires once per event state, guarded by HasSeenBuyExtraTime.
        /// </summary>
        private IEnumerator Wait_ShowCollectButton(float delay)
        {
            yield return new WaitForSeconds(delay);
            CollectButton.SetActive(true);
            if (AllowBuyExtendTime)
            {
                DestinationEventRewardCard[] RewardCards = UnearnedRewardCardsRoot.GetComponentsInChildren<DestinationEventRewardCard>(includeInactive: true);
                if (RewardCards.Length <= 0)
                {
                    UnearnedRewardRoot.gameObject.SetActive(false);
                    EnableButtons(false);
                }
                else
                {
                    EnableButtons(true);
                    if (!EventSetting.EventState.HasSeenBuyExtraTime)
                    {
                        EventSetting.EventState.HasSeenBuyExtraTime = true;
                        var TimeExtension = EventSetting.TimeExtension;
                        AnalyticsManager.SendEvent("Purchased Extra Time Shown", new Dictionary<string, object>
                        {
                            {
                                "CurrencyType",
                                TimeExtension.CurrencyType.ToString()
                            },
                            {
                                "GemsPrice",
                                TimeExtension.DefaultPrice.ToString()
                            },
                            {
                                "ProductID",
                                IAPManager.GetActiveID(TimeExtension)
                            },
                            {
                                "EventID",
                                EventSetting.EventState.JoinedEventId
                            },
                            {
                                "TimeDuration",
                                TimeExtension.Duration
                            }
                        });
                    }
                }
            }
            else
            {
                EnableButtons(false);
            }
            // Zeroing the delay makes later layouts in this popup's lifetime skip the staggered
            // appear and show cards at full size.
            CardsDelay = 0f;
        }

        private IEnumerator Wait_ShowCard(DestinationEventRewardCard card, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Unity's bool conversion skips cards that were destroyed while the coroutine was
            // waiting.
            if ((bool)card && (bool)card.gameObject)
            {
                card.transform.GetChild(0).localScale = Vector3.one;
                card.AnimateAppear();
            }
        }
        private IEnumerator Wait_ShowBuyTimeCard(GameObject card, float delay)
        {
            yield return new WaitForSeconds(delay);
            card.SetActive(true);
        }

        private IEnumerator Wait_CollectCard(DestinationEventRewardCard card, float delay)
        {
            yield return new WaitForSeconds(delay);
            if ((bool)card && (bool)card.gameObject)
            {
                card.AnimateCollect();
            }
        }

        /// <summary>
        /// Last step of the collect chain: the continue callback runs, if one was set, before the
        /// save lock taken in CollectClick is released.
        /// </summary>
        private IEnumerator Wait_ThenBackToMainFarm(float delay, IDisposable SaveLock)
        {
            yield return new WaitForSeconds(delay);
            if (ContinueCallBack != null)
            {
                ContinueCallBack(EventSetting);
            }
            SaveLock.SafeDispose();
        }

        private IEnumerator Wait_ScrollRight()
        {
            // Waits for the end of the frame so the layout exists before the scroll position is
            // set.
            yield return new WaitForEndOfFrame();
            ScrollRect scrollRect = GetComponentInChildren<ScrollRect>();
            if (scrollRect != null)
            {
                scrollRect.horizontalNormalizedPosition = AutoScrollRightPosition;
            }
        }

        /// <summary>
        /// First adds injected card instances until there are as many cards as rewards. Then it
        /// pairs cards and rewards by index. With 5 rewards and 2 existing cards, it creates 3
        /// cards and then sets up all 5 in reward order. Cards beyond the reward count are left
        /// untouched.
        /// </summary>
        private void RefreshRewardList(Transform CardListParent, bool IsCollectible)
        {
            bool IsNotCollectible = !IsCollectible;
            List<DestinationEventReward> Rewards = EventSetting.Rewards;
            DestinationEventRewardCard[] DestinationEventRewardCards = CardListParent.GetComponentsInChildren<DestinationEventRewardCard>(includeInactive: true);
            int MissingCardsCount = Rewards.Count - DestinationEventRewardCards.Length;
            for (int i = 0; i < MissingCardsCount && i < Rewards.Count; i++)
            {
                DestinationEventReward Reward = Rewards[i];
                GameObject CardGameObject = DiContainer.InstantiatePrefab(RewardCardPreset.gameObject, CardListParent);
                DestinationEventRewardCard RewardCard = CardGameObject.GetComponent<DestinationEventRewardCard>();
                RewardCard.Container = this;
                RewardCard.Setup(Reward, IsNotCollectible);
                RewardCard.gameObject.SetActive(true);
            }
            DestinationEventRewardCards = CardListParent.GetComponentsInChildren<DestinationEventRewardCard>(includeInactive: true);
            for (int i = 0; i < DestinationEventRewardCards.Length && i < Rewards.Count; i++)
            {
                DestinationEventRewardCard CardItem = DestinationEventRewardCards[i];
                DestinationEventReward Reward = Rewards[i];
                CardItem.Setup(Reward, IsNotCollectible);
                CardItem.gameObject.SetActive(true);
            }
        }

        private void Update()
        {
            bool NowInProgress = EventSetting.IsActive;
            WasInProgressLastFrame = NowInProgress;
        }

        public void CollectClick()
        {
            // Saving stays paused through the whole collect chain, until Wait_ThenBackToMainFarm
            // disposes the lock.
            IDisposable SaveLock = PlayerStateManager.PlayerStateSaveManager.Pause();
            CollectButton.transform.parent.gameObject.SetActiveOptimized(false);
            JarsButton.SetActive(true);
            DestinationEventRewardCard[] CollectedRewardCards = CollectRewardCardsRoot.GetComponentsInChildren<DestinationEventRewardCard>(true);
            float CollectedCardDelay = 0.1f;
            for (int i = 0; i < CollectedRewardCards.Length; i++)
            {
                StartCoroutine(Wait_CollectCard(CollectedRewardCards[i], (float)i * CollectedCardDelay));
            }
            // With 5 cards, the last collect animation starts at 0.4 s and crates begin at 0.1 × 5
            // + 1 = 1.5 s.
            float WaitAndRewardCrateDelay = CollectedCardDelay * (float)CollectedRewardCards.Length + 1f;
            StartCoroutine(WaitAndRewardCrate(WaitAndRewardCrateDelay, SaveLock));
        }

        public IEnumerator WaitAndRewardCrate(float waitDelay, IDisposable SaveLock)
        {
            var PopupManager = GameScene.ControllerSettings.PopupManager;
            yield return new WaitForSeconds(waitDelay);

            // Hides the ancestor three levels above the collect card root before any crate popup
            // opens.
            CollectRewardCardsRoot.parent.parent.parent.gameObject.SetActive(false);

            if (CrateRewardsAchieved.Count > 0)
            {
                foreach (KeyValuePair<CrateSkinType, int> Item in CrateRewardsAchieved)
                {
                    CrateSetting crateSetting = GameSettingsManager.Instance.Setting.Crates.FindByType(Item.Key);
                    for (int iIndex = 0; iIndex < Item.Value; iIndex++)
                    {
                        // Crates open one at a time. The end-of-frame wait lets the popup become
                        // active before the loop polls it, and each yield inside the loop waits
                        // one frame until the popup leaves the hierarchy.
                        PopupManager.CrateOpenPopup.OpenCrate(crateSetting, true, false, PlayerStateManager.State);
                        yield return new WaitForEndOfFrame();
                        while (PopupManager.CrateOpenPopup.IsActiveInHierarchy)
                        {
                            yield return true;
                        }
                    }
                }
            }
            yield return new WaitForEndOfFrame();
            StartCoroutine(WaitAndRewardGoldBar(0.1f, SaveLock));
        }

        protected IEnumerator WaitAndRewardGoldBar(float waitDelay, IDisposable SaveLock)
        {
            // Sums the quantities of earned Credit rewards. Rewards of 50 and 25 give 75, while no
            // credit rewards give 0 and skip the gold bar popup.
            double GoldRewardAchieved = 0.0;
            EventState.EarnedRewards.Where((DestinationEventReward reward) => reward.RewardType == RewardType.Credit).ToList().ForEach(delegate (DestinationEventReward r)
            {
                GoldRewardAchieved += r.RewardQuantity;
            });
            var PopupManager = GameScene.ControllerSettings.PopupManager;
            // Stops the gold bar popup from hiding this popup when it shows, so the chain keeps
            // running.
            PopupManager.GoldBarRewardPopup.SetHidePreviousPopupOnShow(false);
            yield return new WaitForSeconds(waitDelay);

            if (GoldRewardAchieved > 0.0)
            {
                CollectRewardCardsRoot.parent.gameObject.SetActive(false);
                PopupManager.GoldBarRewardPopup.Show(GoldRewardAchieved, true, GoldBarEarnedFrom.EventRewards);
                while (PopupManager.GoldBarRewardPopup.IsActiveInHierarchy)
                {
                    yield return true;
                }
            }
            yield return new WaitForEndOfFrame();
            StartCoroutine(Wait_ThenBackToMainFarm(0f, SaveLock));
        }

        public void AddCrateReward(CrateSkinType skinType, int numCrates)
        {
            if (CrateRewardsAchieved.ContainsKey(skinType))
            {
                CrateRewardsAchieved[skinType] += numCrates;
            }
            else
            {
                CrateRewardsAchieved[skinType] = numCrates;
            }
        }


        public void ShowTutorial()
        {
            DestinationEventManager.ShowEventTutorialPopup(EventSetting);
        }

        [Inject]
        public void Construct(DiContainer diContainer, DestinationEventManager destinationEventManager, GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, LocationManager locationManager, GameScene gameScene, AnalyticsManager analyticsManager, IAPManager iAPManager)
        {
            DiContainer = diContainer;
            DestinationEventManager = destinationEventManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            LocationManager = locationManager;
            GameScene = gameScene;
            AnalyticsManager = analyticsManager;
            IAPManager = iAPManager;
        }

        protected void RemoveHUDElements()
        {
            // Hides the direct children of the collect root whose names contain "UI".
            CollectRewardsRoot.transform.GetChildren().Where(x => x.gameObject.name.Contains("UI")).ToArray().SetActiveOptimized(false);
        }
    }

}
