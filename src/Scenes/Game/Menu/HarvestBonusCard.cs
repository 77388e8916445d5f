/*
 * Menu card for buying a harvest bonus in the current location. It follows the location's
 * harvest-bonus timer, redraws the timer and price on every change, and rebuilds its layout only
 * when enabled or when the timer starts or reaches zero. That layout step decides which of four
 * containers is visible: maxed out, timer, purchase or inactive purchase. A successful click
 * spends the price, raises the bonus, restarts the timer from the location's card time, marks the
 * seed and gold-bar upgrade cards for refresh and sends an analytics event.
 */
using System.Collections.Generic;

using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards;
using MelleVel.State;
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Menu {
    public class HarvestBonusCard : BaseCardComponent<HarvestBonusCardSetting> {
        public GameObject ContainerMaxout;
        public GameObject ContainerPurchase;
        public GameObject ContainerPurchaseInactive;
        public GameObject ContainerTimer;

        public TextMeshProUGUI TextTimer;
        public TextMeshProUGUI TextDescription;
        public TextMeshProUGUI[] TextPriceButton;

        public Image ImageIcon;
        public TextMeshProUGUI TextIconCaption;

        /// <summary>
        /// Forces the next Refresh to rebuild the layout; set on enable and cleared by
        /// RefreshLayout.
        /// </summary>
        protected bool RebuildLayout;
        /// <summary>
        /// These three flags are set only in RefreshLayout, and OnClicked checks them, so a click
        /// is judged by the state from the last rebuild.
        /// </summary>
        protected bool HasMaxedOut;
        protected bool HasRequiredCash;
        protected bool HasTimer;

        /// <summary>
        /// Latest timer value, plus the value seen by the previous Refresh, used to detect the
        /// moments the timer starts and stops.
        /// </summary>
        protected double SecondsPassed;
        protected double LastSecondsPassed;

        private IDisposable TimerSubscription;

        protected LocalizationManager LocalizationManager;
        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;
        protected GameScene GameScene;
        protected AnalyticsManager AnalyticsManager;

        public void OnEnable() {
            RebuildLayout = true;
            if (TimerSubscription != null) {
                TimerSubscription.Dispose();
            }
            // Any earlier subscription is disposed first so repeated enables never leave two
            // handlers on the timer. AddTo(this) also disposes it when the component is destroyed.
            TimerSubscription = PlayerStateManager.CurrentLocationState.HarvestBonusTimePassed.Subscribe(HarvestBonusTimePassedChanged).AddTo(this);
        }

        protected void HarvestBonusTimePassedChanged(double Seconds) {
            SecondsPassed = Seconds;
            Refresh();
        }

        protected void Refresh() {
            TextTimer.SetLocalText(TimeSpan.FromSeconds(SecondsPassed).ToReadableString(true));
            TextPriceButton.SetLocalText(CardSetting.Price.ToString(true));

            // The && terms bind before ||, so this rebuilds when forced, when the timer drops from
            // running to below one second, or when it goes from zero to running. For example, 2
            // then 0.5 rebuilds, 0 then 3600 rebuilds, and 30 then 29 does not.
            if (RebuildLayout || (LastSecondsPassed > 0 && SecondsPassed < 1 || LastSecondsPassed == 0 && SecondsPassed > 0)) {
                RefreshLayout();
            }
            LastSecondsPassed = SecondsPassed;
        }

        protected void RefreshLayout() {
            int CurrentCardCount = PlayerStateManager.CurrentLocationState.HarvestBonusCardPurchased;

            // Bonus is a fraction; a Bonus of 0.25 gives the caption "+25%".
            TextIconCaption.SetLocalText("+" + (CardSetting.Bonus * 100d).ToString("n0") + "%");

            double ActiveBonus = PlayerStateManager.CurrentLocationState.HarvestBonus;
            string DescriptionText = LocalizationManager.Resolve(("[#Cards.Seed.NoHarvestBonus.Desc]"));
            if (ActiveBonus > 0) {
                // The {bonus} placeholder gets the location's total bonus as a whole percentage; a
                // total of 0.4 gives "40".
                DescriptionText = LocalizationManager.Resolve("[#Cards.Seed.ActiveHarvestBonus.Desc]").Replace("{bonus}", (ActiveBonus * 100d).ToString("n0"));
            }
            TextDescription.SetLocalText(DescriptionText);

            HasTimer = SecondsPassed > 0;
            // The purchased count holds the index of the last card bought, so every card whose
            // Index is at or below it is maxed out.
            HasMaxedOut = CardSetting.Index <= CurrentCardCount;
            // Cash is read only during a layout rebuild, so a cash change alone does not update
            // the purchase buttons here.
            HasRequiredCash = PlayerStateManager.CurrentLocationState.Cash.Value >= CardSetting.Price;

            // A maxed-out card shows only the maxed container. A running timer shows the timer and
            // the inactive purchase button. With no timer, the active purchase button appears only
            // with enough cash, and the inactive one otherwise.
            ContainerTimer.SetActiveOptimized(HasTimer && !HasMaxedOut);
            ContainerMaxout.SetActiveOptimized(HasMaxedOut);
            ContainerPurchase.SetActiveOptimized(!HasTimer && !HasMaxedOut && HasRequiredCash);
            ContainerPurchaseInactive.SetActiveOptimized(!HasMaxedOut && (!HasRequiredCash || HasTimer));

            RebuildLayout = false;
        }

        public void OnClicked() {
            if (!HasTimer && !HasMaxedOut && HasRequiredCash) {
                PlayerStateManager.DeductSeeds(CardSetting.Price);
                // The index is stored, not added to the count, which is what the maxed-out test in
                // RefreshLayout relies on.
                PlayerStateManager.CurrentLocationState.HarvestBonusCardPurchased = CardSetting.Index;
                PlayerStateManager.CurrentLocationState.HarvestBonus += CardSetting.Bonus;
                // Setting the value fires HarvestBonusTimePassedChanged. If the card time is above
                // zero, that call sees the zero-to-running change and rebuilds this card as maxed
                // out or timed.
                PlayerStateManager.CurrentLocationState.HarvestBonusTimePassed.Value = GameSettingsManager.CurrentLocationDefaults.HarvestBonusCardTime;
                MenuManager.SeedUpgradeDirty = true;
                MenuManager.GoldBarUpgradeDirty = true;
                MenuManager.RefreshCards();

                // Runs after the state changes, so the event reports the new card number and the
                // new total bonus.
                HarvestBonusCardPurchased();
            }
        }

        protected void HarvestBonusCardPurchased() {
            AnalyticsManager.SendEvent("Purchased Harvest Bonus", new Dictionary<string, object>() {
                {"NumberOfCard", PlayerStateManager.CurrentLocationState.HarvestBonusCardPurchased.ToString() },
                {"CurrentHarvestBonus", PlayerStateManager.CurrentLocationState.HarvestBonus.ToString() },
                {"LocationID", GameSettingsManager.CurrentLocationSettings.LocationId }
            });
        }

        protected MenuManager MenuManager {
            get {
                return GameScene.ControllerSettings.MenuManager;
            }
        }

        /// <summary>
        /// Zenject method injection; OnEnable uses PlayerStateManager right away, so this has to
        /// run before the card is first enabled.
        /// </summary>
        [Inject]
        public void Construct(
            PlayerStateManager playerStateManager,
            GameSettingsManager gameSettingsManager,
            GameScene gameScene,
            LocalizationManager localizationManager,
            AnalyticsManager analyticsManager
        ) {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            GameScene = gameScene;
            LocalizationManager = localizationManager;
            AnalyticsManager = analyticsManager;
        }
    }
}
