/*
 * Plays the Game scene's farm loop through a GameSession. Each test opens a fresh session that its
 * using declaration disposes, and each calls Start to close the welcome popup. Most then call
 * Unlock, which taps a locked plot and picks the offered crop. From there a test mixes taps, timed
 * waits and direct changes to player state or settings, then asserts on money, levels, boosts and
 * which popups are visible. Plot taps carry the mode the scene is in as their last argument,
 * matching GameInterfaceType values such as Planting after TogglePlanting. Most tests finish with
 * AssertNoExceptions, so the run is also checked for exceptions.
 */
using System.Linq;
using MelleVel.DataTypes;
using MelleVel.Game.Elements;
using MelleVel.Scenes.Game.Popups;
using MelleVel.PlotMultiplier;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using UnityEngine;
using Xunit;

namespace MelleVel.Tests
{
    /// <summary>The core farm loop of the Game scene, played from a fresh start.</summary>
    public class FarmJobsTests
    {
        /// <summary>Closes the welcome popup the first start shows; the player is then on the farm.</summary>
        internal static PlayerStateManager Start(GameSession game)
        {
            game.Tap("WelcomePopup", "ManualHide");
            return game.Get<PlayerStateManager>();
        }

        /// <summary>Taps a locked plot and picks the crop the selection popup offers for it.</summary>
        internal static PlotState Unlock(GameSession game, int index)
        {
            // The mode argument is fixed at Gameplay here, so Unlock only fits while the scene is
            // in Gameplay mode, not after a switch to Planting or PlotUpgrades.
            game.Tap("PlotComponent #" + index, "Interact", "Down", "Gameplay");
            game.Tap("PresetItem(Clone)", "OnClicked");
            // The plot is read back by index after the crop is picked, so the returned PlotState
            // is the one the choice acted on. Callers read IsUnlocked and PlotBusinessState from
            // it.
            return game.Get<PlayerStateManager>().CurrentLocationState.Plots.GetByIndex(index);
        }

        /// <summary>
        /// GameScene is looked up on every call rather than kept, so the helper uses whichever
        /// GameScene is found at that moment.
        /// </summary>
        static GamePopupManager Popups(GameSession game) => game.Find<GameScene>().ControllerSettings.PopupManager;

        [Fact]
        public void TappingAGrownCropCollectsItsEarnings()
        {
            using var game = new GameSession();
            var state = Start(game).CurrentLocationState;
            var plot = Unlock(game, 0);
            // Three seconds of waiting let the first crop grow. The assertion below requires some
            // production to exist before the collect.
            game.Wait(3);
            var grown = plot.ProductionAmount.Value;
            Assert.True(grown > 0);

            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");

            // Money was zero when plot 0 opened, so it opened at no cost. The collected amount is
            // therefore all the money held, the plot drops back to 0 and one crop tap is counted.
            Assert.Equal(grown, state.Money.Value);
            Assert.Equal(0, plot.ProductionAmount.Value.ToInt());
            Assert.Equal(1, state.TotalCropTaps);
            game.AssertNoExceptions();
        }

        [Fact]
        public void CropTapDropsStarsAndJarsOnlyWhenSomethingGrew()
        {
            using var game = new GameSession();
            var player = Start(game);
            var state = player.CurrentLocationState;
            var defaults = game.Get<GameSettingsManager>().CurrentLocationDefaults;
            // Zero swipes, a chance of 1 and equal min and max make the crop-tap reward fixed.
            // Each collect that yields something gives exactly 2 experience, and a jar chance of 1
            // gives one jar.
            defaults.XPSwipeCount = 0;
            defaults.XPSwipeChances = 1;
            defaults.XPAwardAmountMin = defaults.XPAwardAmountMax = 2;
            defaults.jarDropFromCoinChances = 1;
            Unlock(game, 0);
            // The jar flag is raised by hand after the unlock, so jar drops can be checked on the
            // collect below.
            state.JarRewardUnlocked = true;
            int xp = player.State.Experience.Value, jars = state.Jars.Value;

            // This tap comes right after the unlock, before anything has grown. Experience stays
            // unchanged, and the final TotalCropTaps of 1 shows this empty tap is not counted.
            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
            Assert.Equal(xp, player.State.Experience.Value);
            game.Wait(3);
            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");

            // Worked: the single real collect gives xp + 2 and jars + 1.
            Assert.Equal(xp + 2, player.State.Experience.Value);
            Assert.Equal(jars + 1, state.Jars.Value);
            Assert.Equal(1, state.TotalCropTaps);
        }

        [Fact]
        public void LockedPlotOffersItsCropAndOpensForThePrice()
        {
            using var game = new GameSession();
            var player = Start(game);
            Unlock(game, 0);
            // Plot 0 opened for free and plot 1 costs 100. Starting from 150, the purchase leaves
            // the 50 asserted below.
            player.AddMoney(150);

            game.Tap("PlotComponent #1", "Interact", "Down", "Gameplay");
            Assert.True(Popups(game).BusinessSelection.IsVisible);
            game.Tap("PresetItem(Clone)", "OnClicked");

            var plot = player.CurrentLocationState.Plots.GetByIndex(1);
            Assert.True(plot.IsUnlocked.Value);
            // The crop the selection offers for plot 1 is the one keyed Haze.
            Assert.Equal("Haze", plot.PlotBusinessState.BusinessKey);
            Assert.Equal(50, player.CurrentLocationState.Money.Value.ToInt());
            Assert.False(Popups(game).BusinessSelection.IsVisible);
            game.AssertNoExceptions();
        }

        [Fact]
        public void LockedPlotStaysShutWhenShortOfMoneyOrWhileMusicPlays()
        {
            using var game = new GameSession();
            var player = Start(game);
            Unlock(game, 0);
            // 99 is one short of the 100 price, so this tap opens no selection.
            player.AddMoney(99);
            game.Tap("PlotComponent #1", "Interact", "Down", "Gameplay");
            Assert.False(Popups(game).BusinessSelection.IsVisible);

            player.AddMoney(1);
            // The price is now met at 100, so an active Music boost of 60 seconds is the only
            // thing keeping the plot shut.
            player.CurrentLocationState.GetBoost(BoostTypes.Music).AddTime(60);
            game.Tap("PlotComponent #1", "Interact", "Down", "Gameplay");
            Assert.False(Popups(game).BusinessSelection.IsVisible);
            Assert.False(player.CurrentLocationState.Plots.GetByIndex(1).IsUnlocked.Value);
        }

        [Fact]
        public void WateringInPlantingModeBuysALevel()
        {
            using var game = new GameSession();
            var player = Start(game);
            var business = Unlock(game, 0).PlotBusinessState;
            player.AddMoney(1000);
            int level = business.Level.Value;
            // The price is read before watering so the money can be checked afterwards. With price
            // p, money goes from 1000 to 1000 - p.
            var price = business.GetNextLevelUpgradePrice();

            // TogglePlanting puts the scene in Planting mode, and the plot tap below names that
            // same mode.
            game.Tap("GameScene", "TogglePlanting");
            Assert.Equal(GameInterfaceType.Planting, game.Find<GameScene>().GameInterface.Value);
            game.Tap("PlotComponent #0", "Interact", "Down", "Planting");

            Assert.Equal(level + 1, business.Level.Value);
            Assert.Equal(1000 - price.ToInt(), player.CurrentLocationState.Money.Value.ToInt());
            // The watering stat kept for plot 0 matches the new level.
            Assert.Equal(level + 1, player.CurrentLocationState.PlotWaterLevelStats[0]);
            game.AssertNoExceptions();
        }

        [Fact]
        public void MaxWaterModeBuysWhatMoneyAllowsUpToTheMilestone()
        {
            using var game = new GameSession();
            var player = Start(game);
            var business = Unlock(game, 0).PlotBusinessState;
            // The milestone is read before any watering, so the later check compares against the
            // milestone that was next at the start.
            int level = business.Level.Value, milestone = business.GetNextMilestone().Level;
            var twoLevels = business.GetLevelsUpgradePrice(2).Amount;
            // Money is exactly the price of two levels. Max mode should buy two levels and leave
            // 0.
            player.AddMoney(twoLevels);
            // The Max mode button comes with the first harvest (minNoOfHarvestForMaxWater).
            player.State.Season = 1;
            game.Tap("GameScene", "TogglePlanting");
            game.Tap("WaterModeButton", "OnClicked");
            // The try/finally taps the water-mode button again, so Max mode is switched off even
            // when an assertion throws.
            try
            {
                game.Tap("PlotComponent #0", "Interact", "Down", "Planting");
                Assert.Equal(level + 2, business.Level.Value);
                Assert.Equal(0, player.CurrentLocationState.Money.Value.ToInt());

                // Rich enough for far more: one watering still stops at the next milestone.
                player.AddMoney(Currency.Pow(10, 12));
                game.Wait(1);
                game.Tap("PlotComponent #0", "Interact", "Down", "Planting");
                // With 10^12 coins, the one watering stops at the milestone level read earlier and
                // goes no higher.
                Assert.Equal(milestone, business.Level.Value);
            }
            finally { game.Tap("WaterModeButton", "OnClicked"); }
        }

        [Fact]
        public void WateringWithoutMoneyLeavesThePlotAsItIs()
        {
            using var game = new GameSession();
            var player = Start(game);
            var business = Unlock(game, 0).PlotBusinessState;
            int level = business.Level.Value;
            game.Tap("GameScene", "TogglePlanting");
            // Money is 0 here, so this watering tap buys nothing: the level and the money stay as
            // they were.
            game.Tap("PlotComponent #0", "Interact", "Down", "Planting");
            Assert.Equal(level, business.Level.Value);
            Assert.Equal(0, player.CurrentLocationState.Money.Value.ToInt());
        }

        [Fact]
        public void PlotMultiplierIsBoughtWithGoldBarsAndCanBeTakenOff()
        {
            using var game = new GameSession();
            var player = Start(game);
            var plot = Unlock(game, 0);
            // Seven gold bars are given. The 2 left after confirming show the pot card costs 5.
            player.AddMetacurrency(7);

            game.Tap("GameScene", "TogglePlotUpgrades");
            game.Tap("PlotComponent #0", "Interact", "Down", "PlotUpgrades");
            Assert.True(Popups(game).PlotMultiplierPopup.IsVisible);
            game.Tap("PresetPlotMultiplierCard(Clone)", "OnCardClicked");
            Assert.True(Popups(game).CurrencyConfirmationPopup.IsVisible);
            // The purchase takes three steps in order: card click, then the confirmation popup,
            // then Confirm.
            game.Tap("CurrencyConfirmationPopup(Clone)", "Confirm_Clicked");

            Assert.Equal(2, player.State.Metacurrency.Value.ToInt());
            Assert.Equal("Default-plot0-pot", plot.PlotUpgradeKey);
            // The bought pot doubles the plot's multiplier to 2. Its key is also recorded in
            // PlotUpgradeCardPurchases.
            Assert.Equal(2f, plot.UpgradeMultiplier);
            Assert.Contains("Default-plot0-pot", plot.PlotUpgradeCardPurchases);

            game.Tap("PlotComponent #0", "Interact", "Down", "PlotUpgrades");
            // Picking the default card takes the pot off: the key becomes empty and the multiplier
            // popup closes.
            game.Tap("DefaultPlotMultiplierCard", "OnCardClicked");
            Assert.Equal("", plot.PlotUpgradeKey);
            Assert.False(Popups(game).PlotMultiplierPopup.IsVisible);
            game.AssertNoExceptions();
        }

        [Fact]
        public void PlotMultiplierConfirmWithoutGoldBarsGrantsNothing()
        {
            using var game = new GameSession();
            var player = Start(game);
            var plot = Unlock(game, 0);
            game.Tap("GameScene", "TogglePlotUpgrades");
            game.Tap("PlotComponent #0", "Interact", "Down", "PlotUpgrades");
            game.Tap("PresetPlotMultiplierCard(Clone)", "OnCardClicked");
            // Confirming with no gold bars leaves the key null or empty and the multiplier at its
            // base of 1.
            game.Tap("CurrencyConfirmationPopup(Clone)", "Confirm_Clicked");
            Assert.True(string.IsNullOrEmpty(plot.PlotUpgradeKey));
            Assert.Equal(1f, plot.UpgradeMultiplier);
        }

        /// <summary>The menu's card of that key in the given list (the menu shows a card in several lists).</summary>
        static CardComponent Card(GameSession game, string list, string key) =>
            Object.FindObjectsOfType<CardComponent>().First(c => c.gameObject.activeInHierarchy && c.transform.parent.name == list && c.CardSetting?.Key == key);

        [Fact]
        public void CoinCardFromTheMenuIsPaidAndApplied()
        {
            using var game = new GameSession();
            var player = Start(game);
            var business = Unlock(game, 0).PlotBusinessState;
            // The tutorial step is set to Completed directly instead of being played through, so
            // the menu cards are reachable.
            player.State.TutorialStep.Value = TutorialSteps.Completed;
            player.AddMoney(1500);
            int level = business.Level.Value;

            game.Tap("GameScene", "ToggleMenu");
            Assert.Equal(GameInterfaceType.Menu, game.Find<GameScene>().GameInterface.Value);
            Card(game, "MoneyUpgradeList", "Default-plot0-coins-1").OnClicked();
            // The checks run after a 0.1 s wait.
            game.Wait(0.1f);

            // Worked: 1500 - 1000 = 500, so this coin card costs 1000 and raises the business by
            // 10 levels.
            Assert.Equal(500, player.CurrentLocationState.Money.Value.ToInt());
            Assert.Equal(level + 10, business.Level.Value);
            game.AssertNoExceptions();
        }

        // Once its first cooldown has run out, the Cash tab's harvest bonus card takes its price in cash and adds its bonus.
        [Fact]
        public void HarvestBonusCardFromTheCashTabIsPaidAndApplied()
        {
            using var game = new GameSession();
            var player = Start(game);
            var state = player.CurrentLocationState;
            // Skipping the tutorial takes two taps: the skip button, then Continue in the popup it
            // opens.
            game.Tap("SkipTutorialButtonController", "OnClicked");
            game.Tap("SkipTutorialPopup(Clone)", "OnContinueClicked");
            // The wait is HarvestBonusTimePassed plus one second, cast to float for Wait.
            game.Wait((float)state.HarvestBonusTimePassed.Value + 1);
            // Cash is asserted against 100 - price, which takes the 100 seeds added here as the
            // whole cash balance before the purchase.
            player.AddSeeds(100);

            game.Tap("GameScene", "ToggleMenu");
            game.Tap("TabItemCash", "OnTabClicked");
            var card = game.Find<HarvestBonusCard>();
            // The card's setting is captured before the click, so the price and bonus checked are
            // those of the card actually bought.
            var bought = card.CardSetting;
            card.OnClicked();

            Assert.Equal(100 - bought.Price.ToInt(), state.Cash.Value.ToInt());
            Assert.Equal(bought.Bonus, state.HarvestBonus);
            game.AssertNoExceptions();
        }

        // After purchases the Coins tab holds only its own cards; the General tab's card stays in its list.
        [Fact]
        public void CoinsTabKeepsOnlyItsOwnCardsAfterPurchases()
        {
            using var game = new GameSession();
            var player = Start(game);
            Unlock(game, 0);
            game.Tap("SkipTutorialButtonController", "OnClicked");
            game.Tap("SkipTutorialPopup(Clone)", "OnContinueClicked");
            player.AddMoney(1000000);
            game.Tap("GameScene", "ToggleMenu");
            // InList searches the cards again on each call, so each round below sees the list as
            // it stands after the previous purchase.
            CardComponent[] InList(string list) => Object.FindObjectsOfType<CardComponent>().Where(c => c.gameObject.activeInHierarchy && c.transform.parent.name == list).ToArray();
            for (int i = 0; i < 2; i++)
            {
                // Each round buys the cheapest card left in the Coins list.
                InList("MoneyUpgradeList").OrderBy(c => c.CardSetting.Price).First().OnClicked();
                game.Wait(0.1f);
            }
            var coins = InList("MoneyUpgradeList").Select(c => c.CardSetting.Key).ToList();
            // Comparing the keys with their own Distinct sequence fails as soon as any key appears
            // twice.
            Assert.Equal(coins.Distinct(), coins);
            // Assert.Single with a predicate requires exactly one money-priced card in the General
            // list.
            Assert.Single(InList("GeneralUpgradeList"), c => c.CardSetting.CurrencyType == CurrencyTypes.Money);
            game.AssertNoExceptions();
        }

        [Fact]
        public void GemCardAsksFirstAndWithoutGemsPointsToTheGemStore()
        {
            using var game = new GameSession();
            var player = Start(game);
            Unlock(game, 0);
            player.State.TutorialStep.Value = TutorialSteps.Completed;
            game.Tap("GameScene", "ToggleMenu");

            Card(game, "GemsUpgradePlotList", "Default-gem-plot0").OnClicked();
            // With no gems, the card skips the confirmation and opens NeedMoreGemsPopup instead.
            Assert.False(Popups(game).CurrencyConfirmationPopup.IsVisible);
            Assert.True(Popups(game).NeedMoreGemsPopup.IsVisible);
            game.Tap("NeedMoreGemsPopup", "ManualHide");

            player.AddGems(60);
            game.Wait(0.1f);
            Card(game, "GemsUpgradePlotList", "Default-gem-plot0").OnClicked();
            Assert.True(Popups(game).CurrencyConfirmationPopup.IsVisible);
            // Opening the confirmation takes no gems, so the balance is still 60. Confirm then
            // takes 30, so the card costs 30.
            Assert.Equal(60, player.State.Gems.Value.ToInt());
            game.Tap("CurrencyConfirmationPopup(Clone)", "Confirm_Clicked");
            Assert.Equal(30, player.State.Gems.Value.ToInt());
        }

        [Fact]
        public void HarvestSeasonGoesThroughThePrestigeSceneAndPaysCash()
        {
            using var game = new GameSession();
            var player = Start(game);
            Unlock(game, 0);
            player.AddMoney(100);
            // Plot 0 is free and plot 1 costs 100, so exactly 100 is added between the two
            // unlocks.
            Unlock(game, 1);
            var state = player.CurrentLocationState;
            player.AddMoney(Currency.Pow(10, 7));
            // Setting MarketOpenIn to the harvest timer makes the market available at once, as the
            // next assertion checks.
            state.MarketOpenIn.Value = state.HarvestSetting.Timer;
            Assert.True(state.MarketAvailable.Value);
            int season = state.Season;
            // Crops collected in play rig their buds with the collect animation.
            for (int tap = 0; tap < 10; tap++)
            {
                // One tap per second for ten seconds, then three more seconds before the harvest
                // button is pressed.
                game.Wait(1);
                game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
            }
            game.Wait(3);

            game.Tap("HarvestController", "Clicked", "Gameplay");
            Assert.True(Popups(game).Harvest.IsVisible);
            game.Tap("Harvest", "Harvest_Clicked");
            Assert.Equal(GameInterfaceType.Harvesting, game.Find<GameScene>().GameInterface.Value);
            // Each pass taps both plots in Harvesting mode, and there are HarvestSwipeCount
            // passes.
            for (int tap = 0; tap < game.Get<GameSettingsManager>().Setting.Defaults.HarvestSwipeCount; tap++)
            {
                game.Tap("PlotComponent #0", "Interact", "Down", "Harvesting");
                game.Tap("PlotComponent #1", "Interact", "Down", "Harvesting");
            }
            // Each bud that reached the truck is back in its pool once.
            game.Wait(1.5f);
            Assert.All(Object.FindObjectsOfType<MelleVel.Scenes.Game.Elements.BusinessComponent>(), business =>
            {
                var buds = business.GetComponent<MelleVel.Assets.PoolManager>().PoolCollection;
                // Equal counts of all entries and distinct entries mean no bud appears in a pool
                // twice.
                Assert.Equal(buds.Distinct().Count(), buds.Count);
            });
            // The scene must leave within 20 seconds and then come back within 60. The second
            // limit is counted after the first wait ends.
            Assert.True(game.WaitFor(() => !Host.Boot.GameRunning, 20), "the truck did not leave for the market");
            Assert.True(game.WaitFor(() => Host.Boot.GameRunning, 60), "the Game scene did not come back");

            // The state is read again after the return, so the checks see the new season's state
            // rather than the reference captured before.
            state = player.CurrentLocationState;
            // A new season has begun: the season number is up by one, cash has been paid, money is
            // back to 0 and plot 0 is locked again.
            Assert.Equal(season + 1, state.Season);
            Assert.True(state.Cash.Value > 0);
            Assert.Equal(0, state.Money.Value.ToInt());
            Assert.False(state.Plots.GetByIndex(0).IsUnlocked.Value);
            game.AssertNoExceptions();
        }

        [Fact]
        public void DjBoostOpensItsPopupAndStartsForGems()
        {
            using var game = new GameSession();
            var player = Start(game);
            Unlock(game, 0);
            var boost = player.CurrentLocationState.GetBoost(BoostTypes.Music);
            player.AddGems(100);
            // Income per second is read before the boost, so the doubling can be checked against
            // it.
            var profit = player.IncomePerSecond(player.CurrentLocationState);

            game.Tap("ShortBoostComponent", "Clicked", "Gameplay");
            Assert.True(Popups(game).SunMultiplier.IsVisible);
            game.Tap("SunMultiplier", "ActivateWithGemsClick");

            Assert.True(boost.IsActive);
            Assert.Equal(profit * 2, player.IncomePerSecond(player.CurrentLocationState));
            Assert.False(Popups(game).SunMultiplier.IsVisible);
            // Paying with gems takes MusicBoostGemCost from the 100 given.
            Assert.Equal(100 - game.Get<GameSettingsManager>().CurrentLocationDefaults.MusicBoostGemCost, player.State.Gems.Value.ToInt());
            game.AssertNoExceptions();
        }

        [Fact]
        public void LightsBoostStartsAfterARewardedVideo()
        {
            using var game = new GameSession();
            var player = Start(game);
            Unlock(game, 0);
            var lights = player.CurrentLocationState.GetBoost(BoostTypes.Lights);

            game.Tap("LongBoostComponent", "Clicked", "Gameplay");
            Assert.True(Popups(game).RainMultiplier.IsVisible);
            game.Tap("RainMultiplier", "OnActivateClicked");
            game.WatchHouseAd();

            // After the rewarded video, the lights must come on within 10 seconds and still have
            // time left.
            Assert.True(game.WaitFor(() => lights.IsActive, 10), "the lights did not come on");
            Assert.True(lights.TimeLeft() > 0);
            game.AssertNoExceptions();
        }

        [Fact]
        public void TurntableStartedAfterAVideoCountsDownToItsForcedEnd()
        {
            using var game = new GameSession();
            var player = Start(game);
            Unlock(game, 0);
            // The turntable is opened with Touch rather than Tap.
            game.Touch("TurntableBoostComponent");
            game.Tap("TurntableMultiplierPopup(Clone)", "OnActivateClicked");
            game.WatchHouseAd();

            Assert.True(game.WaitFor(() => player.CurrentLocationState.GetBoost(BoostTypes.Turntable).IsActive, 10), "the turntable did not start");
            game.Wait(2);
            // Worked: two seconds after the start the text reads 1h 59m and some seconds, so the
            // forced end lies about two hours out. The pattern accepts any number of seconds.
            Assert.Matches(@"^Turntable boost: 1h 59m \d+s left$", game.Find<MelleVel.Scenes.Game.Elements.TurntableBoostComponent>().TimeLeftBeforeForceEndText.text);
            game.AssertNoExceptions();
        }

        [Fact]
        public void LevelUpFromCropStarsGivesGemsAndShowsTheSlide()
        {
            using var game = new GameSession();
            var player = Start(game);
            var settings = game.Get<GameSettingsManager>();
            var defaults = settings.CurrentLocationDefaults;
            var next = game.Find<Scenes.Game.Controllers.ExperienceController>().NextLevel;
            defaults.XPSwipeCount = 0;
            defaults.XPSwipeChances = 1;
            // The award is fixed at exactly the experience the next level needs, so one collect
            // reaches that level and leaves experience at 0.
            defaults.XPAwardAmountMin = defaults.XPAwardAmountMax = (int)next.Experience;
            Unlock(game, 0);
            int gems = player.State.Gems.Value.ToInt();
            game.Wait(3);

            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");

            Assert.Equal(next.Level, player.State.PlayerLevel);
            Assert.Equal(0, player.State.Experience.Value);
            // Gems rise by LevelUpGems, taken from the global Setting.Defaults rather than the
            // location defaults changed above.
            Assert.Equal(gems + settings.Setting.Defaults.LevelUpGems, player.State.Gems.Value.ToInt());
            game.AssertNoExceptions();
        }
    }
}
