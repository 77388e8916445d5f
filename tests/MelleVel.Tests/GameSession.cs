using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Zenject;

namespace MelleVel.Tests
{
    /// <summary>
    /// One run of the game as the host starts it, in a folder of its own: booted to the Game scene,
    /// played through the host's commands, stopped and cleaned up on Dispose. Exceptions the game
    /// logs while it runs are collected, so a job that throws fails its test.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        readonly string mDir;
        readonly TextWriter mError = Console.Error;
        readonly StringWriter mCaught = new StringWriter();

        /// <summary>Boots the game; a first start's terms popup is accepted, as a player would, unless acceptTerms is false.</summary>
        public GameSession(string dir = null, bool acceptTerms = true)
        {
            mDir = dir ?? Path.Combine(Path.GetTempPath(), "mellevel-test-" + Guid.NewGuid().ToString("N"));
            Console.SetError(mCaught);
            Boot.Start(mDir);
            Assert.True(Boot.RunUntil(() => Boot.GameRunning, 90f), "the Game scene did not start");
            EngineHost.RunFrames(2);
            if (acceptTerms && Find<Mellevel.Scenes.Game.Popups.TermsOfServicePopup>() != null) Tap("TermsOfServicePopup(Clone)", "OnAcceptButtonClicked");
        }

        public string Dir => mDir;
        public GameServer.Server Server => Boot.Server;

        public T Get<T>() => ProjectContext.Instance.Container.Resolve<T>();

        /// <summary>The first active component of type T in the running scenes.</summary>
        public T Find<T>() where T : Component =>
            EngineHost.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();

        public void Tap(string name, string method = null, params string[] args) => Commands.Tap(name, method, args);

        /// <summary>A finger's tap on the world object of that name (the host's touch command).</summary>
        public void Touch(string name) => Commands.Touch(name);
        /// <summary>Runs game time at once (the host's wait keeps to the clock; a test need not).</summary>
        public void Wait(float seconds) => EngineHost.RunSeconds(seconds);

        public bool WaitFor(Func<bool> condition, float maxSeconds = 30f) => Boot.RunUntil(condition, maxSeconds);

        /// <summary>Waits by the clock until the current offer's skin is in: its button leaves the loader, and the offer's idle time counts from here.</summary>
        public void WaitForOfferSkin() =>
            Assert.True(WaitFor(() => Find<MelleVel.SpecialOffers.SpecialOfferButtonController>()?.ContainerContent.activeInHierarchy == true, 10), "the offer's skin did not load");

        /// <summary>Sits through the house ad the game shows for a rewarded ad: its countdown, then its close.</summary>
        public void WatchHouseAd()
        {
            Assert.True(WaitFor(() => Find<MelleVel.Monetization.NativeAds.NativeAdsPopup>() != null, 5), "no house ad");
            Wait(5);
            Tap(Find<MelleVel.Monetization.NativeAds.NativeAdsPopup>().name, "Hide");
        }

        /// <summary>What the game logged as errors and exceptions so far.</summary>
        public string Errors => mCaught.ToString();

        public void AssertNoExceptions() => Assert.DoesNotContain("Exception", Errors);

        /// <summary>Stops the game (it saves on quit) but keeps the folder, for a second start.</summary>
        public void Stop() => Boot.Stop();

        public void Dispose()
        {
            Boot.Stop();
            Console.SetError(mError);
            try { Directory.Delete(mDir, true); } catch (IOException) { }
        }
    }
}
