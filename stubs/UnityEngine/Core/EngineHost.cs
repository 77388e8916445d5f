// Stand-in for the Unity player loop: EngineHost (the host's handle on the frame loop, lifecycle and registrations) and Time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Length of one frame in seconds (fixed step).</summary>
        public static float FrameTime = 1f / 30f;

        /// <summary>Folder that Resources.Load reads text assets from.</summary>
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Called once each frame after Update, coroutines and LateUpdate.</summary>
        public static event Action OnFrame;

        public static bool HasQuit { get; private set; }

        internal static int sFrame;
        internal static double sTime, sUnscaledTime;
        internal static float sDeltaTime, sUnscaledDeltaTime;
        internal static float sTimeScale = 1f;
        internal static readonly Dictionary<string, Object> sPrefabs = new Dictionary<string, Object>();

        static readonly List<GameObject> sGameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        static readonly List<WeakReference<Object>> sAllObjects = new List<WeakReference<Object>>();
        static int sCompactAt = 1024;
        static readonly List<Object> sPendingDestroy = new List<Object>();
        static readonly List<Timer> sTimers = new List<Timer>();
        static readonly Dictionary<(Type, string, int), MethodInfo> sMessages = new Dictionary<(Type, string, int), MethodInfo>();
        static bool sBuildingAsset;

        class Timer
        {
            public MonoBehaviour Owner;
            public double Due;
            public float Repeat;
            public Action Action;
            public string Name;
            public bool Cancelled;
        }

        /// <summary>Live objects of the loaded scenes (and those kept with DontDestroyOnLoad), active or not.</summary>
        public static IEnumerable<GameObject> AllObjects { get { return LiveGameObjects(); } }

        internal static List<GameObject> LiveGameObjects() { return sGameObjects.Where(g => !g.mDestroyed).ToList(); }

        // ---- the frame loop ----

        public static void Step()
        {
            SceneManager.ProcessPending();
            sFrame++;
            sUnscaledDeltaTime = FrameTime;
            sDeltaTime = FrameTime * sTimeScale;
            sUnscaledTime += sUnscaledDeltaTime;
            sTime += sDeltaTime;

            var list = sBehaviours.ToArray();
            foreach (var b in list)
            {
                if (!b.mDestroyed && b.mAwoken && !b.mStarted && b.isActiveAndEnabled)
                {
                    b.mStarted = true;
                    SendMessage(b, "Start");
                }
            }
            // FixedUpdate runs exactly once per Step, right before Update, and uses the frame's
            // own delta. Unity instead runs FixedUpdate in steps of Time.fixedDeltaTime, so a
            // Unity frame can have none or several of them. Code that counts FixedUpdate calls or
            // ties them to fixedDeltaTime sees different numbers here.
            RunMessage(list, b => b.mFixedUpdate);
            RunMessage(list, b => b.mUpdate);
            Coroutines.RunFrame();
            RunMessage(list, b => b.mLateUpdate);
            Coroutines.RunEndOfFrame();
            if (OnFrame != null)
            {
                foreach (Action a in OnFrame.GetInvocationList())
                {
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
                }
            }
            RunTimers();
            ProcessDestroys();
            SceneManager.ProcessPending();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Step();
        }

        /// <summary>Runs as many frames as cover the given seconds (unscaled, so a paused timeScale still advances).</summary>
        public static void RunSeconds(float seconds)
        {
            RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-4));
        }

        static void RunMessage(MonoBehaviour[] list, Func<MonoBehaviour, Action> message)
        {
            foreach (var b in list)
            {
                var m = message(b);
                if (m == null || b.mDestroyed || !b.mStarted || !b.isActiveAndEnabled) continue;
                try { m(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // The per-frame messages are bound once per behaviour.
        static void Bind(MonoBehaviour mb)
        {
            mb.mFixedUpdate = BindMessage(mb, "FixedUpdate");
            mb.mUpdate = BindMessage(mb, "Update");
            mb.mLateUpdate = BindMessage(mb, "LateUpdate");
        }

        static Action BindMessage(MonoBehaviour mb, string message)
        {
            var m = FindMessage(mb.GetType(), message, 0);
            if (m == null) return null;
            return (Action)Delegate.CreateDelegate(typeof(Action), mb, m, false) ?? (() => SendMessage(mb, message));
        }

        // ---- application events ----

        public static void Pause() { Broadcast("OnApplicationPause", true); }

        public static void Resume() { Broadcast("OnApplicationPause", false); }

        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            Broadcast("OnApplicationQuit", null);
        }

        static void Broadcast(string message, object arg)
        {
            foreach (var b in sBehaviours.ToArray())
            {
                if (!b.mDestroyed && b.mAwoken && b.gameObject.activeInHierarchy)
                {
                    if (arg == null) SendMessage(b, message);
                    else SendMessage(b, message, arg);
                }
            }
        }

        // The running session, new at each Reset. It flows from the main thread into the threads the game starts,
        // so what a thread of an ended session posts to the main thread can be told apart (and dropped).
        static object sSession = new object();
        static readonly System.Threading.AsyncLocal<object> sSessionOf = new System.Threading.AsyncLocal<object>();

        /// <summary>The session the calling thread works for.</summary>
        public static object Session { get { return sSessionOf.Value ?? sSession; } }

        public static bool IsCurrentSession(object session) { return session == sSession; }

        /// <summary>
        /// Ends the session as the engine ends a process: every object is destroyed (OnDisable, OnDestroy); then
        /// clears registrations, time and PlayerPrefs cache, and begins a new session.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in LiveGameObjects().Where(g => g.transform.parent == null)) DestroyNow(go);
            sSessionOf.Value = sSession = new object();
            foreach (var go in sGameObjects) { go.mDestroyed = true; foreach (var c in go.mComponents) c.mDestroyed = true; }
            foreach (var w in sAllObjects) { if (w.TryGetTarget(out var o)) o.mDestroyed = true; }
            sGameObjects.Clear();
            sBehaviours.Clear();
            sAllObjects.Clear();
            sPendingDestroy.Clear();
            sTimers.Clear();
            sPrefabs.Clear();
            Coroutines.Clear();
            SceneManager.ResetAll();
            PlayerPrefs.Unload();
            sFrame = 0;
            sTime = sUnscaledTime = 0;
            sDeltaTime = sUnscaledDeltaTime = 0f;
            sTimeScale = 1f;
            HasQuit = false;
        }

        // ---- registrations ----

        public static void RegisterScene(string name, Action builder) { SceneManager.Register(name, builder); }

        /// <summary>Makes an object loadable with Resources.Load(path). A GameObject becomes an inert prefab asset.</summary>
        public static void RegisterPrefab(string resourcesPath, Object prefab)
        {
            if (prefab is GameObject go) MakeAsset(go);
            sPrefabs[resourcesPath] = prefab;
        }

        /// <summary>Builds a prefab without waking it: objects created inside build are assets, never in a scene.</summary>
        public static GameObject BuildPrefab(string resourcesPath, Func<GameObject> build)
        {
            bool was = sBuildingAsset;
            sBuildingAsset = true;
            GameObject go;
            try { go = build(); }
            finally { sBuildingAsset = was; }
            RegisterPrefab(resourcesPath, go);
            return go;
        }

        static void MakeAsset(GameObject go)
        {
            go.mIsAsset = true;
            go.mScene = null;
            sGameObjects.Remove(go);
            foreach (var c in go.mComponents) { if (c is MonoBehaviour mb) sBehaviours.Remove(mb); }
            foreach (var child in go.transform.mChildren) MakeAsset(child.gameObject);
        }

        // ---- object bookkeeping ----

        internal static void TrackObject(Object o)
        {
            if (o is GameObject || o is Component) return;
            sAllObjects.Add(new WeakReference<Object>(o));
            if (sAllObjects.Count >= sCompactAt)
            {
                sAllObjects.RemoveAll(w => !w.TryGetTarget(out var x) || x.mDestroyed);
                sCompactAt = Math.Max(1024, sAllObjects.Count * 2);
            }
        }

        /// <summary>Every live object: scene objects, their components, prefab assets and other assets.</summary>
        internal static IEnumerable<Object> EveryObject()
        {
            var gos = LiveGameObjects().Concat(sPrefabs.Values.OfType<GameObject>().SelectMany(p => p.Descendants(true)));
            foreach (var go in gos.Distinct())
            {
                yield return go;
                foreach (var c in go.mComponents) yield return c;
            }
            foreach (var w in sAllObjects.ToArray())
            {
                if (w.TryGetTarget(out var o) && !o.mDestroyed) yield return o;
            }
        }

        internal static void RegisterGameObject(GameObject go)
        {
            if (sBuildingAsset) { go.mIsAsset = true; return; }
            go.mScene = SceneManager.SceneForNewObjects();
            sGameObjects.Add(go);
        }

        internal static void RegisterClone(GameObject root, SceneData scene)
        {
            var all = root.Descendants(true);
            if (sBuildingAsset)
            {
                foreach (var go in all) go.mIsAsset = true;
                return;
            }
            scene = scene ?? SceneManager.SceneForNewObjects();
            foreach (var go in all)
            {
                go.mScene = scene;
                sGameObjects.Add(go);
                foreach (var c in go.mComponents) { if (c is MonoBehaviour mb) { Bind(mb); sBehaviours.Add(mb); } }
            }
            if (root.activeInHierarchy) HierarchyActiveChanged(root);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is IClipPlayer clips && !c.gameObject.mIsAsset && c.gameObject.activeInHierarchy) clips.ActiveChanged(true);
            if (!(c is MonoBehaviour mb)) return;
            Bind(mb);
            sBehaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.mDestroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.mAwoken)
            {
                mb.mAwoken = true;
                SendMessage(mb, "Awake");
            }
            if (mb.mEnabled && !mb.mEnableSent && !mb.mDestroyed && mb.gameObject.activeInHierarchy)
            {
                mb.mEnableSent = true;
                SendMessage(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.mEnableSent) return;
            mb.mEnableSent = false;
            SendMessage(mb, "OnDisable");
        }

        /// <summary>Sends Awake/OnEnable or OnDisable through a subtree whose activeInHierarchy changed.</summary>
        internal static void HierarchyActiveChanged(GameObject root)
        {
            if (root.mIsAsset) return;
            foreach (var go in root.Descendants(true).ToList())
            {
                bool active = go.activeInHierarchy;
                foreach (var c in go.mComponents.ToArray())
                {
                    if (c is IClipPlayer clips && !c.mDestroyed) clips.ActiveChanged(active);
                    if (!(c is MonoBehaviour mb) || mb.mDestroyed) continue;
                    if (active) Wake(mb);
                    else
                    {
                        Disable(mb);
                        Coroutines.Stop(mb, x => true);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.mGameObject == null || !mb.mGameObject.activeInHierarchy) return;
            if (mb.mEnabled) Wake(mb);
            else Disable(mb);
        }

        internal static void MarkForDestroy(Object o)
        {
            if (o.mDestroyPending) return;
            o.mDestroyPending = true;
            sPendingDestroy.Add(o);
        }

        static void ProcessDestroys()
        {
            while (sPendingDestroy.Count > 0)
            {
                var batch = sPendingDestroy.ToArray();
                sPendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            sGameObjects.RemoveAll(g => g.mDestroyed);
            sBehaviours.RemoveAll(b => b.mDestroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.mDestroyed) return;
            if (o is GameObject go)
            {
                var all = go.Descendants(true).ToList();
                foreach (var g in all)
                {
                    foreach (var c in g.mComponents.OfType<MonoBehaviour>().ToArray()) Disable(c);
                }
                foreach (var g in all)
                {
                    foreach (var c in g.mComponents.ToArray()) DestroyComponent(c);
                    g.mDestroyed = true;
                }
                go.transform.mParent?.mChildren.Remove(go.transform);
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb) Disable(mb);
                DestroyComponent(c);
                c.mGameObject?.mComponents.Remove(c);
            }
            else
            {
                if (o is ScriptableObject)
                {
                    SendMessage(o, "OnDisable");
                    SendMessage(o, "OnDestroy");
                }
                o.mDestroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.mDestroyed) return;
            if (c is MonoBehaviour mb)
            {
                Coroutines.Stop(mb, x => true);
                CancelTimers(mb, null);
                if (mb.mAwoken) SendMessage(mb, "OnDestroy");
            }
            c.mDestroyed = true;
        }

        // ---- Invoke / InvokeRepeating / delayed Destroy ----

        internal static void AddTimer(MonoBehaviour owner, float delay, float repeat, Action action, string name)
        {
            sTimers.Add(new Timer { Owner = owner, Due = sTime + delay, Repeat = repeat, Action = action, Name = name });
        }

        internal static void CancelTimers(MonoBehaviour owner, string name)
        {
            foreach (var t in sTimers)
            {
                if (t.Owner == (object)owner && (name == null || t.Name == name)) t.Cancelled = true;
            }
        }

        internal static bool HasTimer(MonoBehaviour owner, string name)
        {
            return sTimers.Any(t => !t.Cancelled && t.Owner == (object)owner && t.Name != null && (name == null || t.Name == name));
        }

        static void RunTimers()
        {
            foreach (var t in sTimers.ToArray())
            {
                for (int n = 0; n < 100 && !t.Cancelled && sTime >= t.Due; n++)
                {
                    if (!ReferenceEquals(t.Owner, null) && t.Owner.mDestroyed) { t.Cancelled = true; break; }
                    if (t.Repeat > 0f) t.Due += t.Repeat;
                    else t.Cancelled = true;
                    try { t.Action(); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            sTimers.RemoveAll(t => t.Cancelled);
        }

        // ---- messages, found by reflection on any access level ----

        internal static void SendMessage(Object target, string message, params object[] args)
        {
            var m = FindMessage(target.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                // A message written as a coroutine (IEnumerator Start) runs as one.
                if (m.Invoke(target, args.Length == 0 ? null : args) is System.Collections.IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            var key = (type, message, argCount);
            if (sMessages.TryGetValue(key, out var found)) return found;
            MethodInfo result = null;
            for (var t = type; result == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                result = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
            }
            sMessages[key] = result;
            return result;
        }
    }

    public static class Time
    {
        /// <summary>
        /// This always gives the frame's scaled delta, even when read inside FixedUpdate. Unity
        /// returns Time.fixedDeltaTime there instead.
        /// </summary>
        public static float deltaTime { get { return EngineHost.sDeltaTime; } }
        public static float unscaledDeltaTime { get { return EngineHost.sUnscaledDeltaTime; } }
        /// <summary>
        /// This is the raw frame delta with no smoothing, unlike Unity, which averages deltaTime
        /// over recent frames. With the fixed frame step here, the two agree only while timeScale
        /// stays the same.
        /// </summary>
        public static float smoothDeltaTime { get { return EngineHost.sDeltaTime; } }
        public static float time { get { return (float)EngineHost.sTime; } }
        public static float unscaledTime { get { return (float)EngineHost.sUnscaledTime; } }
        /// <summary>Follows the frame loop's unscaled clock, so time the host skips counts as real time.</summary>
        public static float realtimeSinceStartup { get { return (float)EngineHost.sUnscaledTime; } }
        public static int frameCount { get { return EngineHost.sFrame; } }
        public static float timeScale { get { return EngineHost.sTimeScale; } set { EngineHost.sTimeScale = Math.Max(0f, value); } }
        /// <summary>
        /// The value can be set and read back, but the frame loop in this stub never reads it.
        /// Changing it does not change how often FixedUpdate runs, unlike Unity.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }
}
