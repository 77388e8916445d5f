using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelleVel.Achievement.Animations.Complete;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.ItemDecoration.Animations.Purchase;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.Doopers;
using MelleVel.Scenes.Game.Popups.BriefcaseOpen;
using MelleVel.Scenes.Game.Popups.StrainUpgrade;
using MelleVel.Scenes.Game.Toast;
using Mellevel.Scenes.Game.Elements;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Makes scene objects the way a saved scene holds them: every serialized field of a game
    /// component is set, as the editor would after wiring it. A reference field gets a child object
    /// named after the field carrying that component (filled the same way; an object named
    /// "...Button" also gets a Button), a prefab field ("...Preset", "...Prefab") an inert prefab,
    /// art a blank asset, a [Serializable] class a filled instance, a list of objects one object,
    /// other lists empty ones, strings "". A field whose type is one of the scene's shared objects
    /// (the scene, controllers, popups) or a component being filled above it points at that object;
    /// inside a prefab such a field stays null. The tables below hold what names and types don't say.
    /// </summary>
    public static class SceneFill
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Game = typeof(BasePopup).Assembly;
        static readonly Dictionary<Type, Component> Shared = new Dictionary<Type, Component>();
        static readonly List<Component> Filling = new List<Component>();
        static int sPrefabs;

        /// <summary>Types a scene holds once (besides popups, popup managers and scenes): fields of these types point at the shared one or stay null.</summary>
        public static readonly HashSet<Type> SceneTypes = new HashSet<Type>();

        /// <summary>Components the code expects beside one of a type (GetComponent on its own object).</summary>
        public static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]> { { typeof(Button), new[] { typeof(Image) } } };

        /// <summary>Components the code expects on the object of a field ("Type.Field"), besides the field's own.</summary>
        public static readonly Dictionary<string, Type[]> FieldCompanions = new Dictionary<string, Type[]>();

        /// <summary>
        /// Fields ("Type.Field") whose object is an inactive child in place: templates the code
        /// clones beside themselves (not prefab assets), and objects the code shows itself.
        /// </summary>
        public static readonly HashSet<string> Hidden = new HashSet<string>();

        /// <summary>Components the code finds under one of a type (GetComponentInChildren) without a field.</summary>
        public static readonly Dictionary<Type, Type[]> Children = new Dictionary<Type, Type[]>();

        /// <summary>Fields ("Type.Field") the code sets itself at run time, left null as a saved scene has them.</summary>
        public static readonly HashSet<string> Unset = new HashSet<string>();

        /// <summary>Assets shared by every field of their type (a skin table, say).</summary>
        public static readonly Dictionary<Type, Object> Assets = new Dictionary<Type, Object>();

        /// <summary>Fields holding a prefab (an asset) whose names don't say so.</summary>
        public static readonly HashSet<string> PrefabFields = new HashSet<string>();

        /// <summary>
        /// The animation events the clips of a component's object carry, as the editor's clips would:
        /// (component, clip: the state or trigger name, "" the entry state played on becoming active,
        /// time in seconds, method). Such an object gets an Animator with those clips (an Animation,
        /// playing the first clip, for the types in LegacyAnimated), and the component's fields of
        /// that type point at it.
        /// </summary>
        public static readonly List<(Type Type, string Clip, float Time, string Method)> AnimationEvents = new List<(Type, string, float, string)>
        {
            (typeof(CrateAnimationController), "", 1f, "OnCrateAppeared"), (typeof(CrateAnimationController), "Appear", 0.1f, "OnCrateAppeared"),
            (typeof(CrateAnimationController), "Open", 1f, "OnCrateOpened"), (typeof(CrateCardAnimationController), "", 0.8f, "OnCardInPlace"),
            (typeof(UnlockToastManager), "", 0f, "OnAnimationStarted"), (typeof(UnlockToastManager), "", 2.5f, "OnAnimationFinished"),
            (typeof(PlotMultiplierAnimationComponent), "", 1.5f, "OnAnimationComplete"), (typeof(InstantHarvestAnimationComponent), "", 1.5f, "OnAnimationComplete"),
            (typeof(TimeSkipComponent), "", 3f, "Hide"), (typeof(DjNodeAnimator), "", 1.5f, "OnAnimationComplete"),
            (typeof(BriefcaseDropAnimationComponent), "", 1.5f, "OnComplete"), (typeof(PremiumDroneRewardFailedAnimationComponent), "", 1.5f, "Destroy"),
            (typeof(BriefcaseOpenPopup), "", 2f, "OnComplete"), (typeof(StrainUpgradePopup), "", 2f, "OnPieceLandedInPosition"),
            (typeof(WaterDropAnimation), "", 1f, "OnAnimationFinished"), (typeof(MachinePartAnimation), "", 1f, "OnAnimationFinished"),
            (typeof(AchievementCompleteAnimationComponent), "", 0.5f, "OnAnimationTrigger"), (typeof(AchievementCompleteAnimationComponent), "", 2.5f, "OnAnimationComplete"),
            (typeof(DecorationPurchasedAnimationComponent), "", 0.5f, "OnAnimationTrigger"), (typeof(DecorationPurchasedAnimationComponent), "", 2.5f, "OnAnimationComplete"),
            (typeof(GemBundlePurchasedAnimationComponent), "", 0.5f, "OnAnimationTrigger"), (typeof(GemBundlePurchasedAnimationComponent), "", 2.5f, "OnAnimationComplete"),
        };
        public static readonly HashSet<Type> LegacyAnimated = new HashSet<Type> { typeof(DjNodeAnimator), typeof(WaterDropAnimation), typeof(MachinePartAnimation) };

        /// <summary>Prefab fields whose prefab is saved inactive: the code sets up each copy before showing it.</summary>
        public static readonly HashSet<string> InactivePresets = new HashSet<string>();

        /// <summary>Fields ("Type.Field") whose object sits in a row of its own (the code shows or hides the label's parent).</summary>
        public static readonly HashSet<string> InRow = new HashSet<string>();

        /// <summary>Fields ("Type.Field") whose object sits under containers of these names, outermost first (the code hides a parent further up).</summary>
        public static readonly Dictionary<string, string[]> Nested = new Dictionary<string, string[]>();

        /// <summary>Fields ("Type.Field", one object or a list) whose objects carry a TextMeshPro label with this authored text.</summary>
        public static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();
        static bool sInPrefab;

        /// <summary>Forgets the shared objects of the previous scene.</summary>
        public static void Reset() { Shared.Clear(); Filling.Clear(); }

        /// <summary>Makes fields of type T point at c.</summary>
        public static T Share<T>(T c) where T : Component { Shared[c.GetType()] = c; return c; }

        public static GameObject Obj(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        /// <summary>A child object named after the type with a filled T.</summary>
        public static T Add<T>(Transform parent, string name = null) where T : Component
        {
            return (T)Add(typeof(T), parent, name);
        }

        public static Component Add(Type t, Transform parent, string name = null)
        {
            return (Component)MakeObject(t, name ?? t.Name, parent, 0);
        }

        /// <summary>An inert prefab whose root carries a filled component of type t.</summary>
        public static Component Prefab(Type t, string name)
        {
            return (Component)BuildPrefab(t, name, 0);
        }

        public static void Fill(object target, Transform owner, int depth)
        {
            var c = target as Component;
            if (c != null) Filling.Add(c);
            for (var t = target.GetType(); t != null && t.Assembly == Game; t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    var v = f.GetValue(target);
                    if (v is Object o ? o != null : v != null) continue;
                    var key = target.GetType().Name + "." + f.Name;
                    if (Unset.Contains(key)) continue;
                    bool inScene = Hidden.Contains(key);
                    var made = Make(f.FieldType, f.Name, owner, IsPrefab(f.Name) && !inScene, depth + 1);
                    if (made == null) continue;
                    f.SetValue(target, made);
                    var go = (made as Component)?.gameObject ?? made as GameObject;
                    if (inScene) go.SetActive(false);
                    if (go != null && InRow.Contains(key)) go.transform.SetParent(Obj(f.Name + "Row", go.transform.parent).transform, false);
                    if (go != null && Nested.TryGetValue(key, out var path)) go.transform.SetParent(path.Aggregate(go.transform.parent, (p, n) => Obj(n, p).transform), false);
                    if (go != null && FieldCompanions.TryGetValue(key, out var with))
                    {
                        foreach (var w in with.Where(w => go.GetComponent(w) == null))
                        {
                            var added = go.AddComponent(w);
                            if (w.Assembly == Game) Fill(added, go.transform, depth + 1);
                        }
                        Animate(go);
                    }
                    if (Texts.TryGetValue(key, out var text))
                        foreach (var label in made as IEnumerable<Component> ?? new[] { (Component)made })
                            (label.GetComponent<TMPro.TMP_Text>() ?? label.gameObject.AddComponent<TMPro.TextMeshProUGUI>()).text = text;
                }
            }
            if (c != null) Filling.Remove(c);
        }

        static bool IsPrefab(string name)
        {
            return name.IndexOf("Preset", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0
                || PrefabFields.Contains(name);
        }

        static object Make(Type t, string name, Transform owner, bool prefab, int depth)
        {
            if (t == typeof(string)) return "";
            bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            if (t.IsArray || list)
            {
                // A list of objects (or prefabs) holds one; other lists start empty.
                var element = list ? t.GetGenericArguments()[0] : t.GetElementType();
                bool holdsOne = element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element);
                var items = (IList)(list ? Activator.CreateInstance(t) : Array.CreateInstance(element, holdsOne ? 1 : 0));
                var one = holdsOne ? Make(element, name, owner, prefab, depth) : null;
                if (one != null && list) items.Add(one);
                else if (one != null) items[0] = one;
                return items;
            }
            if (depth > 12) return null;
            if (Assets.TryGetValue(t, out var asset)) return asset;
            if (!typeof(Object).IsAssignableFrom(t))
            {
                if (t.Assembly != Game || t.IsAbstract || t.IsInterface || !t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType) return null;
                var plain = Activator.CreateInstance(t, true);
                Fill(plain, owner, depth);
                return plain;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(t);
                so.name = name;
                return so;
            }
            if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
            {
                return t.IsAbstract ? null : Resources.Load(name, t) ?? (Object)Activator.CreateInstance(t, true);
            }
            if (t != typeof(GameObject))
            {
                t = Concrete(t);
                if (t == null) return null;
                var above = Filling.LastOrDefault(x => t.IsInstanceOfType(x));
                if (above != null) return above;
                if (!sInPrefab && Shared.TryGetValue(t, out var shared) && shared != null) return shared;
                // A prefab cannot point into a scene, and a scene holds one of each of these.
                if (IsSceneType(t)) return null;
            }
            return prefab ? BuildPrefab(t, name, depth) : MakeObject(t, name, owner, depth);
        }

        static bool IsSceneType(Type t)
        {
            return SceneTypes.Contains(t) || typeof(BasePopup).IsAssignableFrom(t) || typeof(BasePopupManager).IsAssignableFrom(t)
                || typeof(MelleVel.Scenes.Base.BaseScene).IsAssignableFrom(t);
        }

        static object BuildPrefab(Type t, string name, int depth)
        {
            object made = null;
            bool was = sInPrefab, active = !InactivePresets.Contains(name);
            sInPrefab = true;
            try
            {
                EngineHost.BuildPrefab("Host/" + name + "#" + sPrefabs++, () =>
                {
                    var go = GameObjectOf(made = MakeObject(t, name, null, depth));
                    go.SetActive(active && go.activeSelf);
                    return go;
                });
            }
            finally { sInPrefab = was; }
            return made;
        }

        static GameObject GameObjectOf(object o)
        {
            return o as GameObject ?? ((Component)o).gameObject;
        }

        static object MakeObject(Type t, string name, Transform owner, int depth)
        {
            bool popup = typeof(BasePopup).IsAssignableFrom(t);
            var go = Obj(name, owner, !popup);
            if (name.EndsWith("Button") && t != typeof(Button)) AddWith(go, typeof(Button));
            if (t == typeof(GameObject)) return go;
            if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
            var c = AddWith(go, t);
            if (t.Assembly == Game) Fill(c, go.transform, depth);
            if (Children.TryGetValue(t, out var children)) foreach (var child in children) MakeObject(child, child.Name, go.transform, depth + 1);
            // Every popup lies on its overlay (BasePopup.Overlay looks it up among the children).
            if (popup && c.GetComponentInChildren<MelleVel.Scenes.Game.Elements.PopupOverlayComponent>(true) == null)
                MakeObject(typeof(MelleVel.Scenes.Game.Elements.PopupOverlayComponent), "Overlay", go.transform, depth + 1);
            Animate(go);
            return c;
        }

        /// <summary>Gives go's animated components (AnimationEvents) their Animator or Animation with clips.</summary>
        public static void Animate(GameObject go)
        {
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                var clips = AnimationEvents.Where(r => r.Type == mb.GetType()).GroupBy(r => r.Clip).Select(g => new AnimationClip { name = g.Key, length = g.Max(r => r.Time) + 0.1f,
                    events = g.Select(r => new AnimationEvent { time = r.Time, functionName = r.Method }).ToArray() }).ToList();
                if (clips.Count == 0) continue;
                Component player;
                if (LegacyAnimated.Contains(mb.GetType()))
                {
                    var a = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
                    a.clips.AddRange(clips.Where(x => a.GetClip(x.name) == null));
                    a.clip = a.clip ?? clips[0];
                    player = a;
                }
                else
                {
                    var a = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
                    a.clips.AddRange(clips.Where(x => !a.clips.Any(y => y.name == x.name)));
                    player = a;
                }
                for (var t = mb.GetType(); t != null && t.Assembly == Game; t = t.BaseType)
                    foreach (var f in t.GetFields(Declared).Where(f => f.FieldType == player.GetType())) f.SetValue(mb, player);
            }
        }

                /// <summary>Adds a component of type t to go, after the companions it expects beside it.</summary>
        public static Component AddWith(GameObject go, Type t)
        {
            if (Companions.TryGetValue(t, out var with)) foreach (var w in with) go.AddComponent(w);
            return go.AddComponent(t);
        }

        /// <summary>A component type that can be added for a field of type t.</summary>
        static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            if (t == typeof(Graphic) || t == typeof(MaskableGraphic)) return typeof(Image);
            if (t == typeof(TMPro.TMP_Text)) return typeof(TMPro.TextMeshProUGUI);
            return t.Assembly.GetTypes().FirstOrDefault(x => t.IsAssignableFrom(x) && !x.IsAbstract);
        }
    }
}
