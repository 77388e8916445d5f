/*
 * Boots the whole game host against a new temporary data folder and waits up to 90 seconds for the
 * Game scene. It then checks two things: every plot listed in the current location's settings must
 * be shown by an active PlotComponent, and the fake server must have received the session start
 * call. The host is stopped and the folder deleted even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using MelleVel.Game.Elements;
using MelleVel.Settings;
using UnityEngine;
using Xunit;
using Zenject;

namespace MelleVel.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootReachesTheGameSceneWithTheSettingsPlots()
        {
            var dir = Path.Combine(Path.GetTempPath(), "mellevel-boot-" + Guid.NewGuid().ToString("N"));
            try
            {
                Boot.Start(dir);
                Assert.True(Boot.RunUntil(() => Boot.GameRunning, 90f), "the Game scene did not start");
                // Two more frames pass before plots are counted, so the check runs on the scene
                // after it has settled.
                EngineHost.RunFrames(2);

                var settings = ProjectContext.Instance.Container.Resolve<GameSettingsManager>();
                int plots = settings.CurrentLocationSettings.Plots.Count;
                Assert.True(plots > 0);
                var shown = EngineHost.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<PlotComponent>());
                Assert.Equal(plots, shown.Count());
                Assert.True(Boot.Server.WasCalled("players/session/start"));
            }
            finally
            {
                Boot.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
