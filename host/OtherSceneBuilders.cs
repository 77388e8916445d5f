/*
 * Builds the Prestige and Travel scenes the same way. Each gets a root from SceneFill.Obj with a
 * null parent, the scene component on it naming that root as its only root element, and the
 * scene's installer. The installer is handed the scene before SceneContext.Run receives the root
 * and the installer. Neither scene gets any child objects here.
 */
using MelleVel.Scenes.Prestige;
using MelleVel.Scenes.Prestige.Installer;
using MelleVel.Scenes.Travel;
using MelleVel.Scenes.Travel.Installer;
using UnityEngine;
using Zenject;

namespace Host
{
    /// <summary>The Prestige scene: the PrestigeScene object the harvest passes through.</summary>
    public static class PrestigeSceneBuilder
    {
        public static void Build()
        {
            var root = SceneFill.Obj("Prestige", null, false);
            var scene = root.AddComponent<PrestigeScene>();
            scene.RootElements = new[] { root };
            var installer = root.AddComponent<PrestigeSceneInstaller>();
            installer.Scene = scene;
            SceneContext.Run(root, installer);
        }
    }

    /// <summary>The Travel scene: the TravelScene object a location change passes through.</summary>
    public static class TravelSceneBuilder
    {
        public static void Build()
        {
            var root = SceneFill.Obj("Travel", null, false);
            var scene = root.AddComponent<TravelScene>();
            scene.RootElements = new[] { root };
            var installer = root.AddComponent<TravelSceneInstaller>();
            installer.Scene = scene;
            SceneContext.Run(root, installer);
        }
    }
}
