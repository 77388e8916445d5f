/*
 * These tests resolve localized text against a small language table built in memory. A text
 * wrapped as [#key] is looked up in the active language, and {name} placeholders are filled from
 * the given parameters. A key missing from the active language falls back to the English text, and
 * a key missing everywhere comes back marked with a leading '!'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelleVel.Localization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace MelleVel.Tests
{
    public class LocalizationTests : IDisposable
    {
        // The chosen language is kept in PlayerPrefs: in a folder of the test's own, removed after it.
        readonly string mDir = Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "mellevel-test-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDir)) Directory.Delete(mDir, true);
        }

        static LocalizationManager Create()
        {
            var manager = new GameObject("Localization").AddComponent<LocalizationManager>();
            manager.LoadLanguages(JObject.Parse(@"{
                ""English"": { ""Cards"": { ""Profit"": ""+{effect}% profit"" }, ""Hello"": ""Hello {name}"" },
                ""French"": { ""Hello"": ""Bonjour {name}"" } }"));
            manager.ActiveLanguage = SystemLanguage.English;
            return manager;
        }

        [Fact]
        public void ResolvesKeysWithParameters()
        {
            var manager = Create();
            var text = new LocalizedTextParameters("[#Cards.Profit]").SetParameter("effect", "50");
            Assert.Equal("+50% profit", manager.Resolve(text));
            manager.ActiveLanguage = SystemLanguage.French;
            Assert.Equal("Bonjour Ann", manager.Resolve("[#Hello]", new Dictionary<string, string> { { "name", "Ann" } }));
            // French has no Cards.Profit, so the English text comes back, with its placeholder
            // left unfilled because no parameters were passed.
            Assert.Equal("+{effect}% profit", manager.Resolve("[#Cards.Profit]"));
        }

        [Fact]
        public void MissingKeyIsMarkedUnresolved()
        {
            var manager = Create();
            // An unknown key is returned as its path with a leading '!', and Resolvable reports it
            // as false.
            Assert.Equal("!Cards.Missing", manager.Resolve("[#Cards.Missing]"));
            Assert.False(manager.Resolvable("[#Cards.Missing]").Resolvable);
            Assert.True(manager.Resolvable("[#Hello]").Resolvable);
        }
    }
}
