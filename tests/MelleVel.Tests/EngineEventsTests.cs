using MelleVel.DataTypes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Popups.CrateOpen;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;
using Xunit;

namespace MelleVel.Tests
{
    /// <summary>The engine's parts the jobs rest on: a finger's touch on the farm, animation events, the drone's timer.</summary>
    public class EngineEventsTests
    {
        [Fact]
        public void TouchingALockedPlotOpensTheBusinessChoiceAndTouchingItsCropCollectsIt()
        {
            using var game = new GameSession();
            var scene = game.Find<GameScene>();
            var plot = game.Get<PlayerStateManager>().CurrentLocationState.Plots.GetByIndex(0);
            game.Tap("WelcomePopup", "ManualHide");
            game.Touch("PlotComponent #0");
            Assert.True(scene.ControllerSettings.PopupManager.BusinessSelection.IsVisible);
            game.Tap("PresetItem(Clone)", "OnClicked");
            Assert.True(plot.IsUnlocked.Value);
            game.WaitForOfferSkin();
            game.Wait(10);
            // Meanwhile the starter offer opened on its own; the player closes it.
            game.Tap("SpecialOfferPopup", "ManualHide");
            Currency grown = plot.ProductionAmount.Value;
            Assert.True(grown > 0);
            // The touch that opened the selection ended under the popup, so the plot still counts
            // as touched: the next touch on it is a click, the one after it collects.
            game.Touch("PlotComponent #0");
            game.Touch("PlotComponent #0");
            Assert.True(plot.ProductionAmount.Value < grown);
            scene.ToggleMenu();
            game.Wait(1);
            game.AssertNoExceptions();
        }

        /// <summary>Closes the welcome popup and shows a wood crate (two drops), waiting for its popup.</summary>
        static CrateOpenPopup OpenWoodCrate(GameSession game)
        {
            var popup = game.Find<GameScene>().ControllerSettings.PopupManager.CrateOpenPopup;
            game.Tap("WelcomePopup", "ManualHide");
            popup.OpenCrate(game.Get<GameSettingsManager>().Setting.Crates.FindByType(CrateSkinType.Wood), true);
            game.Wait(2);
            return popup;
        }

        [Fact]
        public void ACrateAppearsOpensOnATapAndDealsItsCards()
        {
            using var game = new GameSession();
            var popup = OpenWoodCrate(game);
            Assert.True(popup.IsVisible);
            for (int i = 0; i < 30 && popup.IsVisible; i++) { game.Tap(popup.name, "OnPlayerTap"); game.Wait(1.5f); }
            Assert.False(popup.IsVisible);
            game.AssertNoExceptions();
        }

        [Fact]
        public void ATapDuringEachCardsEntrySkipsItToItsPlace()
        {
            using var game = new GameSession();
            var popup = OpenWoodCrate(game);
            // The crate opens 1 s after the tap and deals its first card; a tap during its entry skips it.
            game.Tap(popup.name, "OnPlayerTap");
            game.Wait(1.2f);
            Assert.False(popup.CurrentCard.IsInPlace);
            game.Tap(popup.name, "OnPlayerTap");
            Assert.True(popup.CurrentCard.IsInPlace);
            game.Wait(1);
            // The popup reuses the card for the second drop: the skip works on it too.
            game.Tap(popup.name, "OnPlayerTap");
            Assert.False(popup.CurrentCard.IsInPlace);
            game.Tap(popup.name, "OnPlayerTap");
            Assert.True(popup.CurrentCard.IsInPlace);
            game.AssertNoExceptions();
        }

        [Fact]
        public void ADroneFliesOverWithinItsDelayOnceAPlotIsInUse()
        {
            using var game = new GameSession();
            var drones = game.Find<GameScene>().ControllerSettings.DoopersController;
            game.Tap("WelcomePopup", "ManualHide");
            game.Touch("PlotComponent #0");
            game.Tap("PresetItem(Clone)", "OnClicked");
            bool seen = false;
            for (int t = 0; t < 320 && !seen; t++) { game.Wait(1); seen = drones.ActiveDrone != null && drones.ActiveDrone.gameObject.activeInHierarchy; }
            Assert.True(seen);
            game.AssertNoExceptions();
        }
    }
}
