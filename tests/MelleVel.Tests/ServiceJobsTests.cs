/*
 * Drives whole game sessions against a test server and checks the social, service and background
 * jobs: Facebook connection, friends and gifts, operator and global gifts, community codes, the
 * newsletter, reminders, push tokens, settings links, news, terms, the tutorial skip, the back key
 * and analytics. Each test starts a GameSession, taps UI objects by name and method, then waits on
 * game state or on requests the server received. The test instance sends console output to its own
 * buffer, and the links the game opens are read back from that buffer. Helpers chain into one
 * another: settings are opened after the tutorial is skipped, and a redeem flow runs from open
 * settings. Several tests stop a session and copy its data folder so that a second session starts
 * as a returning player.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Facebook.Unity;
using Host;
using MelleVel.Facebook;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Menu.Elements;
using MelleVel.Scenes.Game.News;
using MelleVel.Scenes.Game.Popups.ChangeLanguage;
using MelleVel.Scenes.Game.Popups.CommunityCodes;
using MelleVel.Scenes.Game.Popups.FriendsLeaderboardUI;
using MelleVel.Scenes.Game.Popups.Metacurrency;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.State;
using UnityEngine;
using Xunit;
using AndroidNotices = Assets.SimpleAndroidNotifications.NotificationManager;

namespace MelleVel.Tests
{
    /// <summary>Social, service and background jobs, played from the program's start.</summary>
    public class ServiceJobsTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can give the console back its writer after this test's output has been
        /// captured.
        /// </summary>
        readonly TextWriter mOut = Console.Out;
        /// <summary>
        /// Collects everything printed during the test. Opened picks the lines that start with the
        /// ten-character OpenURL prefix and cuts that prefix off. For example, "[OpenURL] page\r"
        /// becomes "page", because Trim also drops the carriage return left by splitting on '\n'
        /// alone.
        /// </summary>
        readonly StringWriter mPrinted = new StringWriter();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test captures only its own console
        /// output. The link checks and the "Failed to find PN" check therefore never see text from
        /// another test.
        /// </summary>
        public ServiceJobsTests() { Console.SetOut(mPrinted); }

        /// <summary>
        /// Restores the console and logs out of Facebook. The Facebook login is held by the static
        /// FB class, so without the logout a test that connects would leave the next test already
        /// logged in.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(mOut);
            FB.LogOut();
        }

        /// <summary>The addresses the game opened (the engine's OpenURL prints them).</summary>
        string[] Opened => mPrinted.ToString().Split('\n').Where(l => l.StartsWith("[OpenURL] ")).Select(l => l.Substring(10).Trim()).ToArray();

        /// <summary>
        /// Skips the tutorial through its confirmation. Both taps are needed, because the button
        /// only opens the confirm popup and the continue tap completes the skip.
        /// </summary>
        static void SkipTutorial(GameSession game)
        {
            game.Tap("SkipTutorialButtonController", "OnClicked");
            game.Tap("SkipTutorialPopup(Clone)", "OnContinueClicked");
        }

        /// <summary>
        /// Opens the settings from the game menu. The tutorial is skipped first, then the menu is
        /// opened before its settings toggle is tapped. Returns the controller, so callers can read
        /// its toggles and refresh it.
        /// </summary>
        static SettingsController OpenSettings(GameSession game)
        {
            SkipTutorial(game);
            game.Tap("GameScene", "ToggleMenu");
            game.Tap("MenuManager", "ToggleSettings");
            return game.Find<SettingsController>();
        }

        /// <summary>
        /// A first start connects Facebook from the welcome popup. The token must then reach the
        /// server's saveFacebookToken route, and the connect popup must be closed.
        /// </summary>
        [Fact]
        public void FacebookConnectFromWelcomeSavesTokenOnServer()
        {
            using var game = new GameSession();
            // Checks that the GameCenter manager took the platform's local user ID during start.
            Assert.Equal(Social.localUser.id, game.Get<GameCenterManager>().GameCenterID);
            game.Tap("WelcomePopup", "ShowFacebookConnect");
            game.Tap("FacebookConnectPopup", "Connect_Clicked");
            var facebook = game.Get<FacebookManager>();
            Assert.True(facebook.IsConnected);
            // The save is answered asynchronously, so the test waits up to ten seconds until the
            // manager records that the current token was saved.
            Assert.True(game.WaitFor(() => facebook.LastSavedTokenOnServer == AccessToken.CurrentAccessToken.TokenString, 10));
            Assert.Contains(game.Server.Received, r => r.Route == "players/data/saveFacebookToken" && r.Data.Contains(AccessToken.CurrentAccessToken.TokenString));
            // A destroyed popup makes Find return null, which counts here as not visible.
            Assert.False(game.Find<MelleVel.Scenes.Game.Popups.FacebookConnect.FacebookConnectPopup>()?.IsVisible ?? false);
            game.AssertNoExceptions();
        }

        // Sync asks to connect first; logout clears the flag kept across starts.
        [Fact]
        public void SettingsSyncConnectsAndLogoutDisconnects()
        {
            // The PlayerPrefs flag "FBConnected" survives restarts, so the test checks that
            // logging out writes "off" rather than only clearing the live login.
            using var game = new GameSession();
            var settings = OpenSettings(game);
            game.Tap("SettingController", "SyncClicked");
            Assert.True(game.Find<MelleVel.Scenes.Game.Popups.FacebookConnect.FacebookConnectPopup>().IsVisible);
            game.Tap("FacebookConnectPopup", "Connect_Clicked");
            var facebook = game.Get<FacebookManager>();
            Assert.True(facebook.IsConnected && FB.IsLoggedIn);
            // The token's save must have answered before logging out (its answer reads the token).
            Assert.True(game.WaitFor(() => facebook.LastSavedTokenOnServer == AccessToken.CurrentAccessToken.TokenString, 10));
            // Makes the settings redraw after the login, so the logout row appears before it is
            // checked and tapped.
            settings.Refresh();
            Assert.True(settings.LogoutContainer.activeSelf);
            game.Tap("SettingController", "LogoutClicked");
            Assert.False(facebook.IsConnected || FB.IsLoggedIn);
            Assert.False(settings.LogoutContainer.activeSelf);
            Assert.Equal("off", PlayerPrefs.GetString("FBConnected"));
            game.AssertNoExceptions();
        }

        [Fact]
        public void FriendsPopupShowsTheLeaderboardFromTheServer()
        {
            // The scene's own request at start fills FriendsState.Leaderboard, and the popup draws
            // its rows from that cached answer. The test also checks that the leaderboard route
            // was called and that at least one friend row is active.
            using var game = new GameSession();
            SkipTutorial(game);
            var players = game.Get<PlayerStateManager>();
            players.State.Season = 1;
            // The scene asks for the friends on start; the popup answers from that answer.
            Assert.True(game.WaitFor(() => players.FriendsState.Leaderboard != null, 10));
            game.Tap("GameScene", "ToggleFriends");
            var popup = game.Find<FriendsLeaderboardPopup>();
            Assert.NotNull(popup);
            Assert.True(game.WaitFor(() => popup.ContainerContent.activeSelf, 10));
            Assert.True(game.Server.WasCalled("players/friends/leaderboard"));
            Assert.Contains(popup.GetComponentsInChildren<FriendItemUI>(), f => f.gameObject.activeSelf);
            game.AssertNoExceptions();
        }

        // Two players on one server, each on a data folder of its own that names the other as
        // a Facebook friend: the first invites the second, who doesn't play yet; the second finds
        // the first on the friends board and sends a gift; back in the game the first finds the
        // second on the board and claims the gift.
        [Fact]
        public void FriendsOnOneServerSendAndClaimAGift()
        {
            // The root's name holds a new GUID in "N" form, so parallel or repeated runs never
            // share folders. The first folder is the first player's first start, the second is a
            // copy of it for the return, and the third is the second player's.
            var root = Path.Combine(Path.GetTempPath(), "mellevel-test-" + Guid.NewGuid().ToString("N"));
            string first = Path.Combine(root, "ann-first"), ann = Path.Combine(root, "ann"), bob = Path.Combine(root, "bob");
            Directory.CreateDirectory(first);
            Directory.CreateDirectory(bob);
            // The two friend lists hold the same two entries in opposite order, so each player
            // finds the other as a Facebook friend.
            File.WriteAllText(Path.Combine(first, "facebook.txt"), "fb-ann Ann\nfb-bob Bob\n");
            File.WriteAllText(Path.Combine(bob, "facebook.txt"), "fb-bob Bob\nfb-ann Ann\n");
            // Pointing the server state at a file in the root lets all three sessions see the same
            // server data. It is reset in finally so other tests go back to a server of their own.
            Boot.ServerState = Path.Combine(root, "server.json");
            try
            {
                string annID;
                using (var game = new GameSession(first))
                {
                    // The first player's ID is kept so the second session can find this player
                    // among its friends.
                    annID = game.Get<PlayerStateManager>().GetPlayerID();
                    var popup = FriendsBoard(game, true);
                    game.Tap(popup.name, "InviteWithFacebook");
                    Assert.True(game.WaitFor(() => popup.GetComponentsInChildren<FacebookFriendItemUI>().Any(f => f.gameObject.activeSelf), 10));
                    // The session is stopped before its folder is copied, so what it saved on
                    // leaving is part of the copy. The third session starts from that copy as a
                    // returning player.
                    game.Stop();
                    CopyDir(first, ann);
                }
                using (var game = new GameSession(bob))
                {
                    var players = game.Get<PlayerStateManager>();
                    var popup = FriendsBoard(game, true);
                    game.Tap(popup.name, "InviteWithFacebook");
                    // The second player sees the first only once the board lists a friend carrying
                    // the ID captured in the first session.
                    Assert.True(game.WaitFor(() => popup.CreatedFriends.Any(f => f.Represent.PlayerID == annID), 10));
                    Assert.True(game.WaitFor(() => popup.ContainerSendGiftsAllFriends.activeSelf, 5));
                    game.Tap(popup.name, "OnSendAllClicked");
                    // One gift was sent from the current location, so the send-all tap succeeded
                    // on the server.
                    Assert.True(game.WaitFor(() => players.CurrentLocationState.TotalGiftsSent == 1, 10));
                }
                using (var game = new GameSession(ann))
                {
                    var players = game.Get<PlayerStateManager>();
                    // Passing false skips the welcome, the tutorial and the Facebook connection,
                    // because this folder already went through them.
                    var popup = FriendsBoard(game, false);
                    // The gift count comes from the shared server, so it reaches 1 only if the
                    // second player's gift was stored for this player.
                    Assert.True(game.WaitFor(() => players.FriendsState.GiftCount.Value == 1, 10));
                    Assert.Single(popup.CreatedFriends);
                    game.Wait(0.5f);
                    // Single throws unless exactly one active inbox row holds a gift, so a doubled
                    // or missing gift fails here.
                    game.Tap(popup.GetComponentsInChildren<InboxItemUI>().Single(i => i.gameObject.activeSelf && i.Gift != null).name, "OnClaimClicked");
                    Assert.Equal(0, players.FriendsState.GiftCount.Value);
                    Assert.Equal(1, players.CurrentLocationState.TotalGiftsReceived);
                    game.AssertNoExceptions();
                }
            }
            finally
            {
                Boot.ServerState = null;
                // A folder that can't be removed, for example because a file is still open, is
                // left behind rather than failing the test.
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        /// <summary>Opens the friends board; at a first start two plots are played first and Facebook is connected from the board.</summary>
        static FriendsLeaderboardPopup FriendsBoard(GameSession game, bool firstStart)
        {
            // A first start plants two plots so the player has a saved farm, then connects
            // Facebook from the board. The later cloud save then carries the Facebook user ID.
            if (firstStart)
            {
                game.Tap("WelcomePopup", "ManualHide");
                SkipTutorial(game);
                for (int i = 0; i < 2; i++)
                {
                    // Each round adds 100000 money before plot i is tapped, so the preset can
                    // always be bought. Plots #0 and #1 are planted in turn.
                    game.Get<PlayerStateManager>().AddMoney(100000);
                    game.Tap("PlotComponent #" + i, "Interact", "Down", "Gameplay");
                    game.Tap("PresetItem(Clone)", "OnClicked");
                    game.Wait(0.5f);
                }
                // A cloud save asked while one runs is dropped: the player connects once the planting's save is answered.
                Assert.True(game.WaitFor(() => game.Server.WasCalled("players/state/save"), 10));
                // The condition never becomes true, so this spends the whole second and gives the
                // first save time to be answered.
                game.WaitFor(() => false, 1);
                game.Tap("GameScene", "ToggleFriends");
                game.Tap(game.Find<FriendsLeaderboardPopup>().name, "OnFacebookConnectClicked");
                // Waits for a save request that includes the connected Facebook user ID, which
                // shows the connection was written to the cloud state.
                Assert.True(game.WaitFor(() => game.Server.Received.Any(r => r.Route == "players/state/save" && r.Data.Contains(AccessToken.CurrentAccessToken.UserId)), 10));
            }
            // The starter offer opens on its own five seconds after it has loaded and would cover the board: the player waits for it and closes it first.
            game.Wait(4);
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Scenes.Game.Popups.SpecialOffer.SpecialOfferPopup>() != null, 15));
            game.Tap("SpecialOfferPopup", "ManualHide");
            // Opened while the start's own refresh is still out, the board says to try again: the player closes it and opens it again.
            for (int tries = 0; ; tries++)
            {
                game.Tap("GameScene", "ToggleFriends");
                var popup = game.Find<FriendsLeaderboardPopup>();
                Assert.True(game.WaitFor(() => popup.ContainerContent.activeSelf || popup.ContainerError.activeSelf, 10));
                if (popup.ContainerContent.activeSelf || tries == 2) { Assert.True(popup.ContainerContent.activeSelf); return popup; }
                game.Tap(popup.name, "ManualHide");
                // A second by the clock, in which the server answers.
                game.WaitFor(() => false, 1);
            }
        }

        // A gift queued by the operator arrives with the next session start.
        [Fact]
        public void OperatorGiftArrivesAtNextStartAndIsAccepted()
        {
            // A gift is queued for the player on the server during one session. The session is
            // stopped and its folder copied, and the next session started from that copy must show
            // the gift popup.
            string dir;
            string id;
            using (var first = new GameSession())
            {
                id = first.Get<PlayerStateManager>().GetPlayerID();
                first.Server.QueueAdminGift(id, "{\"title\":\"Sorry\",\"message\":\"For the outage\",\"gifts\":[{\"type\":\"Gem\",\"count\":\"40\"}]}");
                first.Stop();
                dir = Path.Combine(Path.GetTempPath(), "mellevel-test-" + Guid.NewGuid().ToString("N"));
                // first.Dir is copied only after Stop, so the saved player ID carries over. The
                // later assertion on the ID checks exactly that.
                CopyDir(first.Dir, dir);
            }
            using var game = new GameSession(dir);
            var players = game.Get<PlayerStateManager>();
            Assert.Equal(id, players.GetPlayerID());
            SkipTutorial(game);
            MelleVel.Scenes.Game.Popups.AdminGift.AdminGiftPopup popup = null;
            Assert.True(game.WaitFor(() => (popup = game.Find<MelleVel.Scenes.Game.Popups.AdminGift.AdminGiftPopup>()) != null, 5));
            var gems = players.State.Gems.Value;
            game.Tap(popup.name, "OnAcceptClicked");
            // The gift's 40 gems are added to the gems held just before accepting.
            Assert.Equal(gems + 40, players.State.Gems.Value);
            Assert.True(game.WaitFor(() => !popup.IsVisible, 5));
            // After accepting, the player's metadata holds no cached gift, so the gift is not
            // offered again at a later start.
            Assert.Null(players.StateMeta.CacheGift);
            game.AssertNoExceptions();
        }

        /// <summary>
        /// Copies every file under the source and keeps its relative path, creating folders as
        /// needed. File.Copy is called without overwrite, so the target must not already hold a
        /// file of the same name or the copy throws.
        /// </summary>
        static void CopyDir(string from, string to)
        {
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // An empty source folder creates nothing, because folders are created only for
                // files that exist.
                File.Copy(f, target);
            }
        }

        // A gift for every player comes with the config (cached from an earlier download); a finger's touch on it opens it.
        [Fact]
        public void GlobalGiftIsTouchedAndAcceptedOnce()
        {
            // A fresh folder holds only PlayerPrefs.json, whose cached "ConfigData" joins the
            // game's own settings and languages with one global gift worth 25 gems. The session
            // reads that cached config at start.
            var dir = Path.Combine(Path.GetTempPath(), "mellevel-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string Text(string asset) => Resources.Load<TextAsset>(asset).text;
            var config = "{\"Settings\": " + Text("Settings/Setting") + ", \"Languages\": " + Text("Languages") + ", \"globalGifts\": [{\"key\": \"launch\", "
                + "\"startsAt\": 0, \"expiresIn\": 4000000000, \"gifts\": [{\"type\": \"Gem\", \"count\": \"25\"}]}]}";
            File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), new JsonObject { ["ConfigData"] = config }.ToJsonString());
            using var game = new GameSession(dir);
            var players = game.Get<PlayerStateManager>();
            game.Tap("WelcomePopup", "ManualHide");
            // The gift is opened by a touch on its container in the scene, not by a UI button tap.
            game.Touch("GiftContainer");
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Scenes.Game.Popups.AdminGift.AdminGiftPopup>() != null, 5));
            game.Tap("AdminGiftPopup", "OnAcceptClicked");

            // The total is compared with 25 outright, so this relies on a new player holding no
            // gems before the gift.
            Assert.Equal(25, players.State.Gems.Value.ToInt());
            game.Wait(1);
            // After a second, the gift's component is gone from the scene, so it can't be touched
            // and accepted a second time.
            Assert.Null(game.Find<MelleVel.Scenes.Game.Elements.GlobalGiftComponent>());
            game.AssertNoExceptions();
        }

        // Checking gifts from the settings asks the server; with none, a toast says so.
        [Fact]
        public void CheckGiftsFromSettingsShowsTheGiftOrSaysNone()
        {
            // The first check runs with nothing queued: the server is asked, and one second later
            // there is still no gift popup. The second check runs after a coin gift is queued.
            using var game = new GameSession();
            var players = game.Get<PlayerStateManager>();
            OpenSettings(game);
            game.Tap("SettingController", "CheckGiftsClicked");
            Assert.True(game.WaitFor(() => game.Server.WasCalled("players/gift/get"), 10));
            game.Wait(1);
            Assert.Null(game.Find<MelleVel.Scenes.Game.Popups.AdminGift.AdminGiftPopup>());

            game.Server.QueueAdminGift(players.GetPlayerID(), "{\"gifts\":[{\"type\":\"Coin\",\"count\":\"500\"}]}");
            game.Tap("SettingController", "CheckGiftsClicked");
            MelleVel.Scenes.Game.Popups.AdminGift.AdminGiftPopup popup = null;
            Assert.True(game.WaitFor(() => (popup = game.Find<MelleVel.Scenes.Game.Popups.AdminGift.AdminGiftPopup>()) != null, 10));
            var money = players.CurrentLocationState.Money.Value;
            game.Tap(popup.name, "OnAcceptClicked");
            // Coins are added to the current location's money, while gems go to the player's
            // state.
            Assert.Equal(money + 500, players.CurrentLocationState.Money.Value);
            game.AssertNoExceptions();
        }

        // A gift for another location found by "Check gifts" is kept for that location, as at a session start.
        [Fact]
        public void CheckedGiftForAnotherLocationIsKeptForIt()
        {
            // A gift naming another location is cached in the player's metadata with that
            // location's ID instead of being shown here.
            using var game = new GameSession();
            var players = game.Get<PlayerStateManager>();
            OpenSettings(game);
            game.Server.QueueAdminGift(players.GetPlayerID(), "{\"location\":\"Toronto\",\"gifts\":[{\"type\":\"Gem\",\"count\":\"40\"}]}");
            game.Tap("SettingController", "CheckGiftsClicked");
            Assert.True(game.WaitFor(() => players.StateMeta.CacheGift != null, 10));
            // The second of waiting gives a popup time to appear, so its absence is a real result
            // and not a race.
            game.Wait(1);
            Assert.Null(game.Find<MelleVel.Scenes.Game.Popups.AdminGift.AdminGiftPopup>());
            Assert.Equal("Toronto", players.StateMeta.CacheGift.LocationID);
            game.AssertNoExceptions();
        }

        /// <summary>
        /// The settings are opened first, because Redeem starts from the open settings.
        /// </summary>
        static RedeemCommunityCodePopup OpenRedeem(GameSession game, string code)
        {
            OpenSettings(game);
            return Redeem(game, code);
        }

        /// <summary>Enters the code in the redeem popup opened from the open settings and claims it.</summary>
        static RedeemCommunityCodePopup Redeem(GameSession game, string code)
        {
            // The redeem popup is opened from the settings, the code is written straight into its
            // input, and claim is tapped. The popup is returned so callers can check its state
            // afterwards.
            game.Tap("[Preset] Settings Redeem Code(Clone)", "OnClicked");
            var popup = game.Find<RedeemCommunityCodePopup>();
            popup.InputCode.text = code;
            game.Tap(popup.name, "OnClaimClicked");
            return popup;
        }

        [Fact]
        public void CommunityCodeRewardsAreClaimed()
        {
            using var game = new GameSession();
            // The server knows the code as "SPRING" while the player types "spring", and the
            // reward still arrives. The claim therefore matches the code whatever its letter case.
            game.Server.AddCode("SPRING", "[{\"type\":\"Gems\",\"value\":\"25\"}]");
            var players = game.Get<PlayerStateManager>();
            OpenRedeem(game, "spring");
            RedeemCommunityCodeRewardPopup reward = null;
            Assert.True(game.WaitFor(() => (reward = game.Find<RedeemCommunityCodeRewardPopup>()) != null, 10));
            var gems = players.State.Gems.Value;
            game.Tap(reward.name, "OnClaimClicked");
            Assert.Equal(gems + 25, players.State.Gems.Value);
            game.AssertNoExceptions();
        }

        // At an event a code's coins come (their row's title names the event's coins), and each gold bar reward in its own popup.
        [Fact]
        public void CommunityCodeAtAnEventGivesCoinsAndEveryGoldBarReward()
        {
            // The session starts at an event. The coins reward has value 0 and minValue 500, and
            // the money rises by exactly 500. Each Credit reward, 2 and 3, opens its own gold bar
            // popup, so the metacurrency ends 2 + 3 = 5 higher.
            using var game = LocationJobsTests.TravellerAtEvent();
            game.Server.AddCode("FESTIVAL", "[{\"type\":\"Coins\",\"value\":\"0\",\"minValue\":\"500\"},"
                + "{\"type\":\"Credit\",\"value\":\"2\"},{\"type\":\"Credit\",\"value\":\"3\"}]");
            var players = game.Get<PlayerStateManager>();
            game.Tap("GameScene", "ToggleMenu");
            game.Tap("MenuManager", "ToggleSettings");
            Redeem(game, "festival");
            RedeemCommunityCodeRewardPopup reward = null;
            Assert.True(game.WaitFor(() => (reward = game.Find<RedeemCommunityCodeRewardPopup>()) != null, 10));
            var money = players.CurrentLocationState.Money.Value;
            var bars = players.State.Metacurrency.Value;
            game.Tap(reward.name, "OnClaimClicked");
            Assert.Equal(money + 500, players.CurrentLocationState.Money.Value);
            for (var i = 0; i < 2; i++)
            {
                GoldBarRewardPopup popup = null;
                Assert.True(game.WaitFor(() => (popup = game.Find<GoldBarRewardPopup>()) != null, 5));
                game.Tap(popup.name, "OnClick");
                // Each gold bar popup must be gone before the next is looked for, so Find never
                // returns the one already clicked.
                Assert.True(game.WaitFor(() => game.Find<GoldBarRewardPopup>() == null, 5));
            }
            Assert.Equal(bars + 5, players.State.Metacurrency.Value);
            game.AssertNoExceptions();
        }

        // An unknown code ends in an alert and no reward; an empty one is refused before asking the server.
        [Fact]
        public void CommunityCodeErrorsShowAnAlert()
        {
            using var game = new GameSession();
            // "NOPE" was never added to the server, so the claim fails. The alert is shown, the
            // redeem popup is hidden, and no reward popup opens.
            var popup = OpenRedeem(game, "NOPE");
            MelleVel.Scenes.Game.Popups.CurrencyConfirmation.CurrencyConfirmationPopup alert = null;
            Assert.True(game.WaitFor(() => (alert = game.Find<MelleVel.Scenes.Game.Popups.CurrencyConfirmation.CurrencyConfirmationPopup>()) != null, 10));
            Assert.Null(game.Find<RedeemCommunityCodeRewardPopup>());
            Assert.False(popup.IsVisible);
            game.Tap(alert.name, "ManualHide");
            game.Tap("[Preset] Settings Redeem Code(Clone)", "OnClicked");
            // The same popup object is reopened with an empty code. The only claim request the
            // server received is the first one, which shows the empty code was refused before any
            // request.
            popup.InputCode.text = "";
            game.Tap(popup.name, "OnClaimClicked");
            Assert.True(popup.RootMessagePopup.activeSelf);
            Assert.Single(game.Server.Received, r => r.Route == "players/codes/claim");
            game.AssertNoExceptions();
        }

        // The menu button opens the sign-up page; once the page has set the address the reward comes once.
        [Fact]
        public void NewsletterSignUpGivesItsRewardOnce()
        {
            using var game = new GameSession();
            var players = game.Get<PlayerStateManager>();
            OpenSettings(game);
            game.Tap("NewsletterMenuButtonController", "OnButtonClicked");
            // The link carries the player ID as Base64 of its UTF-8 bytes; an ID of "abc", for
            // example, gives "YWJj".
            var token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(players.GetPlayerID()));
            Assert.Contains("https://content.example/newsletter?token=" + token, Opened);

            // Writing the address into the state plays the part of the sign-up page.
            players.State.NewsletterEmailAddress.Value = "player@mail.example"; // set by the sign-up page (not in src)
            MelleVel.Scenes.Game.Popups.NewsLetter.NewsletterRewardPopup popup = null;
            // Opening the menu again lets the game see the new address. It then calls the
            // newsletter assign route and shows the reward popup.
            game.Tap("GameScene", "ToggleMenu");
            Assert.True(game.WaitFor(() => (popup = game.Find<MelleVel.Scenes.Game.Popups.NewsLetter.NewsletterRewardPopup>()) != null, 10));
            Assert.True(game.Server.WasCalled("players/newsletter/assign"));
            var gems = players.State.Gems.Value;
            game.Tap(popup.name, "OnClaimClicked");
            // A second passes before the gems are read, and the 25-gem gain is checked together
            // with the awarded flag that keeps the reward from being given again.
            game.Wait(1);
            Assert.Equal(gems + 25, players.State.Gems.Value);
            Assert.True(players.State.NewsletterRewardAwarded);
            game.AssertNoExceptions();
        }

        // Leaving the game schedules the local reminders, the event's from the sections its
        // settings name; turning reminders off in the settings stops them.
        [Fact]
        public void RemindersAreScheduledOnQuitUnlessTurnedOff()
        {
            using (var game = new GameSession())
            {
                // Recorded notifications are cleared just before Stop, so Scheduled holds only
                // what the quit scheduled.
                AndroidNotices.CancelAll();
                game.Stop();
                Assert.Contains(AndroidNotices.Scheduled, n => n.EndsWith("Amsterdam Festival - The festival is half over."));
                // The console capture is searched to check that no notification section failed to
                // load while the reminders were scheduled.
                Assert.DoesNotContain("Failed to find PN", mPrinted.ToString());
            }
            using (var game = new GameSession())
            {
                var settings = OpenSettings(game);
                // A new session starts with reminders on, so one tap turns them off. The manager
                // then reports not subscribed, and the settings show the "off" mark.
                game.Tap("SettingController", "PushReminderClicked");
                Assert.False(game.Get<MelleVel.Notification.NotificationManager>().SubscribedForNotifications);
                Assert.True(settings.PushReminderOff.activeSelf);
                AndroidNotices.CancelAll();
                game.Stop();
                // With reminders off, the quit schedules nothing at all.
                Assert.Empty(AndroidNotices.Scheduled);
            }
        }

        // A house ad is shown inside the game, so the player's next leave schedules the reminders.
        [Fact]
        public void RemindersAreScheduledOnTheLeaveAfterAHouseAd()
        {
            using var game = new GameSession();
            // The farm is started and plot 0 unlocked, then the long boost and the rain multiplier
            // lead to a house ad being watched.
            FarmJobsTests.Start(game);
            FarmJobsTests.Unlock(game, 0);
            game.Tap("LongBoostComponent", "Clicked", "Gameplay");
            game.Tap("RainMultiplier", "OnActivateClicked");
            game.WatchHouseAd();
            // Cleared after the ad, so only what the pause schedules is counted.
            AndroidNotices.CancelAll();
            Commands.Run("pause");
            Assert.NotEmpty(AndroidNotices.Scheduled);
            game.AssertNoExceptions();
        }

        // The device's push token reaches the server once the player is known (here when the game is resumed).
        [Fact]
        public void PushTokenIsSavedOnTheServer()
        {
            using var game = new GameSession();
            // The device token is read from the session folder, where the host keeps it for this
            // test.
            string token = File.ReadAllText(Path.Combine(game.Dir, "push-token.txt")).Trim(), id = game.Get<PlayerStateManager>().GetPlayerID();
            // Pausing and resuming makes the game send the token. The PlayerPrefs key
            // "PnLastTokenSaved" records the token last saved, and the request must carry both the
            // token and the player ID.
            Commands.Run("pause");
            Commands.Run("resume");
            Assert.True(game.WaitFor(() => PlayerPrefs.GetString("PnLastTokenSaved") == token, 10));
            Assert.Contains(game.Server.Received, r => r.Route == "players/data/notifsSaveToken" && r.Data.Contains(token) && r.Data.Contains(id));
            game.AssertNoExceptions();
        }

        [Fact]
        public void SettingsTogglesSoundAndOpensLinks()
        {
            using var game = new GameSession();
            var settings = OpenSettings(game);
            var sound = game.Get<MelleVel.Sound.SoundManager>();
            // The music state is read before the tap. For example, if music was on, the tap turns
            // it off and the "MusicOff" mark becomes active, so the mark's state equals the old
            // music value.
            bool music = sound.MusicState.Value;
            game.Tap("SettingController", "MusicClicked");
            Assert.NotEqual(music, sound.MusicState.Value);
            Assert.Equal(music, settings.MusicOff.activeSelf);
            game.Tap("SettingController", "PrivacyPolicyClicked");
            game.Tap("SettingController", "SupportClicked");
            game.Tap("SettingController", "CreditsClicked");
            Assert.Contains("https://content.example/privacy", Opened);
            // The support mail is a mailto link whose subject includes the player ID.
            Assert.Contains(Opened, u => u.StartsWith("mailto:support@content.example?subject=") && u.Contains(game.Get<PlayerStateManager>().GetPlayerID()));
            Assert.Contains("https://content.example/credits", Opened);
            game.Tap("SettingController", "StatsClicked");
            Assert.NotNull(game.Find<MelleVel.Scenes.Game.Popups.GameStats.GameStatsPopup>());
            game.AssertNoExceptions();
        }

        [Fact]
        public void LanguageIsChangedFromTheSettings()
        {
            using var game = new GameSession();
            OpenSettings(game);
            game.Tap("[Preset] Settings Language(Clone)", "OnClicked");
            var popup = game.Find<ChangeLanguagePopup>();
            // The French item's handler is called directly instead of through a tap, and the
            // localization manager must then report French as active.
            popup.LangugesItems.Single(i => i.Language == SystemLanguage.French).OnClicked();
            Assert.Equal(SystemLanguage.French, game.Get<LocalizationManager>().ActiveLanguage);
            game.AssertNoExceptions();
        }

        // The first visit of each page gives its gems, later visits only open the page.
        [Fact]
        public void SocialPagesGiveGemsOnlyOnce()
        {
            using var game = new GameSession();
            var players = game.Get<PlayerStateManager>();
            OpenSettings(game);
            var gems = players.State.Gems.Value;
            // The first visits to three pages add 30 gems in total and set their three flags. A
            // second Facebook visit and the Reddit page add nothing more, while their links still
            // open: Facebook's twice in all.
            game.Tap("MenuManager", "FacebookClicked");
            game.Tap("MenuManager", "TwitterClicked");
            game.Tap("MenuManager", "InstragramClicked");
            Assert.Equal(gems + 30, players.State.Gems.Value);
            Assert.True(players.State.FacebookLiked && players.State.TwitterFollowed && players.State.InstagramFollowed);
            game.Tap("MenuManager", "FacebookClicked");
            game.Tap("MenuManager", "RedditClicked");
            Assert.Equal(gems + 30, players.State.Gems.Value);
            Assert.Equal(2, Opened.Count(u => u == "https://content.example/social/facebook"));
            Assert.Contains("https://content.example/social/reddit", Opened);
            game.AssertNoExceptions();
        }

        [Fact]
        public void RateGameOpensTheStorePage()
        {
            using var game = new GameSession();
            OpenSettings(game);
            // The rate popup is opened twice, once for each of its buttons, and each button must
            // open its own page.
            game.Tap("SettingController", "RateGameClicked");
            game.Tap("RateGamePopup", "Rate_Game_Button_Click");
            Assert.Contains("https://content.example/rate/android", Opened);
            game.Tap("SettingController", "RateGameClicked");
            game.Tap("RateGamePopup", "Bugs_Button_Click");
            Assert.Contains("https://content.example/support/bugs", Opened);
            game.AssertNoExceptions();
        }

        [Fact]
        public void CropCollectionScreenshotIsShared()
        {
            using var game = new GameSession();
            SkipTutorial(game);
            // Earlier shares are cleared, so the check sees only this one. The screenshot must be
            // written as screenshot.jpg in the session folder, and that path must be passed to the
            // share.
            NativeShare.Shared.Clear();
            game.Tap("PopupManager", "ShowCropCollection");
            game.Tap("CropCollection", "ShareButtonClicked");
            Assert.True(game.WaitFor(() => game.Find<MelleVel.Scenes.Game.Popups.ScreenshotShare.ScreenshotSharePopup>() != null, 5));
            game.Tap("ScreenshotSharePopup", "ShareClicked");
            var file = Path.Combine(game.Dir, "screenshot.jpg");
            Assert.True(File.Exists(file));
            Assert.Contains(NativeShare.Shared, s => s.Contains("files=" + file));
            game.AssertNoExceptions();
        }

        [Fact]
        public void NewsAreShownAndMarkedRead()
        {
            using var game = new GameSession();
            SkipTutorial(game);
            var news = game.Find<NewsController>();
            // The news loads asynchronously. Once it is ready, its button shows and the news
            // counts as unread.
            Assert.True(game.WaitFor(() => news.IsNewsReady.Value, 10));
            Assert.True(news.Button.activeSelf);
            Assert.True(news.IsUnread.Value);
            game.Tap("NewsController", "OnNewsButtonClicked");
            Assert.False(news.IsUnread.Value);
            // Opening the news clears the unread mark and stamps the last-seen time, which must
            // fall within the last minute.
            Assert.True(game.Get<PlayerStateManager>().State.LastSeenNews > DateTime.UtcNow.AddMinutes(-1));
            var item = game.Find<MelleVel.Scenes.Game.Popups.News.UINewsItem>();
            Assert.NotNull(item);
            item.VisitClicked();
            Assert.Contains("https://news.example/festival", Opened);
            game.AssertNoExceptions();
        }

        // A first start asks for the terms before the welcome; accepting gives consent to the services and the farm takes taps.
        [Fact]
        public void TermsAreAskedFirstAndAcceptingGivesConsent()
        {
            // A session started without accepting the terms keeps analytics opted out and shows no
            // welcome until the terms are accepted. The privacy and terms buttons each open their
            // page.
            using var game = new GameSession(acceptTerms: false);
            var players = game.Get<PlayerStateManager>();
            Assert.False(players.TermsAccepted);
            Assert.True(Amplitude.Instance.OptOut);
            Assert.Null(game.Find<MelleVel.Scenes.Game.Popups.Welcome.WelcomePopup>());
            game.Tap("TermsOfServicePopup(Clone)", "OnPrivacyButtonClicked");
            game.Tap("TermsOfServicePopup(Clone)", "OnTermsButtonClicked");
            Assert.Contains("https://content.example/privacy", Opened);
            Assert.Contains("https://content.example/terms", Opened);
            game.Tap("TermsOfServicePopup(Clone)", "OnAcceptButtonClicked");
            // Both the manager's flag and the saved state must show acceptance, with an acceptance
            // time inside the last minute.
            Assert.True(players.TermsAccepted && players.State.TermsAccepted);
            Assert.True(players.State.TermsAcceptanceDate > DateTime.UtcNow.AddMinutes(-1));
            Assert.False(Amplitude.Instance.OptOut);
            Assert.True(OneSignal.Consent);
            Assert.True(UnityEngine.Analytics.Analytics.enabled);
            Assert.True(game.Get<AttributionManager>().IsConnected);
            game.Tap("WelcomePopup", "ManualHide");
            // After the welcome closes, the game interface is Gameplay, and tapping plot 0 opens
            // the business selection, so the farm takes taps.
            Assert.Equal(GameInterfaceType.Gameplay, game.Find<GameScene>().GameInterface.Value);
            game.Tap("PlotComponent #0", "Interact", "Down", "Gameplay");
            Assert.NotNull(game.Find<MelleVel.Scenes.Game.Popups.BusinessSelection.BusinessSelectionPopup>());
            game.AssertNoExceptions();
        }

        [Fact]
        public void TutorialSkipIsConfirmedFirst()
        {
            using var game = new GameSession();
            var players = game.Get<PlayerStateManager>();
            Assert.True(game.Find<MelleVel.Scenes.Game.Popups.Welcome.WelcomePopup>().IsVisible);
            game.Tap("WelcomePopup", "ManualHide");
            // Closing the welcome moves the tutorial exactly one step past the welcome step.
            Assert.Equal(TutorialSteps.Show_WelcomePopup + 1, players.State.TutorialStep.Value);
            game.Tap("SkipTutorialButtonController", "OnClicked");
            // Cancelling the confirm popup leaves the tutorial active. Only the continue button
            // completes it.
            game.Tap("SkipTutorialPopup(Clone)", "OnCancelClicked");
            Assert.True(players.State.IsTutorialActive);
            game.Tap("SkipTutorialButtonController", "OnClicked");
            game.Tap("SkipTutorialPopup(Clone)", "OnContinueClicked");
            Assert.Equal(TutorialSteps.Completed, players.State.TutorialStep.Value);
            Assert.False(players.State.IsTutorialActive);
            game.AssertNoExceptions();
        }

        [Fact]
        public void BackKeyClosesThePopupThenAsksThenQuits()
        {
            using var game = new GameSession();
            // The first Escape closes the welcome popup. Once the tutorial is skipped and no popup
            // is open, Escape opens the quit popup, and confirming it quits the engine.
            Commands.Run("key Escape");
            Assert.Null(game.Find<MelleVel.Scenes.Game.Popups.Welcome.WelcomePopup>());
            SkipTutorial(game);
            Commands.Run("key Escape");
            var quit = game.Find<MelleVel.Scenes.Game.Popups.QuitGame.QuitGamePopup>();
            Assert.NotNull(quit);
            game.Tap("QuitGamePopup", "OnConfirmClicked");
            Assert.True(EngineHost.HasQuit);
        }

        // With consent given at the first start, play events go to analytics and the app's state changes to the crash log.
        [Fact]
        public void GameEventsReachCrashLogsAndAnalytics()
        {
            using var game = new GameSession();
            // The scene load is logged to the crash log during start, before any tap.
            Assert.Contains(Fabric.Crashlytics.Crashlytics.Logs, l => l.Contains("[GameSceneLoaded]"));
            // Events from the start are cleared, so the checks below only see what the skip and
            // the pause produce.
            Amplitude.Instance.Events.Clear();
            SkipTutorial(game);
            // The skip is reported as a TutorialStep event whose "_Message" value is "Skipped",
            // followed by a TutorialComplete event. The pause is written to the crash log as
            // GamePaused.
            Assert.Contains(Amplitude.Instance.Events, e => e.Key == "TutorialStep" && e.Value.TryGetValue("_Message", out var m) && "Skipped".Equals(m));
            Assert.Contains(Amplitude.Instance.Events, e => e.Key == "TutorialComplete");
            Commands.Run("pause");
            Assert.Contains(Fabric.Crashlytics.Crashlytics.Logs, l => l.Contains("GamePaused"));
            game.AssertNoExceptions();
        }
    }
}
