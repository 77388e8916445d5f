using System;
using System.IO;
using System.Linq;
using Host;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Scenes.Bootup;
using MelleVel.Settings;
using MelleVel.State;
using TMPro;
using UnityEngine;
using Xunit;
using Zenject;

namespace MelleVel.Tests
{
    /// <summary>Jobs A 2-11: start-up, data and persistence, played from the program's start.</summary>
    public class StartupJobsTests
    {
        static string NewDir() => Path.Combine(Path.GetTempPath(), "mellevel-startup-" + Guid.NewGuid().ToString("N"));

        static T Active<T>(string name) where T : Component =>
            EngineHost.AllObjects.Where(g => g.name == name && g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        static bool Shown(string name) => EngineHost.AllObjects.Any(g => g.name == name && g.activeInHierarchy);

        /// <summary>Boots only up to a condition on the Bootup scene (the Game scene may never come); arrange runs on the server before its first frame.</summary>
        static void BootUntil(string dir, Func<bool> condition, Action<GameServer.Server> arrange = null)
        {
            Boot.Start(dir);
            arrange?.Invoke(Boot.Server);
            Assert.True(Boot.RunUntil(condition, 60f), "the boot did not reach the expected point");
        }

        static string PlayerID(GameSession game) => game.Get<PlayerStateManager>().GetPlayerID();

        static T Resolve<T>() => ProjectContext.Instance.Container.Resolve<T>();

        [Fact]
        public void ForceUpdateBlocksPlayAndOpensTheStore()
        {
            var dir = NewDir();
            var output = Console.Out;
            var printed = new StringWriter();
            try
            {
                BootUntil(dir, () => Shown("ForceUpdatePopup"), server => server.MinVersion = "99.0");
                Assert.Contains("99.0", Active<TextMeshProUGUI>("UpdateMessage").text);
                Boot.RunUntil(() => false, 2f);
                Assert.False(Boot.GameRunning);
                Console.SetOut(printed);
                Commands.Tap("UpdateButton", null);
                Assert.Contains("[OpenURL] " + Resolve<GameSettingsManager>().Setting.Defaults.RateGameAndroidUrl, printed.ToString());
            }
            finally
            {
                Console.SetOut(output);
                Boot.Stop();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ObsoleteFlagIsClearedWhenTheServerNoLongerAsks()
        {
            var dir = NewDir();
            try
            {
                BootUntil(dir, () => Shown("ForceUpdatePopup"), server => server.MinVersion = "99.0");
                Boot.Stop();
                using var game = new GameSession(dir);
                Assert.False(game.Get<PlayerStateManager>().StateMeta.IsObsolete);
                Assert.Equal("", game.Get<PlayerStateManager>().StateMeta.MinVersion);
            }
            finally
            {
                Boot.Stop();
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void OperatorRestoreReplacesTheLocalSaveOnLoad()
        {
            string id, restored;
            var dir = NewDir();
            using (var first = new GameSession(dir))
            {
                var state = first.Get<PlayerStateManager>();
                state.AddGems(1234);
                restored = state.PlayerStateSaveManager.GetSerializedState();
                state.AddGems(1000);
                id = PlayerID(first);
                first.Stop();
                new GameServer.Server(stateFile: Path.Combine(dir, "server.json")).QueueRestoreProgress(id, "Restore", "Your farm is back", restored);
                try
                {
                    BootUntil(dir, () => Shown("AdminRestoreProgressPopup"));
                    Assert.Equal("Your farm is back", Active<TextMeshProUGUI>("Message").text);
                    Commands.Tap("LoadButton", null);
                    Assert.True(Boot.RunUntil(() => Boot.GameRunning, 60f));
                    Assert.Equal(new Currency(1234), Resolve<PlayerStateManager>().State.Gems.Value);
                }
                finally { Boot.Stop(); }
            }
        }

        [Fact]
        public void OperatorRestoreCancelKeepsTheLocalSave()
        {
            var dir = NewDir();
            using var first = new GameSession(dir);
            var state = first.Get<PlayerStateManager>();
            string restored = state.PlayerStateSaveManager.GetSerializedState();
            state.AddGems(777);
            var local = state.State.Gems.Value;
            var id = PlayerID(first);
            first.Stop();
            new GameServer.Server(stateFile: Path.Combine(dir, "server.json")).QueueRestoreProgress(id, "Restore", "Back", restored);
            try
            {
                BootUntil(dir, () => Shown("AdminRestoreProgressPopup"));
                Commands.Tap("CancelButton", null);
                Assert.True(Boot.RunUntil(() => Boot.GameRunning, 60f));
                Assert.Equal(local, Resolve<PlayerStateManager>().State.Gems.Value);
                Assert.Equal(id, Resolve<PlayerStateManager>().GetPlayerID());
            }
            finally { Boot.Stop(); }
        }

        [Fact]
        public void OfflineBundleBootAsksToRetryAndRetryReloads()
        {
            var dir = NewDir();
            Directory.CreateDirectory(dir);
            Application.persistentDataPath = dir;
            // A manifest an earlier start downloaded, naming a boot bundle this device has not fetched; the CDN is unreachable.
            PlayerPrefs.SetString("BundleManifestCollection", "{\"contents\":[{\"bundleName\":\"boot-skins\",\"hash\":\"00000000000000000000000000000002\",\"autoLoad\":true}]}");
            try
            {
                BootUntil(dir, () => Shown("InternetConnectionPopup"));
                Assert.Equal("boot-skins", Resolve<MelleVel.RemoteAssets.RemoteAssetsManager>().BundleManifestCollection.Contents.Single().BundleName);
                var scene = Active<BootupScene>("BootupScene");
                var retry = scene.InternetPopupCloseCallBack;
                Commands.Tap("RetryButton", null);
                Assert.True(Boot.RunUntil(() => !ReferenceEquals(retry, scene.InternetPopupCloseCallBack), 40f), "the retry did not rerun the bundle load");
                Assert.True(Shown("InternetConnectionPopup"));
                Assert.False(Boot.GameRunning);
            }
            finally { Boot.Stop(); Directory.Delete(dir, true); }
        }

        [Fact]
        public void LoadingTipIsShownFromTheBundledTips()
        {
            var dir = NewDir();
            try
            {
                BootUntil(dir, () => !string.IsNullOrEmpty(Active<TextMeshProUGUI>("Tip")?.text));
                Assert.Equal("Grower tip", Active<TextMeshProUGUI>("TipsTitle").text);
                Assert.Contains(Active<TextMeshProUGUI>("Tip").text, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Tips.json")));
            }
            finally { Boot.Stop(); Directory.Delete(dir, true); }
        }

        [Fact]
        public void RemoteConfigFallsBackToBundledThenPrefersTheCachedCopy()
        {
            var dir = NewDir();
            using var first = new GameSession(dir);
            var settings = first.Get<GameSettingsManager>();
            Assert.Equal(5, settings.Setting.Defaults.mLevelUpGems);
            Assert.Equal("Grower tip", first.Get<LocalizationManager>().Resolve("Grower tip", null));
            // What a download of Config.json would have left in the cache: the bundled config with one value changed.
            var config = "{\"Settings\": " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Settings", "Setting.json")).Replace("\"levelUpGems\": 5", "\"levelUpGems\": 7")
                + ", \"Languages\": " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Languages.json")) + "}";
            PlayerPrefs.SetString("ConfigData", config);
            first.Stop();
            using (var second = new GameSession(dir))
            {
                Assert.Equal(7, second.Get<GameSettingsManager>().Setting.Defaults.mLevelUpGems);
                PlayerPrefs.SetString("ConfigData", "{broken");
                second.Stop();
            }
            using var third = new GameSession(dir);
            Assert.Equal(5, third.Get<GameSettingsManager>().Setting.Defaults.mLevelUpGems);
            Assert.False(PlayerPrefs.HasKey("ConfigData"));
            third.AssertNoExceptions();
        }

        [Fact]
        public void LocalSaveIsWrittenOnTimeAndLoadedOnTheNextStart()
        {
            var dir = NewDir();
            using var first = new GameSession(dir);
            var state = first.Get<PlayerStateManager>();
            state.AddGems(321, false, false);
            var gems = state.State.Gems.Value;
            Assert.True(first.WaitFor(() => PlayerPrefs.GetString("playerSaveData", "").Contains("\"gems\":\"" + gems.ToString(false) + "\""), state.PlayerStateSaveManager.LocalSaveInterval + 5f), "no timed local save");
            first.Stop();
            using var second = new GameSession(dir);
            Assert.Equal(gems, second.Get<PlayerStateManager>().State.Gems.Value);
            second.AssertNoExceptions();
        }

        [Fact]
        public void LegacyUnencryptedSaveIsLoadedAndMovedToTheEncryptedFile()
        {
            var dir = NewDir();
            string saved;
            using (var first = new GameSession())
            {
                first.Get<PlayerStateManager>().AddGems(4321, false, false);
                saved = first.Get<PlayerStateManager>().PlayerStateSaveManager.GetSerializedState();
            }
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "save00.dat"), saved);
            using var game = new GameSession(dir);
            Assert.Equal(new Currency(4321), game.Get<PlayerStateManager>().State.Gems.Value);
            Assert.False(File.Exists(Path.Combine(dir, "save00.dat")));
            Assert.True(File.Exists(Path.Combine(dir, "save00.dat.unc")));
            Assert.True(File.Exists(Path.Combine(dir, "save00.enc")));
        }

        [Fact]
        public void ResumeTakesTheServerClock()
        {
            using var game = new GameSession();
            var ahead = DateTime.UtcNow.AddHours(2);
            game.Server.Clock = () => ahead;
            Commands.Run("pause");
            Commands.Run("resume");
            Assert.True(game.WaitFor(() => game.Server.WasCalled("players/session/resume") && MelleVel.GameTime.TimeManager.Time >= new DateTimeOffset(ahead).ToUnixTimeSeconds(), 10f));
            game.AssertNoExceptions();
        }
    }
}
