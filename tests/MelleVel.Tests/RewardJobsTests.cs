/*
 * End-to-end tests drive a running game session by tapping named objects or invoking component
 * handlers, then check currencies, lifetime counters and which popups are visible. Farm prepares
 * almost every test: it dismisses the welcome popup, unlocks plots with injected money and skips
 * the tutorial at the point where it starts. The small helpers locate a popup or card by component
 * type and call its handler, while Press reaches one specific card among several objects that
 * share a name. Several tests edit settings or state directly (a cost table, a goal flag, elapsed
 * time) to reach a reward without playing up to it. Most tests finish by asserting that the
 * session recorded no exceptions.
 */
using System;
using System.Linq;
using MelleVel.Achievement.Popups;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Popups;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements.Doopers;
using MelleVel.Scenes.Game.Popups.FacebookConnect;
using MelleVel.Scenes.Game.Popups.CrateOpen;
using MelleVel.Scenes.Game.Popups.CurrencyConfirmation;
using MelleVel.Scenes.Game.Popups.CropCollection.Elements;
using MelleVel.Scenes.Game.Popups.DailyReward;
using MelleVel.Scenes.Game.Popups.GrowGoal;
using MelleVel.Scenes.Game.Popups.Metacurrency;
using MelleVel.Scenes.Game.Popups.StrainUpgrade;
using MelleVel.Scenes.Game.Popups.UnpaidSalaries;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using UnityEngine;
using Xunit;

namespace MelleVel.Tests
{
    /// <summary>Jars, crates, drones, grow goals, achievements, daily rewards, decorations, unpaid salaries.</summary>
    public class RewardJobsTests
    {
        /// <summary>
        /// Closes the welcome popup and unlocks the first plots the player's way (tap the plot, pick
        /// the crop), skipping the tutorial once it runs (it starts with the first plot).
        /// </summary>
        static PlayerStateManager Farm(GameSession game, int plots)
        {
            var player = game.Get<PlayerStateManager>();
            game.Tap("WelcomePopup", "ManualHide");
            for (int i = 0; i < plots; i++)
            {
                // The tutorial starts with the first plot, so with two or more plots it is skipped
                // after plot 0 and before plot 1 (plots = 2 gives plot 0, skip, plot 1); with one
                // plot the skip waits until after the loop.
                if (i == 1) SkipTutorial(game);
                // Coins are added before every unlock so that a plot's price never blocks the tap,
                // which leaves surplus coins; tests therefore record their money baseline after
                // Farm returns, never before.
                player.AddMoney(100000);
                // Plot i is found by its numbered object name, so that many plots must exist;
                // tapping the crop picker's cloned item then completes the unlock.
                game.Tap("PlotComponent #" + i, "Interact", "Down", "Gameplay");
                game.Tap("PresetItem(Clone)", "OnClicked");
                game.Wait(1);
            }
            // The one-plot case needs its own skip because the loop's i == 1 branch never runs
            // when plots is 1.
            if (plots == 1) SkipTutorial(game);
            return player;
        }

        static void SkipTutorial(GameSession game)
        {
            game.Tap("SkipTutorialButtonController", "OnClicked");
            // The skip button opens a confirmation popup, and the tutorial is skipped only after
            // its continue handler runs.
            TapOn<MelleVel.Scenes.Game.Popups.SkipTutorial.SkipTutorialPopup>(game, "OnContinueClicked");
        }

        /// <summary>Taps a public method on one component among objects sharing a name (the tap command's call on that object).</summary>
        static void Press(Component c, string method) { c.GetType().GetMethod(method, Type.EmptyTypes).Invoke(c, null); EngineHost.Step(); }

        /// <summary>Gives the first gold bar: its description shows on its own, then the gold bar tutorial, whose button opens the store.</summary>
        static void OpenItemStoreWithAGoldBar(GameSession game, PlayerStateManager player)
        {
            // The first metacurrency unit is what shows the description popup; WaitFor gives it up
            // to five seconds and the test fails if it never appears.
            player.AddMetacurrency(1);
            Assert.True(game.WaitFor(() => game.Find<MetacurrencyDescriptionPopup>() != null, 5));
            TapOn<MetacurrencyDescriptionPopup>(game, "OnTapAreaClicked");
            TapOn<GoldBarTutorialPopup>(game, "OnItemDecorationButtonClicked");
        }

        /// <summary>Taps through the crate popup shown, if any, until it closes.</summary>
        static void DealCrate(GameSession game)
        {
            var crate = game.Find<CrateOpenPopup>();
            // The loop is capped at 20 rounds so a crate that stays open cannot hang the test;
            // each round waits two seconds for cards to deal and checks visibility again, because
            // that wait may already have closed it. A null crate skips the loop.
            for (int i = 0; i < 20 && crate != null && crate.IsVisible; i++) { game.Wait(2); if (crate.IsVisible) TapOn<CrateOpenPopup>(game, "OnPlayerTap"); }
        }

        /// <summary>Taps a public method on the first active component of type T.</summary>
        static void TapOn<T>(GameSession game, string method, params string[] args) where T : Component => game.Tap(game.Find<T>().name, method, args);

        /// <summary>
        /// One plot is enough to unlock the jar store; a coin jar takes 10000 from the post-farm
        /// balance, and opening it uses up the jar and shows the strain upgrade popup.
        /// </summary>
        [Fact]
        public void JarStoreBuysAJarWithCoinsAndOpensItIntoAStrainPiece()
        {
            using var game = new GameSession();
            var state = Farm(game, 1).CurrentLocationState;
            Assert.True(state.JarStoreUnlocked);
            var money = state.Money.Value;
            game.Tap("JarHudController", "OnJarHudClicked");
            TapOn<GetJarsByCoinsCard>(game, "OnClicked");
            TapOn<CurrencyConfirmationPopup>(game, "Confirm_Clicked");
            Assert.Equal(1, state.Jars.Value);
            Assert.Equal(money - 10000, state.Money.Value);
            TapOn<OpenJarCard>(game, "OnClicked");
            Assert.Equal(0, state.Jars.Value);
            Assert.Equal(1, state.TotalJarsOpened);
            Assert.True(game.Find<StrainUpgradePopup>().IsVisible);
            game.AssertNoExceptions();
        }

        /// <summary>Each coin purchase moves one step up the card's cost table; past its end the card is maxed out and sells nothing.</summary>
        [Theory]
        [InlineData("Default")]
        [InlineData("Gold")]
        public void CoinJarPriceClimbsItsOwnTableThenMaxesOut(string lookup)
        {
            using var game = new GameSession();
            var state = Farm(game, 1).CurrentLocationState;
            var settings = game.Get<MelleVel.Settings.GameSettingsManager>();
            // The Gold table is replaced with two known costs, so the Gold case always walks a
            // two-step table; the Default case keeps whatever table the settings already hold.
            settings.Setting.JarCosts["Gold"] = new[] { 1000, 2000 }.Select(c => new JarCostSetting { Cost = c }).ToList();
            // The coin card picks its cost table through this lookup key, so each InlineData
            // points the same card at a different table.
            settings.CurrentLocationSettings.JarStore.First(x => x.Type == JarStoreItemType.GetJarsByCoins).CostLookup = lookup;
            // The table is read after the override, so for "Gold" it is [1000, 2000] and each
            // purchase must take exactly the next entry.
            var table = settings.Setting.JarCosts[lookup].Select(x => x.Cost).ToList();
            // A million coins keeps every purchase in the walk affordable, so only the table
            // decides the price.
            state.Money.Value = 1000000;
            game.Tap("JarHudController", "OnJarHudClicked");
            foreach (var cost in table)
            {
                var money = state.Money.Value;
                TapOn<GetJarsByCoinsCard>(game, "OnClicked");
                TapOn<CurrencyConfirmationPopup>(game, "Confirm_Clicked");
                // For Gold the first purchase drops money by 1000 and the second by 2000, and each
                // drop is measured against the balance just before that purchase.
                Assert.Equal(money - cost, state.Money.Value);
            }
            var card = game.Find<GetJarsByCoinsCard>();
            Assert.True(card.MaxedOut);
            TapOn<GetJarsByCoinsCard>(game, "OnClicked");
            // A maxed-out card opens no confirmation, so the jar count stays at one per table
            // entry (2 for Gold).
            Assert.Null(game.Find<CurrencyConfirmationPopup>());
            Assert.Equal(table.Count, state.Jars.Value);
        }

        /// <summary>Without the gems a crate costs, buying asks for more gems and takes none.</summary>
        [Fact]
        public void CrateTooDearForTheGemsOffersTheGemStore()
        {
            using var game = new GameSession();
            var player = Farm(game, 2);
            player.AddGems(10);
            game.Tap("GrowGoalButtonController", "OnButtonClicked");
            TapOn<GrowGoalPopup>(game, "SwitchToCrateStoreTab");
            // No card may be free; otherwise the gem check below could never be reached.
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<CrateStoreCard>(), c => c.StoreItem.Gems == 0);
            // Several crate cards share an object name, so the bronze one is chosen by crate id
            // and its handler is invoked directly.
            Press(UnityEngine.Object.FindObjectsOfType<CrateStoreCard>().First(c => c.StoreItem.CrateId == "bronze"), "OnBuyClicked");
            Assert.Null(game.Find<CurrencyConfirmationPopup>());
            Assert.True(game.Find<MelleVel.Scenes.Game.Popups.NeedMoreGems.NeedMoreGemsPopup>().IsVisible);
            // The balance is unchanged at the 10 gems just added, so a refused purchase takes
            // nothing.
            Assert.Equal(10, player.State.Gems.Value.ToInt());
            Assert.Null(game.Find<CrateOpenPopup>());
        }

        [Fact]
        public void CrateBoughtWithGemsOpensAndDealsItsDrops()
        {
            using var game = new GameSession();
            var player = Farm(game, 2);
            game.WaitForOfferSkin();
            player.AddGems(100);
            game.Tap("GrowGoalButtonController", "OnButtonClicked");
            TapOn<GrowGoalPopup>(game, "SwitchToCrateStoreTab");
            var card = UnityEngine.Object.FindObjectsOfType<CrateStoreCard>().First(c => c.StoreItem.CrateId == "bronze");
            Press(card, "OnBuyClicked");
            TapOn<CurrencyConfirmationPopup>(game, "Confirm_Clicked");
            // Of the 100 gems added, 70 remain after confirming the bronze crate.
            Assert.Equal(70, player.State.Gems.Value.ToInt());
            Assert.Equal(1, player.CurrentLocationState.TotalBronzeCratesOpened);
            var crate = game.Find<CrateOpenPopup>();
            // The snapshot is taken after the purchase, so the comparison at the end sees only
            // what the dealt cards paid into coins, gems or jars.
            var before = (player.CurrentLocationState.Money.Value, player.State.Gems.Value, player.CurrentLocationState.Jars.Value);
            // The starter offer and the VIP popup that open on their own meanwhile wait until every card is dealt.
            game.Wait(35);
            // Even after 35 seconds the crate stays open until its cards are tapped through.
            Assert.True(crate.IsVisible);
            DealCrate(game);
            Assert.False(crate.IsVisible);
            Assert.Equal("0", crate.CardsRemainingLabel.text);
            // The special offer held back during the deal appears once the crate has closed.
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Scenes.Game.Popups.SpecialOffer.SpecialOfferPopup>() != null, 5));
            Assert.NotEqual(before, (player.CurrentLocationState.Money.Value, player.State.Gems.Value, player.CurrentLocationState.Jars.Value));
            game.AssertNoExceptions();
        }

        [Fact]
        public void FreeCrateIsClaimedOnceItsCooldownHasRun()
        {
            using var game = new GameSession();
            var player = Farm(game, 2);
            game.Tap("GameScene", "ToggleGemOffersMenu");
            game.Wait(1);
            Assert.NotNull(game.Find<MelleVel.FreeCrate.FreeCrateCardComponent>());
            // Time moves forward by exactly the configured cooldown, and the following one-second
            // wait gives the card time to become claimable.
            player.AddSeconds(game.Get<MelleVel.Settings.GameSettingsManager>().Setting.Defaults.FreeCrateCoolDownTime, MelleVel.State.Helpers.TimestepReason.Reopen);
            game.Wait(1);
            TapOn<MelleVel.FreeCrate.FreeCrateCardComponent>(game, "OnClaimClicked");
            Assert.True(game.Find<CrateOpenPopup>().IsVisible);
            // Claiming clears the claimable flag, so the crate cannot be claimed twice in a row.
            Assert.False(player.State.FreeCrateClaimable);
            game.AssertNoExceptions();
        }

        [Fact]
        public void DroneFliesInAndPaysWhenTapped()
        {
            using var game = new GameSession();
            var player = Farm(game, 1);
            var state = player.CurrentLocationState;
            var doopers = game.Find<DoopersController>();
            // The loop polls one second at a time for up to 400 seconds and exits as soon as a
            // drone is active.
            for (int i = 0; i < 400 && doopers.ActiveDrone == null; i++) game.Wait(1);
            Assert.NotNull(doopers.ActiveDrone);
            var before = (state.Money.Value, player.State.Gems.Value);
            game.Tap(doopers.ActiveDrone.name, "Interact", "Down", "Gameplay");
            Assert.Equal(1, state.TotalDroneTaps);
            // A tap can pay coins or gems or drop a crate instead, so either outcome passes.
            Assert.True(before != (state.Money.Value, player.State.Gems.Value) || game.Find<CrateOpenPopup>() != null);
            game.AssertNoExceptions();
        }

        // The promo drone flies to a player not on Facebook; a touch shows its reward, whose
        // connect button logs in; back in the game (started again, within the reward's time) the
        // popup's claim pays the reward once.
        [Fact]
        public void PromoDroneRewardIsClaimedAfterConnecting()
        {
            // The first session is created without using so that it can be stopped in finally,
            // even on failure, before a second session reuses its directory.
            var first = new GameSession();
            try
            {
                Farm(first, 1);
                var doopers = first.Find<DoopersController>();
                // Other drones may come first, so polling continues for up to 1500 seconds until
                // the active drone is the promo type.
                for (int i = 0; i < 1500 && !(doopers.ActiveDrone is FacebookIncentiveDrone); i++) first.Wait(1);
                Assert.IsType<FacebookIncentiveDrone>(doopers.ActiveDrone);
                // The offers' and the VIP popups that opened on their own are closed first.
                foreach (var open in UnityEngine.Object.FindObjectsOfType<MelleVel.Base.BasePopup>().Where(p => p.IsVisible)) first.Tap(open.name, "ManualHide");
                // The drone is reached through Touch rather than the tap command used for other
                // drones.
                first.Touch(doopers.ActiveDrone.name);
                TapOn<FacebookPromotionalDronePopup>(first, "Connect_Clicked");
                Assert.True(first.Get<MelleVel.Facebook.FacebookManager>().IsConnected);
                first.AssertNoExceptions();
            }
            finally { first.Stop(); }
            // Opening a new session on the first one's directory reloads its saved state, and the
            // reward popup must reappear from that state alone.
            using var game = new GameSession(first.Dir);
            var player = game.Get<PlayerStateManager>();
            Assert.True(game.WaitFor(() => game.Find<FacebookPromotionalDronePopup>()?.IsVisible == true, 5));
            var gems = player.State.Gems.Value;
            TapOn<FacebookPromotionalDronePopup>(game, "Claim_Clicked");
            Assert.True(game.WaitFor(() => player.State.FacebookIncentiveRewarded, 5));
            // The claim pays exactly 20 gems, sets the rewarded flag and removes the popup.
            Assert.Equal(gems + 20, player.State.Gems.Value);
            Assert.Null(game.Find<FacebookPromotionalDronePopup>());
            game.AssertNoExceptions();
        }

        [Fact]
        public void FinishedGrowGoalClaimsItsCrate()
        {
            using var game = new GameSession();
            var player = Farm(game, 2);
            game.Tap("GrowGoalButtonController", "OnButtonClicked");
            Assert.True(game.Find<GrowGoalPopup>().IsVisible);
            var slot = player.State.GrowGoalSlots.First(x => x.IsAssigned);
            // Setting the flag marks the goal as reached, so it can be claimed without growing
            // anything.
            slot.GrowGoalState.HasHitTargetValue = true;
            // The card is matched by its slot reference because the cards share a name.
            Press(UnityEngine.Object.FindObjectsOfType<GrowGoalCard>().First(c => c.GrowGoalSlot == slot), "Claim_Clicked");
            game.Wait(1);
            Assert.False(slot.IsAssigned);
            Assert.Equal(1, player.CurrentLocationState.TotalGrowGoalsCleared);
            Assert.True(game.Find<CrateOpenPopup>().IsVisible);
            game.AssertNoExceptions();
        }

        // Reopening the goals popup keeps one card per goal slot.
        [Fact]
        public void GrowGoalCardsAreNotAddedAgainOnReopen()
        {
            using var game = new GameSession();
            var player = Farm(game, 2);
            for (int i = 0; i < 2; i++)
            {
                game.Tap("GrowGoalButtonController", "OnButtonClicked");
                // Inactive children are counted too, so a duplicate card that is hidden would
                // still fail the check on the second opening.
                Assert.Equal(player.State.GrowGoalSlots.Count, game.Find<GrowGoalPopup>().GrowGoalCardRoot.GetComponentsInChildren<GrowGoalCard>(true).Length);
                TapOn<GrowGoalPopup>(game, "ManualHide");
            }
            game.AssertNoExceptions();
        }

        [Fact]
        public void ReachedAchievementTierPaysItsReward()
        {
            using var game = new GameSession();
            var state = Farm(game, 2).CurrentLocationState;
            var doopers = game.Find<DoopersController>();
            for (int i = 0; i < 400 && doopers.ActiveDrone == null; i++) game.Wait(1);
            var drone = doopers.ActiveDrone;
            // The same drone is tapped five times to raise the DroneTaps count that the
            // achievement reads.
            for (int i = 0; i < 5; i++) game.Tap(drone.name, "Interact", "Down", "Gameplay");
            // A drone may drop a crate, whose cards are dealt before another popup shows.
            DealCrate(game);
            // The baseline is taken after the crate is dealt, because a crate's drops can include
            // jars too.
            var jars = state.Jars.Value;
            game.Tap("AchievementButtonController", "OnClick");
            // The achievement is found by its goal type's name, so a renamed enum member would
            // make First throw.
            var item = UnityEngine.Object.FindObjectsOfType<AchievementItem>().First(x => x.AchievementSetting.GoalType.ToString() == "DroneTaps");
            Assert.NotNull(item.UnclaimedTierSetting);
            Press(item, "OnClaimButtonClicked");
            game.Wait(5);
            // Claiming the reached tier adds one jar, and the item then has no unclaimed tier
            // left.
            Assert.Equal(jars + 1, state.Jars.Value);
            Assert.Null(item.UnclaimedTierSetting);
            game.AssertNoExceptions();
        }

        [Fact]
        public void DailyRewardOfTheDayIsClaimedOnce()
        {
            using var game = new GameSession();
            var state = Farm(game, 2).CurrentLocationState;
            var money = state.Money.Value;
            game.Tap("DailyRewardButtonController", "OnButtonClicked");
            var popup = game.Find<DailyRewardPopup>();
            Assert.NotNull(popup);
            // Index 0 is the item selected before claiming, and the same object is selected again
            // on the second attempt.
            var today = UnityEngine.Object.FindObjectsOfType<DailyRewardItem>().First(x => x.ItemIndex == 0);
            Press(today, "Clicked");
            TapOn<DailyRewardPopup>(game, "OnClaimClicked");
            Assert.Equal(1, state.TotalDailyRewardsClaimed);
            Assert.True(state.Money.Value > money);
            game.Tap("DailyRewardButtonController", "OnButtonClicked");
            Press(today, "Clicked");
            TapOn<DailyRewardPopup>(game, "OnClaimClicked");
            // The second claim leaves the counter at 1, so the reward is granted only once.
            Assert.Equal(1, state.TotalDailyRewardsClaimed);
            game.AssertNoExceptions();
        }

        [Fact]
        public void DecorationBoughtWithCoinsIsUnlocked()
        {
            using var game = new GameSession();
            var player = Farm(game, 2);
            var state = player.CurrentLocationState;
            var money = state.Money.Value;
            // Decorations' skins load once gold bars are on the HUD.
            OpenItemStoreWithAGoldBar(game, player);
            var card = UnityEngine.Object.FindObjectsOfType<ItemDecorationCard>().First(c => c.ItemSetting.ItemID == "couch-basic");
            // The card text changes once its skin has loaded; WaitFor allows up to ten seconds,
            // and the failure message shows the text actually displayed.
            Assert.True(game.WaitFor(() => card.TextMessage.text == "Harvest bonus 10%, cooldown 1 days", 10), card.TextMessage.text);
            Press(card, "OnPurchaseClicked");
            TapOn<ItemPurchaseConfirmationPopup>(game, "Confirm_Clicked");
            Assert.True(game.Get<ItemDecorationManager>().IsItemUnlocked(card.ItemSetting));
            // The couch is priced in coins, taking 50000 from the balance recorded before the
            // store opened.
            Assert.Equal(money - 50000, state.Money.Value);
            game.AssertNoExceptions();
        }

        // With gold bars the store's button shows; the store lists the LED lights in their own
        // list, each card leaving its loader once its skin is in; the gem-priced one is bought with
        // gems, put on and its boost used.
        [Fact]
        public void DecorationStoreSellsTheLedLightsForGems()
        {
            using var game = new GameSession();
            var player = Farm(game, 1);
            // The expected balance is worked out before the gems are added, so it already includes
            // the 150.
            var gems = player.State.Gems.Value + 150;
            player.AddGems(150);
            OpenItemStoreWithAGoldBar(game, player);
            // Holding a gold bar makes the store button's container active.
            Assert.True(game.Find<ItemDecorationButtonController>().ParentContainer.activeSelf);
            var cards = UnityEngine.Object.FindObjectsOfType<ItemDecorationCard>();
            // The sequence comparison checks order as well as members: led-basic before
            // led-festival.
            Assert.Equal(new[] { "led-basic", "led-festival" }, cards.Where(c => c.ItemSetting.ItemType == ItemDecorationType.LED).Select(c => c.ItemSetting.ItemID));
            var led = cards.Single(c => c.ItemSetting.ItemID == "led-festival");
            // The purchase button becomes active only once the card leaves its loader; the card's
            // text is reported if that takes longer than ten seconds.
            Assert.True(game.WaitFor(() => led.ButtonPurchase.activeSelf, 10), led.TextMessage.text);
            Press(led, "OnPurchaseClicked");
            TapOn<MelleVel.Scenes.Game.Popups.CurrencyConfirmation.CurrencyConfirmationPopup>(game, "Confirm_Clicked");
            Assert.Equal(gems - 150, player.State.Gems.Value);
            // The use button appears only after the purchase is registered, and using the item
            // makes its boost active.
            Assert.True(game.WaitFor(() => led.ButtonUse.activeInHierarchy, 10));
            Press(led, "OnUseClicked");
            Assert.True(player.State.ItemDecorationState.IsBoostActiveForItem(led.ItemSetting));
            game.AssertNoExceptions();
        }

        [Fact]
        public void PayingSalariesWithAnAdStartsTheFriendsBoost()
        {
            using var game = new GameSession();
            var state = Farm(game, 1).CurrentLocationState;
            // The popup is opened through PopupManager directly rather than waiting for salaries
            // to fall due.
            game.Tap("PopupManager", "ShowUnpaidSalaries");
            TapOn<UnpaidSalariesPopup>(game, "PaySalaries_Clicked");
            game.WatchHouseAd();
            Assert.True(state.GetBoost(BoostTypes.Friends).IsActive);
            // A popup that has been destroyed counts as hidden, so the check passes both when it
            // is null and when it is invisible.
            Assert.False(game.Find<UnpaidSalariesPopup>()?.IsVisible ?? false);
            game.AssertNoExceptions();
        }
    }
}
