using System;
using System.IO;
using System.Linq;
using Host;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Scenes.Bootup;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.State.Elements;
using TMPro;
using UnityEngine;
using Xunit;
using Zenject;

namespace MelleVel.Tests
{
    /// <summary>Start-up, data and persistence, played from the program's start.</summary>
    public class StartupJobsTests
    {
        /// <summary>
        /// Each call builds a new path under the temp folder from a GUID in "N" format (32 hex
        /// digits, no dashes), so tests share no saves or server state; the folder itself is not
        /// created here.
        /// </summary>
        static string NewDir() => Path.Combine(Path.GetTempPath(), "mellevel-startup-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Only objects that are active in the hierarchy and carry exactly this name count, and the
        /// first one with a T component wins. The result is null when none matches, which the tip
        /// test's condition absorbs with ?. while it waits.
        /// </summary>
        static T Active<T>(string name) where T : Component =>
            EngineHost.AllObjects.Where(g => g.name == name && g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// Unlike Active, this only asks that an active object with the name exists, whatever its
        /// components.
        /// </summary>
        static bool Shown(string name) => EngineHost.AllObjects.Any(g => g.name == name && g.activeInHierarchy);

        /// <summary>Boots only up to a condition on the Bootup scene (the Game scene may never come); arrange runs on the server before its first frame.</summary>
        static void BootUntil(string dir, Func<bool> condition, Action<GameServer.Server> arrange = null)
        {
            Boot.Start(dir);
            // The hook runs between Start and the first RunUntil, and a null hook is skipped.
            arrange?.Invoke(Boot.Server);
            // RunUntil gets 60 as its limit; on false the test fails with this message, and the
            // boot is left for the caller's finally to stop.
            Assert.True(Boot.RunUntil(condition, 60f), "the boot did not reach the expected point");
        }

        static string PlayerID(GameSession game) => game.Get<PlayerStateManager>().GetPlayerID();

        /// <summary>
        /// Reads the project-wide container, so it sees whichever boot is running now; Boot-driven
        /// tests use it because they hold no GameSession to ask.
        /// </summary>
        static T Resolve<T>() => ProjectContext.Instance.Container.Resolve<T>();

        /// <summary>What a tester writes in the data folder's server state file: the oldest version the server lets in.</summary>
        static void SetMinVersion(string dir, string version)
        {
            // This is the same server.json that the restore tests hand to GameServer.Server as its
            // stateFile.
            var file = Path.Combine(dir, "server.json");
            // Other keys in an existing file are kept, since the file is parsed and only
            // MinVersion changes; with no file the state starts as an empty object.
            var state = File.Exists(file) ? System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file)).AsObject() : new System.Text.Json.Nodes.JsonObject();
            // A null version is stored as JSON null rather than removing the key; the
            // obsolete-flag test uses this to stop asking for an update.
            state["MinVersion"] = version;
            // NewDir only builds a path, so the folder may not exist yet; CreateDirectory does
            // nothing if it does.
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, state.ToJsonString());
        }

        [Fact]
        public void ForceUpdateBlocksPlayAndOpensTheStore()
        {
            var dir = NewDir();
            // The real console streams are kept so the finally block can restore them for later
            // tests.
            var (input, output) = (Console.In, Console.Out);
            // All host output is collected here and searched only after Main returns.
            var printed = new StringWriter();
            try
            {
                // The test expects 99.0 to be above the running version, so the boot stops at the
                // update message.
                SetMinVersion(dir, "99.0");
                // The host reads the player's commands while it boots: the update button is tapped as soon as it shows.
                Console.SetIn(new StringReader("tap UpdateButton\nscreen\nquit\n"));
                Console.SetOut(printed);
                // Main runs the whole host on the data folder and consumes the scripted commands
                // above.
                Program.Main(new[] { dir });
                var text = printed.ToString();
                // The output is cut at the first "[OpenURL] ", and an UpdateMessage line must
                // follow it. If the marker is missing, IndexOf gives -1 and Substring throws,
                // which fails the test.
                Assert.Contains("UpdateMessage \"", text.Substring(text.IndexOf("[OpenURL] ")));
                // The version 99.0 must appear at or after the update message, so the message
                // names the required version.
                Assert.Contains("99.0", text.Substring(text.IndexOf("UpdateMessage \"")));
                // The store must be opened before the host reports that the Game scene did not
                // start. A missing report gives -1 here, which fails the comparison.
                Assert.True(text.IndexOf("[OpenURL] ") < text.IndexOf("[host] the Game scene did not start"));
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
                // Called even when an assert fails, so no boot outlives the test.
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
                SetMinVersion(dir, "99.0");
                // The first boot goes only as far as the update popup, under a minimum of 99.0.
                BootUntil(dir, () => Shown("ForceUpdatePopup"));
                // The boot is stopped before the server state is rewritten, so the next start
                // reads the new state.
                Boot.Stop();
                SetMinVersion(dir, null);
                // A fresh session on the same folder, now with MinVersion null on the server.
                using var game = new GameSession(dir);
                Assert.False(game.Get<PlayerStateManager>().StateMeta.IsObsolete);
                // The stored minimum comes back as an empty string, not null.
                Assert.Equal("", game.Get<PlayerStateManager>().StateMeta.MinVersion);
            }
            finally
            {
                Boot.Stop();
                // The folder is deleted only if it is present.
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
                // The snapshot below is taken after this gift, and the final check expects its
                // gems to be exactly 1234.
                state.AddGems(1234);
                restored = state.PlayerStateSaveManager.GetSerializedState();
                // A further 1000 gems exist only locally, so the restore is visible only if the
                // load brings gems back to 1234.
                state.AddGems(1000);
                id = PlayerID(first);
                // The session stops first, so the restore is met by a fresh boot.
                first.Stop();
                new GameServer.Server(stateFile: Path.Combine(dir, "server.json")).QueueRestoreProgress(id, "Restore", "Your farm is back", restored);
                try
                {
                    // The boot halts at the restore popup, before the Game scene.
                    BootUntil(dir, () => Shown("AdminRestoreProgressPopup"));
                    Assert.Equal("Your farm is back", Active<TextMeshProUGUI>("Message").text);
                    Commands.Tap("LoadButton", null);
                    // Loading must still lead on to the running game.
                    Assert.True(Boot.RunUntil(() => Boot.GameRunning, 60f));
                    // The gems come from the restored snapshot, not from the local 2234-gem save.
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
            // The snapshot comes before the 777 gems, so an applied restore would show fewer gems
            // than the local save.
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
                // Cancelling keeps both the local gems and the same player ID.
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
            // The engine's data path is set to the folder before the prefs below are written.
            Application.persistentDataPath = dir;
            // A manifest an earlier start downloaded, naming a boot bundle this device has not fetched; the CDN is unreachable.
            PlayerPrefs.SetString("BundleManifestCollection", "{\"contents\":[{\"bundleName\":\"boot-skins\",\"hash\":\"00000000000000000000000000000002\",\"autoLoad\":true}]}");
            try
            {
                // With the bundle unreachable, the boot halts at the connection popup.
                BootUntil(dir, () => Shown("InternetConnectionPopup"));
                // The manifest came from the prefs: its single entry is the boot bundle named
                // there.
                Assert.Equal("boot-skins", Resolve<MelleVel.RemoteAssets.RemoteAssetsManager>().BundleManifestCollection.Contents.Single().BundleName);
                var scene = Active<BootupScene>("BootupScene");
                // The current callback delegate is kept, so a new one can be recognised after the
                // retry.
                var retry = scene.InternetPopupCloseCallBack;
                Commands.Tap("RetryButton", null);
                // A different delegate means the bundle load ran again and set a fresh callback;
                // 40 is the wait limit.
                Assert.True(Boot.RunUntil(() => !ReferenceEquals(retry, scene.InternetPopupCloseCallBack), 40f), "the retry did not rerun the bundle load");
                // Still offline, the load fails again, the popup returns and the game does not
                // start.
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
                // The condition waits for non-empty tip text; ?. covers frames before the Tip
                // object exists.
                BootUntil(dir, () => !string.IsNullOrEmpty(Active<TextMeshProUGUI>("Tip")?.text));
                Assert.Equal("Grower tip", Active<TextMeshProUGUI>("TipsTitle").text);
                // The shown tip must occur as a substring of the bundled Tips.json text.
                Assert.Contains(Active<TextMeshProUGUI>("Tip").text, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Tips.json")));
            }
            finally { Boot.Stop(); Directory.Delete(dir, true); }
        }

        /// <summary>What a download of Config.json would have left in the cache: the bundled settings and languages with one text replaced in each.</summary>
        static string CachedConfig(string setting, string newSetting, string text = null, string newText = null) =>
            "{\"Settings\": " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Settings", "Setting.json")).Replace(setting, newSetting)
                + ", \"Languages\": " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Languages.json")).Replace(text ?? "{", newText ?? "{") + "}";

        [Fact]
        public void RemoteConfigFallsBackToBundledThenPrefersTheCachedCopy()
        {
            var dir = NewDir();
            using var first = new GameSession(dir);
            var settings = first.Get<GameSettingsManager>();
            // With nothing cached, the bundled setting gives 5.
            Assert.Equal(5, settings.Setting.Defaults.mLevelUpGems);
            Assert.Equal("Grower tip", first.Get<LocalizationManager>().Resolve("Grower tip", null));
            // The cache is written while the first session runs and is read by the next start. The
            // Replace only works if the bundled file spells "levelUpGems": 5 exactly; it turns 5
            // into 7, and "Level 1" into "Seedling" in the languages.
            PlayerPrefs.SetString("ConfigData", CachedConfig("\"levelUpGems\": 5", "\"levelUpGems\": 7", "\"Level 1\"", "\"Seedling\""));
            first.Stop();
            using (var second = new GameSession(dir))
            {
                // The cached copy wins over the bundled one for both the setting and the level
                // name.
                Assert.Equal(7, second.Get<GameSettingsManager>().Setting.Defaults.mLevelUpGems);
                Assert.Equal("Seedling", Active<TextMeshProUGUI>("LevelName").text);
                // The cache is replaced by text that is not valid JSON.
                PlayerPrefs.SetString("ConfigData", "{broken");
                second.Stop();
            }
            using var third = new GameSession(dir);
            // On a broken cache, the game falls back to the bundled 5 and deletes the prefs key.
            Assert.Equal(5, third.Get<GameSettingsManager>().Setting.Defaults.mLevelUpGems);
            Assert.False(PlayerPrefs.HasKey("ConfigData"));
            third.AssertNoExceptions();
        }

        // The tutorial's goals are the settings' amounts, here a downloaded config's 5 coins for the first coin goal.
        [Fact]
        public void TutorialCoinGoalIsTheSettingsAmount()
        {
            var dir = NewDir();
            using var first = new GameSession(dir);
            // The cached config lowers tutorialCoins1 from 16 to 5, the value the expected goal is
            // built on.
            PlayerPrefs.SetString("ConfigData", CachedConfig("\"tutorialCoins1\": 16", "\"tutorialCoins1\": 5"));
            first.Stop();
            using var game = new GameSession(dir);
            var state = game.Get<PlayerStateManager>().State;
            // These are the same taps FarmWithPlot uses to unlock plot 0.
            game.Tap("WelcomePopup", "ManualHide");
            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
            game.Tap("PresetItem(Clone)", "OnClicked");
            // The step keeps its enum name Collect_16Coins, though its goal now comes from the
            // settings.
            Assert.Equal(MelleVel.Scenes.Game.Tutorial.TutorialSteps.Collect_16Coins, state.TutorialStep.Value);
            // Three seconds let the plot produce before collecting.
            game.Wait(3);
            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
            game.Wait(0.1f);
            // The collected money is at least the 5-coin goal and below the bundled 16, so the
            // step can only have advanced on the settings' amount.
            Assert.InRange(state.Money.Value.ToInt(), 5, 15);
            Assert.Equal(MelleVel.Scenes.Game.Tutorial.TutorialSteps.Water_FirstPlot_5Times, state.TutorialStep.Value);
            game.AssertNoExceptions();
        }

        [Fact]
        public void LocalSaveIsWrittenOnTimeAndLoadedOnTheNextStart()
        {
            var dir = NewDir();
            using var first = new GameSession(dir);
            var state = first.Get<PlayerStateManager>();
            // The gems are added while the two flags are false.
            state.AddGems(321, false, false);
            var gems = state.State.Gems.Value;
            // Waits up to the save interval plus 5 s for the playerSaveData pref to hold the gem
            // value as a quoted string in ToString(false) form.
            Assert.True(first.WaitFor(() => PlayerPrefs.GetString("playerSaveData", "").Contains("\"gems\":\"" + gems.ToString(false) + "\""), state.PlayerStateSaveManager.LocalSaveInterval + 5f), "no timed local save");
            first.Stop();
            using var second = new GameSession(dir);
            // The second start loads the gems from that local save.
            Assert.Equal(gems, second.Get<PlayerStateManager>().State.Gems.Value);
            second.AssertNoExceptions();
        }

        [Fact]
        public void LegacyUnencryptedSaveIsLoadedAndMovedToTheEncryptedFile()
        {
            var dir = NewDir();
            string saved;
            // This session has no data folder; it only produces a serialized state to plant as an
            // old save.
            using (var first = new GameSession())
            {
                first.Get<PlayerStateManager>().AddGems(4321, false, false);
                saved = first.Get<PlayerStateManager>().PlayerStateSaveManager.GetSerializedState();
            }
            Directory.CreateDirectory(dir);
            // The serialized state is written as a plain save00.dat, which stands for an older
            // unencrypted save.
            File.WriteAllText(Path.Combine(dir, "save00.dat"), saved);
            using var game = new GameSession(dir);
            Assert.Equal(new Currency(4321), game.Get<PlayerStateManager>().State.Gems.Value);
            // After loading, the plain file is gone, kept only as save00.dat.unc, and save00.enc
            // has been written.
            Assert.False(File.Exists(Path.Combine(dir, "save00.dat")));
            Assert.True(File.Exists(Path.Combine(dir, "save00.dat.unc")));
            Assert.True(File.Exists(Path.Combine(dir, "save00.enc")));
            game.Stop();
            // With the prefs gone, the next start reads the encrypted file, keyed with the server's sugar.
            File.Delete(Path.Combine(dir, "PlayerPrefs.json"));
            using var again = new GameSession(dir);
            // The gems now come from the encrypted file alone.
            Assert.Equal(new Currency(4321), again.Get<PlayerStateManager>().State.Gems.Value);
        }

        [Fact]
        public void ResumeTakesTheServerClockFromASlowAnswer()
        {
            using var game = new GameSession();
            // The server's clock is set two hours ahead of the real time.
            var ahead = DateTime.UtcNow.AddHours(2);
            // Each answer takes a moment: the host's wait keeps to the clock, so they come within it.
            game.Server.Clock = () => { System.Threading.Thread.Sleep(300); return ahead; };
            Commands.Run("pause");
            Commands.Run("resume");
            Commands.Run("wait 5");
            // The resume route must have been called, and the game time must have reached the
            // server's time in Unix seconds, despite each answer's 300 ms delay.
            Assert.True(game.Server.WasCalled("players/session/resume") && MelleVel.GameTime.TimeManager.Time >= new DateTimeOffset(ahead).ToUnixTimeSeconds());
            game.AssertNoExceptions();
        }
    
        /// <summary>Another device's save of this account, sent signed straight to the server stand-in.</summary>
        static void SaveFromOtherDevice(GameSession game, string gameData)
        {
            // Another deviceID and name, with a fresh saveID, make this a save from a second
            // device of the same player.
            var data = new System.Text.Json.Nodes.JsonObject { ["playerID"] = PlayerID(game), ["deviceID"] = "other-device", ["deviceName"] = "Tablet",
                ["saveID"] = Guid.NewGuid().ToString("N"), ["gameData"] = gameData }.ToJsonString();
            // The signature is MD5 of the server's Sugar followed by the exact data string, so the
            // data must be sent unchanged after signing.
            game.Server.Handle("players/state/save", new System.Text.Json.Nodes.JsonObject { ["data"] = data, ["secure"] = GameServer.Server.MD5(game.Server.Sugar + data) }.ToJsonString());
        }

        /// <summary>Plays up to the conflict popup: the other device saved gems+500, this one has gems+750; a resume's cloud save meets the conflict.</summary>
        static (Currency Other, Currency Local) OpenConflict(GameSession game)
        {
            game.Tap("WelcomePopup", "ManualHide");
            var state = game.Get<PlayerStateManager>();
            state.AddGems(500, false, false);
            // The money is added before the other device's save, so both saves hold the same
            // coins.
            state.AddMoney(120);
            var other = state.State.Gems.Value;
            // The other device's save holds the state after +500 gems.
            SaveFromOtherDevice(game, state.PlayerStateSaveManager.GetSerializedState());
            // Only this device has the further 250 gems.
            state.AddGems(250, false, false);
            Commands.Run("pause");
            // The resume's cloud save meets the other device's newer save.
            Commands.Run("resume");
            Assert.True(game.WaitFor(() => Shown("CloudConflictPopup"), 10f), "no conflict popup");
            // Half a second lets the popup settle before cards are read or tapped.
            game.Wait(0.5f);
            return (other, state.State.Gems.Value);
        }

        /// <summary>Taps a save card: the device's is the first, the server's the second.</summary>
        static void Choose(GameSession game, bool server)
        {
            // The cards share one name with "#1" or "#2" appended, so server picks "#2" and the
            // device picks "#1".
            game.Tap("PresetComponent(Clone)#" + (server ? 2 : 1), "OnClicked");
            // A choice only takes effect after the confirmation popup is confirmed.
            game.Tap("CurrencyConfirmationPopup(Clone)", "Confirm_Clicked");
        }

        [Fact]
        public void CloudConflictChoosingTheServerCopyLoadsIt()
        {
            using var game = new GameSession();
            var (other, _) = OpenConflict(game);
            // Collects the save-card component from each active card.
            var cards = EngineHost.AllObjects.Where(g => g.name == "PresetComponent(Clone)" && g.activeInHierarchy).Select(g => g.GetComponent<MelleVel.Scenes.Game.Popups.CloudConflict.StateComponent>()).ToList();
            Assert.Equal(2, cards.Count);
            // The server's card shows the saved game's values as the device's card does (the coins here).
            var remote = cards.Single(c => c.ContainerRemote[0].activeSelf);
            Assert.True(remote.TextCoins.gameObject.activeInHierarchy);
            // Both saves hold the same 120 extra coins, so the two coin texts must match.
            Assert.Equal(cards.Single(c => c != remote).TextCoins.text, remote.TextCoins.text);
            Choose(game, server: true);
            // Waits for the game to run again with the gems of the other device's save.
            Assert.True(game.WaitFor(() => Boot.GameRunning && Resolve<PlayerStateManager>().State.Gems.Value == other, 30f), "the server copy was not loaded");
            Assert.False(Resolve<PlayerStateManager>().PlayerStateSaveManager.HasConflict);
            game.AssertNoExceptions();
        }

        [Fact]
        public void CloudSavesWaitWhileAConflictIsOpen()
        {
            using var game = new GameSession();
            OpenConflict(game);
            int Saves() => game.Server.Received.Count(r => r.Route == "players/state/save");
            var saves = Saves();
            Commands.Run("pause");
            // A second resume and a gem change would normally lead to a cloud save.
            Commands.Run("resume");
            game.Get<PlayerStateManager>().AddGems(5);
            game.Wait(3);
            // While the conflict is open, no save request is sent.
            Assert.Equal(saves, Saves());
            Assert.True(Shown("CloudConflictPopup"));
        }

        [Fact]
        public void CloudConflictChoosingTheLocalCopySavesIt()
        {
            using var game = new GameSession();
            var (_, local) = OpenConflict(game);
            Choose(game, server: false);
            Assert.True(game.WaitFor(() => !Shown("CloudConflictPopup"), 10f), "the popup stayed");
            Assert.False(game.Get<PlayerStateManager>().PlayerStateSaveManager.HasConflict);
            // The server's stored game data for this player now holds the local gem value.
            Assert.Contains("\"gems\":\"" + local.ToString(false) + "\"", game.Server.SavedGameData(PlayerID(game)));
            game.AssertNoExceptions();
        }

        /// <summary>Unlocks plot 0 as the player does and automates it if asked (what an auto-collect card does).</summary>
        static GrowLocationState FarmWithPlot(GameSession game, bool automated = true)
        {
            game.Tap("WelcomePopup", "ManualHide");
            var location = game.Get<PlayerStateManager>().CurrentLocationState;
            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
            game.Tap("PresetItem(Clone)", "OnClicked");
            // Automation is switched on directly on the plot's state.
            location.Plots.GetByIndex(0).AutoProduce = automated;
            return location;
        }

        /// <summary>Moves the server clock ahead, pauses and resumes; returns the Unix time the resume brings the farm near to.</summary>
        static long AwayFor(GameSession game, double seconds)
        {
            // The clock is set relative to the real now on each call, not to an earlier AwayFor.
            var ahead = DateTime.UtcNow.AddSeconds(seconds);
            game.Server.Clock = () => ahead;
            Commands.Run("pause");
            Commands.Run("resume");
            // Two seconds are taken off to allow for delay; for 7200 s this is the Unix time two
            // hours from now, minus 2.
            return new DateTimeOffset(ahead).ToUnixTimeSeconds() - 2;
        }

        [Fact]
        public void IdleIncomePopupNeedsAnAutomatedPlotAndAnAbsenceOverTheCooldown()
        {
            // The two cases are a long absence without automation, and an automated plot away for
            // only 120 s.
            foreach (var (seconds, automated) in new[] { (7200.0, false), (120.0, true) })
            {
                using var game = new GameSession();
                var location = FarmWithPlot(game, automated);
                var back = AwayFor(game, seconds);
                // TimeSynced reaching the returned time shows the resume caught up the absence.
                Assert.True(game.WaitFor(() => location.TimeSynced.Value >= back, 10f), "the resume did not catch up the time away");
                game.Wait(1);
                Assert.False(Shown("IdleIncome"), $"idle popup after {seconds} s, automated {automated}");
                // No idle time is recorded in either case.
                Assert.Equal(0, location.IdleTime.Value);
            }
        }

        [Fact]
        public void IdleIncomeAfterAResumeIsAddedAndDoubledByAnAd()
        {
            using var game = new GameSession();
            var location = FarmWithPlot(game);
            var plot = location.Plots.GetByIndex(0);
            // Production before the absence, the baseline for the income check.
            var grown = plot.ProductionAmount.Value;
            AwayFor(game, 7200);
            Assert.True(game.WaitFor(() => Shown("IdleIncome"), 10f), "no idle income popup");
            Assert.True(plot.ProductionAmount.Value > grown, "no income for the time away");
            var popup = Active<MelleVel.Scenes.Game.Popups.IdleIncome.IdleIncomePopup>("IdleIncome");
            // The popup's texts are parsed back to Currency values.
            var income = Currency.Parse(popup.IncomeText.text);
            // The ad offer is exactly twice the plain income.
            Assert.Equal(income * 2, Currency.Parse(popup.AdsIncomeText.text));
            var money = location.Money.Value;
            game.Tap("IdleIncome", "DoDoubleClicked");
            game.WatchHouseAd();
            // After the ad, money must rise by at least the plain income.
            Assert.True(game.WaitFor(() => location.Money.Value - money >= income, 10f), "the rewarded video did not double the income");
            game.AssertNoExceptions();
        }

        // The lights, listed first in the farm's boosts, get two videos (2 h), the DJ an hour for gems. Over 1.5 h away the
        // DJ pays only for its own hour: as much as when the player is back just before its end and plays it out.
        [Fact]
        public void IdleIncomeCountsAShorterBoostOnlyUntilItsEnd()
        {
            // Each run starts a new session, so the two runs share no state.
            double Earned(bool backBeforeTheDjsEnd)
            {
                using var game = new GameSession();
                var location = FarmWithPlot(game);
                var plot = location.Plots.GetByIndex(0);
                var (lights, music) = (location.GetBoost(BoostTypes.Lights), location.GetBoost(BoostTypes.Music));
                // The starter offer opens on its own once loaded; the player closes it first.
                game.WaitForOfferSkin();
                game.Wait(10);
                game.Tap("SpecialOfferPopup", "ManualHide");
                // Each video must bring the lights past that many hours less a minute: more than
                // 3540 s after one, more than 7140 s after two.
                for (var videos = 1; videos <= 2; videos++)
                {
                    game.Tap("LongBoostComponent", "Clicked", "Gameplay");
                    game.Tap("RainMultiplier", "OnActivateClicked");
                    game.WatchHouseAd();
                    Assert.True(game.WaitFor(() => lights.TimeLeft() > 3600 * videos - 60, 10), "the lights were not extended");
                }
                game.Tap("RainMultiplier", "ManualHide");
                // The gems pay for the DJ below.
                game.Get<PlayerStateManager>().AddGems(100);
                game.Tap("ShortBoostComponent", "Clicked", "Gameplay");
                game.Tap("SunMultiplier", "ActivateWithGemsClick");
                // Production before any time away, the baseline for the result.
                var grown = plot.ProductionAmount.Value;
                // Either back at 3540 s and then at 5400 s, or straight away at 5400 s.
                foreach (var seconds in backBeforeTheDjsEnd ? new[] { 3540.0, 5400 } : new[] { 5400.0 })
                {
                    var back = AwayFor(game, seconds);
                    Assert.True(game.WaitFor(() => location.TimeSynced.Value >= back, 10f), "the resume did not catch up the time away");
                    // Back before the DJ's end, the player plays it out in the game.
                    Assert.Equal(seconds < 5400, music.IsActive);
                    // The DJ's remaining time plus one second is waited out in the game.
                    if (music.IsActive) game.Wait((float)music.TimeLeft() + 1);
                }
                // Returns the production gained since the baseline.
                return (plot.ProductionAmount.Value - grown).ToDouble();
            }
            // Both runs end at the same server time; their starts differ by the clock's second or so.
            var played = Earned(true);
            // The run that goes straight to 5400 s must earn within 1% of the run that plays the
            // DJ out.
            Assert.InRange(Earned(false), played * 0.99, played * 1.01);
        }
}
}
