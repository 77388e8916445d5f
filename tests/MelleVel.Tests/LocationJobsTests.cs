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
    /// <summary>Locations and events (JOBS.md D, jobs 37–42), played from the start.</summary>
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
                first.Tap("WelcomePopup", "ManualHide");
                first.Tap("SkipTutorialButtonController", "OnClicked");
                first.Tap("SkipTutorialPopup(Clone)", "OnContinueClicked");
                first.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
                first.Tap("PresetItem(Clone)", "OnClicked");
                first.Get<PlayerStateManager>().AddMoney(100);
                first.Tap("PlotComponent #1", "Interact", "Down", "Gameplay");
                first.Tap("PresetItem(Clone)", "OnClicked");
            }
            finally { first.Stop(); }
            var game = new GameSession(first.Dir);
            var setting = game.Get<GameSettingsManager>().Setting;
            Assert.True(game.WaitFor(() => setting.DestinationEvents.All(e => e.SkinBundle.HasDownloaded.Value)
                && setting.BoulderSettings.All(b => b.SkinBundle.HasDownloaded.Value), 10), "the skins' bundles did not load");
            return game;
        }

        static void OpenLocations(GameSession game) => game.Tap("LocationButtonController", "OnClicked");

        [Fact]
        public void JoiningTheEventTravelsThereAndTheHomeCardTravelsBack()
        {
            using var game = Traveller();
            var player = game.Get<PlayerStateManager>();
            var festival = game.Get<GameSettingsManager>().Setting.DestinationEvents.Single();
            OpenLocations(game);
            game.Tap("PresetEventCard(Clone)", "CardClicked");
            game.Tap("DestinationEventJoinPopup(Clone)", "OnJoinClicked");
            Assert.True(game.WaitFor(() => player.CurrentLocationID == "Amsterdam" && Boot.GameRunning, 10));
            Assert.True(festival.HasPlayerJoinedEvent);
            // The first visit shows the event's tutorial, a page a tap.
            Assert.True(game.WaitFor(() => game.Find<DestinationEventTutorial>() != null, 5));
            game.Tap("DestinationEventTutorial(Clone)", "OnButtonClicked");
            Assert.False(festival.EventState.HasSeenTutorial);
            game.Tap("DestinationEventTutorial(Clone)", "OnButtonClicked");
            Assert.True(festival.EventState.HasSeenTutorial);

            OpenLocations(game);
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
            player.AddSeeds(toronto.Cash - 1);
            game.Tap("BoulderUnlockPopup(Clone)", "BuyWithCash");
            Assert.False(toronto.HasPlayerJoined);

            player.AddSeeds(1);
            game.Tap("BoulderUnlockPopup(Clone)", "BuyWithCash");

            Assert.True(toronto.HasPlayerJoined);
            Assert.Equal(0, player.State.Cash.Value.ToInt());
            Assert.True(game.WaitFor(() => player.CurrentLocationID == "Toronto" && Boot.GameRunning, 10));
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
            game.Tap("CurrencyConfirmationPopup(Clone)", "Confirm_Clicked");

            Assert.True(toronto.HasPlayerJoined);
            Assert.Equal(toronto.UnlockCoolDownTime, toronto.BoulderState.UnlockCoolDownTimeLeft.Value, 0);
            Assert.Equal(0, player.State.Money.Value.ToInt());
            game.Wait(1);
            Assert.Equal("Default", player.CurrentLocationID);
            game.AssertNoExceptions();
        }

        [Fact]
        public void JoiningTheTournamentSendsTheNicknameAndKeepsTheGroup()
        {
            using var game = Traveller();
            var player = game.Get<PlayerStateManager>();
            game.Tap("GoalTournamentJoinButtonController", "OnButtonClicked");
            game.Tap("GoalTournamentJoinPopup", "OnJoinClick");
            game.Find<GoalTournamentJoinPopup>().NicknamePrompt.text = "Grower";
            game.Tap("GoalTournamentJoinPopup", "OnJoinClick");

            Assert.True(game.WaitFor(() => player.State.GoalTournamentState?.JoinedLeaderboardId != null, 10));
            Assert.True(game.Server.WasCalled("players/tournament/join"));
            Assert.Equal("Grower", player.State.Nickname);
            game.AssertNoExceptions();
        }

        [Fact]
        public void EventLeaderboardAsksANicknameThenJoinsTheEventTournament()
        {
            using var game = Traveller();
            var player = game.Get<PlayerStateManager>();
            var festival = game.Get<GameSettingsManager>().Setting.DestinationEvents.Single();
            OpenLocations(game);
            game.Tap("PresetEventCard(Clone)", "CardClicked");
            game.Tap("DestinationEventJoinPopup(Clone)", "OnJoinClicked");
            Assert.True(game.WaitFor(() => game.Find<DestinationEventTutorial>() != null, 10));
            game.Tap("DestinationEventTutorial(Clone)", "Close");

            game.Tap("DestinationEventProgress", "OnEventLeaderBoardClicked");
            game.Find<NicknamePromptPopup>().NicknamePrompt.text = "Grower";
            game.Tap(game.Find<NicknamePromptPopup>().name, "OnAcceptClicked");

            Assert.True(game.WaitFor(() => festival.EventState.HasJoinedEventTournament, 10));
            Assert.True(game.Server.WasCalled("players/event/join"));
            Assert.Equal("Grower", player.State.Nickname);
            game.Tap("DestinationEventProgress", "OnEventLeaderBoardClicked");
            Assert.True(game.WaitFor(() => game.Find<DestinationEventLeaderboardPopup>() != null, 5));
            game.AssertNoExceptions();
        }
    }
}
