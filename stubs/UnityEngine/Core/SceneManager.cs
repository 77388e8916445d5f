// Stand-in for UnityEngine.SceneManagement: scenes are built by the host's registered builders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public int Handle;
        public string Name;
        public int BuildIndex;
        public bool Loaded;
    }

    public struct Scene
    {
        internal readonly SceneData mData;

        internal Scene(SceneData data) { mData = data; }

        public string name { get { return mData?.Name; } }
        public int buildIndex { get { return mData?.BuildIndex ?? -1; } }
        public int handle { get { return mData?.Handle ?? 0; } }
        public bool isLoaded { get { return mData != null && mData.Loaded; } }
        public bool IsValid() { return mData != null && mData.Loaded; }

        public GameObject[] GetRootGameObjects()
        {
            if (!IsValid()) throw new ArgumentException("The scene is not loaded.");
            var data = mData;
            return EngineHost.LiveGameObjects().Where(g => g.mScene == data && g.transform.parent == null).ToArray();
        }

        public int rootCount { get { return IsValid() ? GetRootGameObjects().Length : 0; } }

        public static bool operator ==(Scene a, Scene b) { return a.mData == b.mData; }
        public static bool operator !=(Scene a, Scene b) { return a.mData != b.mData; }
        public override bool Equals(object other) { return other is Scene s && s.mData == mData; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        class Request
        {
            public string Name;
            public LoadSceneMode Mode;
            public SceneData Unload;
            public AsyncOperation Operation;
        }

        static readonly List<KeyValuePair<string, Action>> sRegistered = new List<KeyValuePair<string, Action>>();
        static readonly List<SceneData> sLoaded = new List<SceneData>();
        static readonly List<Request> sPending = new List<Request>();
        static SceneData sActive, sDontDestroy, sBuilding;
        static int sNextHandle;

        static SceneData NewScene(string name, int buildIndex)
        {
            return new SceneData { Handle = ++sNextHandle, Name = name, BuildIndex = buildIndex, Loaded = true };
        }

        // Before any load the engine has an untitled scene; objects made then belong to it.
        static SceneData Active
        {
            get
            {
                if (sActive == null)
                {
                    sActive = NewScene("", -1);
                    sLoaded.Add(sActive);
                }
                return sActive;
            }
        }

        public static int sceneCount { get { return sLoaded.Count; } }

        public static Scene GetActiveScene() { return new Scene(Active); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || scene.mData == sDontDestroy) return false;
            sActive = scene.mData;
            return true;
        }

        public static Scene GetSceneByName(string name) { return new Scene(sLoaded.FirstOrDefault(s => s.Name == name)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode, null); }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Queue(NameOf(sceneBuildIndex), mode, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            return Queue(sceneName, mode, op) ? op : null;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unity refuses to unload the last loaded scene, but this stub has no such check.
            // Unloading the only scene here leaves the active scene null until a later call to
            // GetActiveScene makes a new untitled scene.
            if (!scene.IsValid() || scene.mData == sDontDestroy)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var op = new AsyncOperation();
            sPending.Add(new Request { Unload = scene.mData, Operation = op });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        static string NameOf(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < sRegistered.Count ? sRegistered[buildIndex].Key : "#" + buildIndex;
        }

        static bool Queue(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (!sRegistered.Any(r => r.Key == name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return false;
            }
            // In Unity, an async load's progress starts at zero and climbs. This stub sets it to
            // 0.9 as soon as the load is queued, and the operation only finishes in ProcessPending
            // once allowSceneActivation allows it.
            op?.SetProgress(0.9f);
            sPending.Add(new Request { Name = name, Mode = mode, Operation = op });
            return true;
        }

        // ---- called by EngineHost ----

        internal static void Register(string name, Action builder)
        {
            int i = sRegistered.FindIndex(r => r.Key == name);
            if (i >= 0) sRegistered[i] = new KeyValuePair<string, Action>(name, builder);
            else sRegistered.Add(new KeyValuePair<string, Action>(name, builder));
        }

        internal static SceneData SceneForNewObjects() { return sBuilding ?? Active; }

        internal static void MoveToDontDestroy(GameObject root)
        {
            if (sDontDestroy == null) sDontDestroy = NewScene("DontDestroyOnLoad", -1);
            foreach (var go in root.Descendants(true)) go.mScene = sDontDestroy;
        }

        /// <summary>Carries out the loads and unloads asked for since the last call.</summary>
        internal static void ProcessPending()
        {
            while (sPending.Count > 0)
            {
                var ready = sPending.Where(r => r.Operation == null || r.Operation.allowSceneActivation).ToList();
                if (ready.Count == 0) return;
                foreach (var r in ready)
                {
                    sPending.Remove(r);
                    if (r.Unload != null) Unload(r.Unload);
                    else Load(r.Name, r.Mode);
                    r.Operation?.Finish();
                }
            }
        }

        static void Unload(SceneData scene)
        {
            if (!scene.Loaded) return;
            foreach (var go in EngineHost.LiveGameObjects())
            {
                if (go.mScene == scene && go.transform.parent == null) EngineHost.DestroyNow(go);
            }
            scene.Loaded = false;
            sLoaded.Remove(scene);
            if (sActive == scene) sActive = sLoaded.FirstOrDefault();
        }

        static void Load(string name, LoadSceneMode mode)
        {
            int index = sRegistered.FindIndex(r => r.Key == name);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in sLoaded.ToList()) Unload(s);
            }
            var scene = NewScene(name, index);
            sLoaded.Add(scene);
            if (mode == LoadSceneMode.Single || sActive == null) sActive = scene;
            var was = sBuilding;
            sBuilding = scene;
            try { sRegistered[index].Value?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { sBuilding = was; }
        }

        internal static void ResetAll()
        {
            sRegistered.Clear();
            sLoaded.Clear();
            sPending.Clear();
            sActive = sDontDestroy = sBuilding = null;
        }
    }
}
