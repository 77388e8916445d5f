// Stand-in for Zenject (installers and contexts).
// Host API (the contexts are not in src; the host drives them):
//   ProjectContext.Create(GameObject root): build root inactive with GameInstaller and the managers, then call this.
//     Makes the project container (no parent), runs every MonoInstaller under root once, keeps root with
//     DontDestroyOnLoad, injects every MonoBehaviour under root not injected yet, then activates root.
//     Later calls return the same ProjectContext.Instance while its root lives.
//   SceneContext.Run(GameObject sceneRoot, params MonoInstaller[] installers): build the scene's objects inactive
//     (under sceneRoot), then call this from the scene builder. Makes a container whose parent is the project's,
//     runs the installers (or, if none are given, every MonoInstaller under sceneRoot), injects every MonoBehaviour
//     not injected yet in the root objects of sceneRoot's scene (the active scene if
//     sceneRoot is null), then activates sceneRoot: Awake runs after injection.
//     SceneContext.Current is the last one made.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public class MonoInstallerBase : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        internal void Install(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }

        public virtual void InstallBindings() { }
    }

    public class MonoInstaller : MonoInstallerBase { }

    public class ProjectContext
    {
        public static ProjectContext Instance { get; private set; }
        public DiContainer Container { get; private set; }
        public GameObject Root { get; private set; }

        public static ProjectContext Create(GameObject root)
        {
            if (Instance != null && Instance.Root != null) return Instance;
            var ctx = Instance = new ProjectContext { Container = new DiContainer(), Root = root };
            Object.DontDestroyOnLoad(root);
            foreach (var installer in root.GetComponentsInChildren<MonoInstaller>(true)) installer.Install(ctx.Container);
            ctx.Container.InjectGameObjectOnce(root);
            root.SetActive(true);
            return ctx;
        }
    }

    public class SceneContext
    {
        public static SceneContext Current { get; private set; }
        public DiContainer Container { get; private set; }

        public static SceneContext Run(GameObject sceneRoot, params MonoInstaller[] installers)
        {
            var project = ProjectContext.Instance != null && ProjectContext.Instance.Root != null ? ProjectContext.Instance : null;
            var ctx = Current = new SceneContext { Container = new DiContainer(project?.Container) };
            if ((installers == null || installers.Length == 0) && sceneRoot != null)
                installers = sceneRoot.GetComponentsInChildren<MonoInstaller>(true);
            foreach (var installer in installers ?? new MonoInstaller[0]) installer.Install(ctx.Container);
            var scene = sceneRoot != null ? sceneRoot.scene : SceneManager.GetActiveScene();
            foreach (var go in scene.GetRootGameObjects().Where(g => project == null || g != project.Root))
                ctx.Container.InjectGameObjectOnce(go);
            if (sceneRoot != null)
            {
                ctx.Container.InjectGameObjectOnce(sceneRoot);
                sceneRoot.SetActive(true);
            }
            return ctx;
        }
    }
}
