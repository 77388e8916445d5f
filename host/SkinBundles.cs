using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelleVel.Album;
using MelleVel.Album.Popups;
using MelleVel.Boulder;
using MelleVel.Boulder.Popups;
using MelleVel.Build;
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Popups;
using MelleVel.EventReminder;
using MelleVel.ItemDecoration.Elements;
using MelleVel.RemoteAssets.RemoteComponents;
using MelleVel.Scenes.Game.Popups.DestinationEvent;
using MelleVel.RemoteAssets.Serializable;
using MelleVel.SpecialOffers.Remote;
using MelleVel.Subscription;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The skins the settings name (boulders', events' and albums' "skin", events' "eventReminderSkin", businesses'
    /// "remotePrefab", offers' and subscriptions' "skinID", decorations' "prefab") as the asset bundles the build's
    /// manifest (Resources/Manifest) lists: each bundle holds one skin prefab (a BoulderSkin, DestinationEventSkin or
    /// AlbumBundleSkin carrying the popups of its kind, a RemoteEventReminder, RemoteProduct, RemoteSpecialOffer,
    /// RemoteSubscription or the decoration of its item type), and sits in the engine's download cache as on a device
    /// that fetched it before; the CDN itself is not reachable here.
    /// </summary>
    public static class SkinBundles
    {
        public static void Register()
        {
            var manifest = JsonConvert.DeserializeObject<BundleManifestCollection>(Resources.Load<TextAsset>("Manifest").text);
            var settings = JObject.Parse(Resources.Load<TextAsset>("Settings/Setting").text);
            var skins = new Dictionary<string, Type>();
            foreach (var b in settings["boulderLocations"] ?? new JArray()) skins[(string)b["skin"]] = typeof(BoulderSkin);
            foreach (var e in settings["destinationEvents"] ?? new JArray())
            {
                skins[(string)e["skin"]] = typeof(DestinationEventSkin);
                if (e["eventReminderSkin"] != null) skins[(string)e["eventReminderSkin"]] = typeof(RemoteEventReminder);
            }
            foreach (var b in settings.SelectTokens("locationSettings.*.businesses[?(@.remotePrefab)]")) skins[(string)b["remotePrefab"]] = typeof(RemoteProduct);
            foreach (var o in settings.SelectTokens("locationSettings.*.specialOffers[*].skinID")) skins[(string)o] = typeof(RemoteSpecialOffer);
            foreach (var v in settings.SelectTokens("locationSettings.*.subscriptions[*].skinID")) skins[(string)v] = typeof(RemoteSubscription);
            foreach (var a in settings["albums"] ?? new JArray()) skins[(string)a["skin"]] = typeof(AlbumBundleSkin);
            foreach (var d in settings["itemDecorations3"] ?? new JArray())
                skins[(string)d["prefab"]] = typeof(RemoteDecorationItem).Assembly.GetType(typeof(RemoteDecorationItem).Namespace + ".Remote" + d["itemType"] + "DecorationItem");
            foreach (var bundle in manifest.Contents)
            {
                var (name, type) = skins.FirstOrDefault(s => s.Key.ToLower() == bundle.BundleName);
                if (name == null) continue;
                var skin = (Mellevel.Assets.AssetContainer)SceneFill.Prefab(type, name);
                var popups = type == typeof(BoulderSkin) ? typeof(BaseBoulderPopup) : type == typeof(DestinationEventSkin) ? typeof(BaseDestinationEventPopup)
                    : type == typeof(AlbumBundleSkin) ? typeof(BaseAlbumPopup) : null;
                if (popups != null)
                {
                    skin.Prefabs = popups.Assembly.GetTypes().Where(t => t.IsSubclassOf(popups) && !t.IsAbstract)
                        .Select(t => SceneFill.Prefab(t, t.Name).gameObject).ToArray();
                    // The event tutorial's pages, one shown at a time.
                    foreach (var tutorial in skin.Prefabs.Select(p => p.GetComponent<DestinationEventTutorial>()).Where(x => x != null))
                    {
                        EngineHost.BuildPrefab("Host/" + name + " Tutorial Steps", () =>
                        {
                            for (int i = 1; i <= 2; i++) SceneFill.Obj("Step " + i, tutorial.StepContentRoot);
                            return tutorial.gameObject;
                        });
                    }
                    // The boulder tutorial's eight pages, each its step's data; its slide comes in at steps 4, 5 and 7.
                    foreach (var tutorial in skin.Prefabs.Select(p => p.GetComponent<BoulderTutorialPopup>()).Where(x => x != null))
                    {
                        EngineHost.BuildPrefab("Host/" + name + " Tutorial Steps", () =>
                        {
                            tutorial.StepData = Enumerable.Range(1, 8).Select(i => SceneFill.Obj("Step " + i, tutorial.StepContentRoot)).ToArray();
                            var slide = tutorial.SlideData[0];
                            tutorial.SlideData = Enumerable.Range(1, 8).Select(i => i == 4 || i == 5 || i == 7 ? slide : null).ToArray();
                            return tutorial.gameObject;
                        });
                    }
                }
                if (skin is RemoteProduct product) product.Prefab = Plant(name);
                EngineHost.RegisterPrefab(name, skin.gameObject);
                var url = BuildConfigurationManager.BuildConfiguration.AssetBundleURL + "/Bundles/" + bundle.BundleName;
                Caching.Store(url, bundle.BundleHash128, Encoding.UTF8.GetBytes("UnityFS\nGameObject " + name + "\n"));
            }
        }

        /// <summary>A product prefab laid out as the plots' own ("[Prefab] Plant1").</summary>
        static GameObject Plant(string name)
        {
            return EngineHost.BuildPrefab("Host/" + name + " Product", () =>
            {
                var product = SceneFill.Obj(name, null);
                var animator = SceneFill.Obj("[Animator]", product.transform).transform;
                SceneFill.Obj("Bud", SceneFill.Obj("[Container] Bud", animator).transform);
                SceneFill.Obj("[Sprite] Plant", SceneFill.Obj("[Container] Product", animator).transform);
                return product;
            });
        }
    }
}
