using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MelleVel.Achievement;
using MelleVel.Achievement.Animations.Complete;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.ItemDecoration.Animations.Purchase;
using MelleVel.Persisting.Base;
using MelleVel.Persisting.Installers;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Tutorial;
using MelleVel.Settings.Elements;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Host
{
    /// <summary>
    /// Starts the game as the engine would: the server stand-in and its text assets, the project
    /// context (GameInstaller, every sub-manager, the scriptable-object managers), the scene
    /// builders, then the Bootup scene.
    /// </summary>
    public static class Boot
    {
        public static GameServer.Server Server { get; private set; }

        // Held here: Resources.FindObjectsOfTypeAll (how the game finds them) only sees live assets.
        static TextAsset[] sServerAssets;

        /// <summary>The server stand-in's state file (null: server.json in the data folder); players of several data folders given one file meet on one server.</summary>
        public static string ServerState { get; set; }

        public static void Start(string persistentDataPath)
        {
            // A new process: a clean engine, in a session of its own (the threads it starts work for it).
            EngineHost.Reset();
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
            EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            Server = new GameServer.Server(stateFile: ServerState ?? Path.Combine(persistentDataPath, "server.json")).Start();
            sServerAssets = new[]
            {
                new TextAsset(Server.ServerAssetText) { name = "Server" },
                new TextAsset(Server.SugarAssetText) { name = "Sugar" },
            };
            // The scene-fill tables (the Game scene builder's static constructor fills them) shape every prefab made below.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GameSceneBuilder).TypeHandle);
            BuildProjectContext();
            SkinBundles.Register();
            NativeAdsList.Register();
            EngineHost.RegisterScene("Bootup", BootupSceneBuilder.Build);
            EngineHost.RegisterScene("Game", GameSceneBuilder.Build);
            EngineHost.RegisterScene("Prestige", PrestigeSceneBuilder.Build);
            EngineHost.RegisterScene("Travel", TravelSceneBuilder.Build);
            SceneManager.LoadScene("Bootup");
            EngineHost.Step();
        }

        /// <summary>The Game scene is loaded and enabled.</summary>
        public static bool GameRunning
        {
            get
            {
                var stage = ProjectContext.Instance?.Container.Resolve<StageManager>();
                return stage != null && stage.ActiveScene is GameScene scene && scene && scene.isActiveAndEnabled;
            }
        }

        /// <summary>
        /// Runs frames until the condition holds or maxSeconds of game time pass, keeping game time
        /// no faster than the clock so the game's web requests answer within its own timeouts.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            var clock = Stopwatch.StartNew();
            for (float t = 0f; t < maxSeconds; t += EngineHost.FrameTime)
            {
                if (condition() || EngineHost.HasQuit) break;
                EngineHost.Step();
                var ahead = t - clock.Elapsed.TotalSeconds;
                if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
            return condition();
        }

        /// <summary>Quits the application (the managers save), stops the server and clears the engine.</summary>
        public static void Stop()
        {
            EngineHost.Quit();
            Server?.Stop();
            Server = null;
            EngineHost.Reset();
            sServerAssets = null;
            // A next start is a new process on the device: the billing store the game keeps in statics goes with this one.
            foreach (var name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
                typeof(MelleVel.IAP.IAPManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        static void BuildProjectContext()
        {
            var root = new GameObject("ProjectContext");
            root.SetActive(false);
            var installer = root.AddComponent<GameInstaller>();
            var game = typeof(GameInstaller).Assembly.GetTypes().Where(t => !t.IsAbstract && !t.ContainsGenericParameters).ToList();
            foreach (var t in game.Where(t => t.IsSubclassOf(typeof(BasePersistingSubManager)))) root.AddComponent(t);
            installer.ScriptableObjects = game.Where(t => t.IsSubclassOf(typeof(BaseScriptableObjectSubManager)))
                .Select(t => (BaseScriptableObjectSubManager)ScriptableObject.CreateInstance(t)).ToList();
            foreach (var assets in installer.ScriptableObjects.OfType<AssetResources>()) FillAssetResources(assets);
            ProjectContext.Create(root);
        }

        /// <summary>The asset's icons (blank sprites), materials and the prefabs the code takes from it.</summary>
        static void FillAssetResources(AssetResources a)
        {
            a.name = "AssetResources";
            a.DefaultMissingSprite = new Sprite { name = "DefaultMissingSprite" };
            a.DefaultProfileSprite = new Sprite { name = "DefaultProfileSprite" };
            a.DefaultSpecialOfferIcon = new Sprite { name = "DefaultSpecialOfferIcon" };
            a.DestinationEventRewardTypeMapping = Enum.GetValues<RewardType>()
                .Select(r => new DestinationEventRewardTypeMapping { Type = r, Icon = new Sprite { name = r.ToString() } }).ToArray();
            a.CurrencyIcons = a.BoostIcons = a.BusinessIcons = a.GemsIcons = a.GrowGoalIcons = new Sprite[0];
            a.UIDisableMaterial = new Material { name = "UIDisable" };
            a.SpriteRendererDefaultMaterial = new Material { name = "SpriteDefault" };
            a.SpriteRendererDisabledMaterial = new Material { name = "SpriteDisabled" };
            a.TutorialData = ScriptableObject.CreateInstance<TutorialResourcesData>();
            a.TutorialData.Slides = new SlideData[0];
            a.TutorialData.PointerAnimation = new PointerAnimationData();
            a.TutorialData.JumpAnimation = new PointerAnimationData();
            a.PopupPrefabs = new System.Collections.Generic.List<BasePopup>();
            a.Prefabs = new[] { typeof(AchievementButtonController), typeof(AchievementCompleteAnimationComponent),
                    typeof(DecorationPurchasedAnimationComponent), typeof(GemBundlePurchasedAnimationComponent) }
                .Select(t => SceneFill.Prefab(t, t.Name).gameObject).ToArray();
            a.StrainIconComponent = (StrainIcon)SceneFill.Prefab(typeof(StrainIcon), "StrainIcon");
        }
    }
}
