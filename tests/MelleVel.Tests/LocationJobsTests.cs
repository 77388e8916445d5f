/*
 * These tests play travel and timed events end to end. Traveller unlocks two plots in one session,
 * stops it and starts a second session on the same data folder, then waits for the skin bundles.
 * The tests join the destination event, unlock the boulder location with cash or coins, join
 * tournaments, and collect or extend an event after it ends. An end is reached by replacing the
 * fake server's clock and running pause and resume. Checks that follow a scene change wait for the
 * location ID and GameRunning together.
 */
using System.Linq;
using Host;
using MelleVel.Scenes.Game.Popups.DestinationEvent;
using MelleVel.Scenes.Game.Popups.NicknamePrompt;
using MelleVel.Settings;
using MelleVel.Scenes.Game.Popups.GoalTournament;
using MelleVel.State;
using Xunit;

namespace MelleVel.Tests
{
    /// <summary>Locations and events, played from the start.</summary>
    public class LocationJobsTests
    {
        /// <summary>
        /// A player with the tutorial skipped and two plots growing (what opens locations and goals),
        /// started again so the Game scene shows the location button; waits for the skins' bundles.
        /// </summary>
        static GameSession Traveller()
        {
            var first = new GameSession();
            try
            {
                // This session only builds the saved progress. It is stopped in finally so its
                // folder can be reopened even if a tap fails.
                first.Tap("WelcomePopup", "ManualHide");
                first.Tap("SkipTutorialButtonController", "OnClicked");
                first.Tap("SkipTutorialPopup(Clone)", "OnContinueClicked");
                first.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
                first.Tap("PresetItem(Clone)", "OnClicked");
                // 100 coins pay for plot 1, the same price the farm tests show.
                first.Get<PlayerStateManager>().AddMoney(100);
                first.Tap("PlotComponent #1", "Interact", "Down", "Gameplay");
                first.Tap("PresetItem(Clone)", "OnClicked");
            }
            finally { first.Stop(); }
            // A second session on the first one's folder starts from the saved progress, where the
            // location button is shown.
            var game = new GameSession(first.Dir);
            var setting = game.Get<GameSettingsManager>().Setting;
            // A failed start is stopped here, so the next test starts clean.
            if (!game.WaitFor(() => setting.DestinationEvents.All(e => e.SkinBundle.HasDownloaded.Value)
                && setting.BoulderSettings.All(b => b.SkinBundle.HasDownloaded.Value), 10)) { game.Dispose(); Assert.Fail("the skins' bundles did not load"); }
            return game;
        }

        static void OpenLocations(GameSession game) => game.Tap("LocationButtonController", "OnClicked");

        /// <summary>A traveller who joined the event, is there and closed its tutorial.</summary>
        internal static GameSession TravellerAtEvent()
        {
            var game = Traveller();
            OpenLocations(game);
            game.Tap("PresetEventCard(Clone)", "CardClicked");
            game.Tap("DestinationEventJoinPopup(Clone)", "OnJoinClicked");
            Assert.True(game.WaitFor(() => game.Find<DestinationEventTutorial>() != null, 10));
            // Close dismisses the tutorial without paging through it.
            game.Tap("DestinationEventTutorial(Clone)", "Close");
            return game;
        }

        [Fact]
        public void JoiningTheEventTravelsThereAndTheHomeCardTravelsBack()
        {
            using var game = Traveller();
            var player = game.Get<PlayerStateManager>();
            var festival = game.Get<GameSettingsManager>().Setting.DestinationEvents.Single();
            OpenLocations(game);
            game.Tap("PresetEventCard(Clone)", "CardClicked");
            game.Tap("DestinationEventJoinPopup(Clone)", "OnJoinClicked");
            // Joining moves the player to the event's location, and the scene must be running
            // there before the checks continue.
            Assert.True(game.WaitFor(() => player.CurrentLocationID == "Amsterdam" && Boot.GameRunning, 10));
            Assert.True(festival.HasPlayerJoinedEvent);
            // The first visit shows the event's tutorial, a page a tap.
            Assert.True(game.WaitFor(() => game.Find<DestinationEventTutorial>() != null, 5));
            // The tutorial has two pages: after the first tap it is not yet marked seen, and after
            // the second it is.
            game.Tap("DestinationEventTutorial(Clone)", "OnButtonClicked");
            Assert.False(festival.EventState.HasSeenTutorial);
            game.Tap("DestinationEventTutorial(Clone)", "OnButtonClicked");
            Assert.True(festival.EventState.HasSeenTutorial);

            OpenLocations(game);
            // The default location's card takes the player home, and the player stays joined to
            // the event.
            game.Tap("DefaultLocationCard", "CardClicked");
            Assert.True(game.WaitFor(() => player.CurrentLocationID == "Default" && Boot.GameRunning, 10));
            Assert.True(festival.HasPlayerJoinedEvent);
            game.AssertNoExceptions();
        }

        [Fact]
        public void BoulderUnlockWithCashTakesItOnlyWhenEnoughAndTravelsThere()
        {
            using var game = Traveller();
            var player = game.Get<PlayerStateManager>();
            var toronto = game.Get<GameSettingsManager>().Setting.BoulderSettings.Single();
            OpenLocations(game);
            game.Tap("PresetBoulderCard(Clone)", "CardClicked");
            // One cash short of the price, so the buy is refused and the player does not join.
            player.AddSeeds(toronto.Cash - 1);
            game.Tap("BoulderUnlockPopup(Clone)", "BuyWithCash");
            Assert.False(toronto.HasPlayerJoined);

            player.AddSeeds(1);
            game.Tap("BoulderUnlockPopup(Clone)", "BuyWithCash");

            Assert.True(toronto.HasPlayerJoined);
            // Exactly the price was added, so the cash left is 0.
            Assert.Equal(0, player.State.Cash.Value.ToInt());
            Assert.True(game.WaitFor(() => player.CurrentLocationID == "Toronto" && Boot.GameRunning, 10));
            // The first visit walks through the menus, a page a step: the menu and plot upgrade steps wait for their buttons.
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Boulder.Popups.BoulderTutorialPopup>() != null, 5));
            // HasSeenTutorial is checked false before each of the eight steps, so only the last
            // step marks the tutorial seen.
            foreach (var step in new[] { "OnButtonClicked", "OnButtonClicked", "OnMenuButtonClicked", "OnButtonClicked", "OnButtonClicked", "OnPlotUpgradeButtonClicked", "OnButtonClicked", "OnButtonClicked" })
            {
                Assert.False(toronto.BoulderState.HasSeenTutorial);
                game.Tap("BoulderTutorialPopup(Clone)", step);
            }
            Assert.True(toronto.BoulderState.HasSeenTutorial);
            game.AssertNoExceptions();
        }

        [Fact]
        public void BoulderUnlockWithCoinsStartsTheCooldownAndStaysHome()
        {
            using var game = Traveller();
            var player = game.Get<PlayerStateManager>();
            var toronto = game.Get<GameSettingsManager>().Setting.BoulderSettings.Single();
            OpenLocations(game);
            game.Tap("PresetBoulderCard(Clone)", "CardClicked");
            player.AddMoney(toronto.Coins);
            game.Tap("BoulderUnlockPopup(Clone)", "BuyWithCoins");
            // Paying with coins needs a confirmation popup, which the cash buy above did not.
            game.Tap("CurrencyConfirmationPopup(Clone)", "Confirm_Clicked");

            Assert.True(toronto.HasPlayerJoined);
            // The cooldown left equals the full cooldown to 0 decimal places, which means it has
            // just started.
            Assert.Equal(toronto.UnlockCoolDownTime, toronto.BoulderState.UnlockCoolDownTimeLeft.Value, 0);
            Assert.Equal(0, player.State.Money.Value.ToInt());
            // A second later the player is still at Default: the coin unlock does not travel.
            game.Wait(1);
            Assert.Equal("Default", player.CurrentLocationID);
            game.AssertNoExceptions();
        }

        /// <summary>Taps open each crate the popups show, and closes the other popups (the event's teaser, offers) that come up meanwhile.</summary>
        static void OpenCrates(GameSession game)
        {
            // Runs ten rounds of two seconds each. Every round taps a visible crate and hides
            // every other visible popup.
            for (int i = 0; i < 10; i++)
            {
                game.Wait(2);
                var c = game.Find<MelleVel.Scenes.Game.Popups.CrateOpen.CrateOpenPopup>();
                if (c != null && c.IsVisible) game.Tap(c.name, "OnPlayerTap");
                foreach (var open in UnityEngine.Object.FindObjectsOfType<MelleVel.Base.BasePopup>().Where(p => p.IsVisible && p != c))
                    game.Tap(open.name, "ManualHide");
            }
        }

        [Fact]
        public void JoinedTournamentScoresGoalsAndPaysThePrizeOfTheRankAtItsEnd()
        {
            using var game = Traveller();
            var player = game.Get<PlayerStateManager>();
            game.Tap("GoalTournamentJoinButtonController", "OnButtonClicked");
            // The first join click finds no nickname. The second click, made after a nickname is
            // typed, is the one expected to join.
            game.Tap("GoalTournamentJoinPopup", "OnJoinClick");
            game.Find<GoalTournamentJoinPopup>().NicknamePrompt.text = "Grower";
            game.Tap("GoalTournamentJoinPopup", "OnJoinClick");

            Assert.True(game.WaitFor(() => player.State.GoalTournamentState?.JoinedLeaderboardId != null, 10));
            Assert.True(game.Server.WasCalled("players/tournament/join"));
            Assert.Equal("Grower", player.State.Nickname);
            // A grow goal claimed scores its crate's points.
            game.Tap("GrowGoalButtonController", "OnButtonClicked");
            var card = UnityEngine.Object.FindObjectsOfType<MelleVel.Scenes.Game.Popups.GrowGoal.GrowGoalCard>().First(c => c.GrowGoalSlot.IsAssigned);
            // Marks the goal's target as hit directly, so it can be claimed at once.
            card.GrowGoalSlot.GrowGoalState.HasHitTargetValue = true;
            game.Tap(card.name, "Claim_Clicked");
            OpenCrates(game);
            // Waits up to ten seconds for the score call after the crates are opened.
            Assert.True(game.WaitFor(() => game.Server.WasCalled("players/tournament/score"), 10));
            // The running tournament's board shows the player's row and current prize.
            game.Tap("GoalTournamentJoinButtonController", "OnButtonClicked");
            var board = game.Find<GoalTournamentActivePopup>().GetComponent<GoalTournamentLeaderboard>();
            Assert.True(game.WaitFor(() => board.ContentRoot.activeInHierarchy, 10));
            Assert.Contains(board.LeaderboardTop3Root.GetComponentsInChildren<TournamentLeaderboardRow>(), r => r.NameLabel.text == "Grower");
            // The shown prize is the one whose rank range starts at 1, the player's place on this
            // board.
            Assert.Equal(1, board.CurrentPrize.Reward.RankMin);
            game.Tap("GoalTournamentActivePopup", "ManualHide");

            var tournaments = game.Get<MelleVel.GoalTournament.GoalTournamentManager>();
            var tournament = tournaments.ActiveTournamentEvent;
            // Moving the server clock past the end makes the manager report an uncollected reward.
            PassTheEnd(game, tournament.EndTime);
            Assert.True(game.WaitFor(() => tournaments.PlayerHasUncollectedReward, 10));
            game.Tap("GoalTournamentJoinButtonController", "OnButtonClicked");
            var popup = game.Find<GoalTournamentCollectRewardsPopup>();
            Assert.True(game.WaitFor(() => popup.Leaderboard.ContentRoot.activeInHierarchy, 10));
            Assert.True(popup.ContainerRewardAvailable.activeInHierarchy);
            // The rank 1 prize of the joined tier is read before collecting, because collecting
            // sets the tournament state to null.
            var prize = tournament.GetRewardByRank(player.State.GoalTournamentState.JoinedTier, 1);
            var gems = player.State.Gems.Value;
            game.Tap(popup.name, "OnCollectClicked");
            OpenCrates(game);

            Assert.Null(player.State.GoalTournamentState);
            Assert.True(player.State.Gems.Value >= gems + prize.DropQuantity1); // the gems drop (crates may hold more)
            // Collecting must leave state saving unpaused.
            Assert.False(player.PlayerStateSaveManager.IsPaused);
            game.AssertNoExceptions();
        }

        [Fact]
        public void EventLeaderboardAsksANicknameThenJoinsTheEventTournament()
        {
            using var game = TravellerAtEvent();
            var player = game.Get<PlayerStateManager>();
            var festival = game.Get<GameSettingsManager>().Setting.DestinationEvents.Single();

            game.Tap("DestinationEventProgress", "OnEventLeaderBoardClicked");
            game.Find<NicknamePromptPopup>().NicknamePrompt.text = "Grower";
            // Accepting the nickname joins the event tournament and saves the nickname to the
            // player state.
            game.Tap(game.Find<NicknamePromptPopup>().name, "OnAcceptClicked");

            Assert.True(game.WaitFor(() => festival.EventState.HasJoinedEventTournament, 10));
            Assert.True(game.Server.WasCalled("players/event/join"));
            Assert.Equal("Grower", player.State.Nickname);
            // Once the player has joined, the same tap opens the leaderboard popup.
            game.Tap("DestinationEventProgress", "OnEventLeaderBoardClicked");
            Assert.True(game.WaitFor(() => game.Find<DestinationEventLeaderboardPopup>() != null, 5));
            game.AssertNoExceptions();
        }

        /// <summary>The clock as the server tells it on the next resume: a minute past an event's or tournament's end.</summary>
        static void PassTheEnd(GameSession game, long endTime)
        {
            // Sixty seconds past the end. The clock function returns this same moment on every
            // later call.
            var end = endTime + 60;
            game.Server.Clock = () => System.DateTimeOffset.FromUnixTimeSeconds(end).UtcDateTime;
            // The game reads the server clock again on resume, so pause and resume apply the new
            // time.
            Commands.Run("pause");
            Commands.Run("resume");
        }

        [Fact]
        public void SkinBundlesAreServedFromTheDownloadCache()
        {
            using var game = Traveller();
            var assets = game.Get<MelleVel.RemoteAssets.RemoteAssetsManager>();
            var skin = game.Get<GameSettingsManager>().Setting.DestinationEvents.Single().SkinBundle.SkinID;
            // The skin Traveller waited for is already cached, so LoadPrefab's callback has run by
            // the time the next line checks it.
            Assert.True(assets.HasAssetBundleInCache(skin));
            MelleVel.DestinationEvent.DestinationEventSkin served = null;
            assets.LoadPrefab<MelleVel.DestinationEvent.DestinationEventSkin>(skin, 40, s => served = s, null);
            Assert.NotNull(served);
            Assert.Contains(served.Prefabs, p => p.GetComponent<DestinationEventProgressPopup>() != null);
            // An unknown skin ID is not reported as cached.
            Assert.False(assets.HasAssetBundleInCache("NoSuchSkin"));
            game.AssertNoExceptions();
        }

        [Fact]
        public void EndedEventCollectsEarnedRewardsAndTravelsHome()
        {
            using var game = TravellerAtEvent();
            var player = game.Get<PlayerStateManager>();
            var festival = game.Get<GameSettingsManager>().Setting.DestinationEvents.Single();
            player.AddSeeds(6); // the gems (1) and bronze crate (5) tiers
            var gems = player.State.Gems.Value.ToInt();
            PassTheEnd(game, festival.EndTime);
            // The collect button appears once the resumed game sees that the event has ended.
            Assert.True(game.WaitFor(() => game.Find<DestinationEventProgressPopup>()?.CollectButton.activeInHierarchy == true, 10));

            game.Tap(game.Find<DestinationEventProgressPopup>().name, "CollectClick");
            var crate = false;
            // Up to 20 rounds of two seconds, stopping early once the player is home with the
            // scene running. Each round taps any crate that is showing.
            for (int i = 0; i < 20 && !(player.CurrentLocationID == "Default" && Boot.GameRunning); i++)
            {
                game.Wait(2);
                var c = game.Find<MelleVel.Scenes.Game.Popups.CrateOpen.CrateOpenPopup>();
                if (c != null && c.IsVisible) { crate = true; game.Tap(c.name, "OnPlayerTap"); }
            }
            Assert.True(crate, "the bronze crate was not opened");
            Assert.Equal("Default", player.CurrentLocationID);
            Assert.True(player.State.Gems.Value.ToInt() >= gems + 25); // the gems tier (the crate may hold more)
            game.AssertNoExceptions();
        }

        [Fact]
        public void RewardCardShowsItsCrateInfoAndReminderTeasesTheEvent()
        {
            using var game = Traveller();
            // Left idle at home, the reminder teases the event not yet joined.
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Scenes.Game.Popups.EventReminder.EventReminderPopup>() != null, 120));
            game.Tap(game.Find<MelleVel.Scenes.Game.Popups.EventReminder.EventReminderPopup>().name, "OnCloseClick");

            OpenLocations(game);
            game.Tap("PresetEventCard(Clone)", "CardClicked");
            game.Tap("DestinationEventJoinPopup(Clone)", "OnJoinClicked");
            Assert.True(game.WaitFor(() => game.Find<DestinationEventTutorial>() != null, 10));
            game.Tap("DestinationEventTutorial(Clone)", "Close");
            game.Tap("DestinationEventProgress", "OnClicked");
            // Exactly one reward card on the progress popup offers a bronze crate, and clicking it
            // is expected to open the crate info popup.
            var card = game.Find<DestinationEventProgressPopup>().RewardCardsRoot.GetComponentsInChildren<MelleVel.DestinationEvent.DestinationEventRewardCard>()
                .Single(c => c.Reward.RewardType == MelleVel.Settings.Elements.RewardType.BronzeCrate);
            card.OnClick();
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Scenes.Game.Popups.GrowGoal.CrateInfoPopup>() != null, 5));
            game.AssertNoExceptions();
        }

        [Fact]
        public void EndedEventTimeIsExtendedWithGems()
        {
            using var game = TravellerAtEvent();
            var player = game.Get<PlayerStateManager>();
            var festival = game.Get<GameSettingsManager>().Setting.DestinationEvents.Single();
            player.AddSeeds(1);
            player.State.UserGroup = "A"; // the group offered the gems price
            // Adds ten gems over the default price, so exactly 10 are left after the extension is
            // bought.
            player.AddGems((int)festival.TimeExtension.DefaultPrice + 10);
            PassTheEnd(game, festival.EndTime);
            Assert.True(game.WaitFor(() => game.Find<DestinationEventProgressPopup>()?.BuyExtraTimeButton.activeInHierarchy == true, 10));

            game.Tap(game.Find<DestinationEventProgressPopup>().name, "BuyExtraTimeClick");
            game.Tap(game.Find<MelleVel.Scenes.Game.Popups.DestinationEvent.ExtendDestinationEvent.ExtendDestinationEventPopup>().name, "BuyExtraTime");

            Assert.True(game.WaitFor(() => player.CurrentLocationID == "Amsterdam" && Boot.GameRunning, 10));
            Assert.True(festival.IsActive);
            // Expects the extension's duration plus the 60 seconds the clock was moved past the
            // end, with 2 seconds of slack for play time.
            Assert.InRange(festival.EventState.BuyExtraDuration, festival.TimeExtension.Duration + 60, festival.TimeExtension.Duration + 62);
            Assert.Equal(10, player.State.Gems.Value.ToInt());
            game.AssertNoExceptions();
        }

        [Fact]
        public void ExtendingWithTooFewGemsAsksForGemsAndKeepsTheEventEnded()
        {
            using var game = TravellerAtEvent();
            var player = game.Get<PlayerStateManager>();
            var festival = game.Get<GameSettingsManager>().Setting.DestinationEvents.Single();
            player.AddSeeds(1);
            player.State.UserGroup = "A";
            PassTheEnd(game, festival.EndTime);
            Assert.True(game.WaitFor(() => game.Find<DestinationEventProgressPopup>()?.BuyExtraTimeButton.activeInHierarchy == true, 10));
            game.Tap(game.Find<DestinationEventProgressPopup>().name, "BuyExtraTimeClick");
            game.Tap(game.Find<MelleVel.Scenes.Game.Popups.DestinationEvent.ExtendDestinationEvent.ExtendDestinationEventPopup>().name, "BuyExtraTime");

            // With no gems added, the buy points to the gem store, adds no time and leaves the
            // event ended.
            Assert.NotNull(game.Find<MelleVel.Scenes.Game.Popups.NeedMoreGems.NeedMoreGemsPopup>());
            Assert.Equal(0, festival.EventState.BuyExtraDuration);
            Assert.False(festival.IsActive);
            game.AssertNoExceptions();
        }
    }
}
