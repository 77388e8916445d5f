// Stand-in for UnityEngine (engine runtime): what Object.Instantiate does - clones an object tree and copies component fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies what the engine's serializer would: public and [SerializeField] fields of the game's
    /// types (all fields of the stand-ins' own types, which have no serializer attributes), arrays and
    /// lists as fresh copies, [Serializable] classes member by member. References into the cloned tree
    /// are remapped to the clones; delegates, dictionaries and other unserializable values keep what
    /// the clone's constructor gave them.
    /// </summary>
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = NewInstance(original.GetType()) as Object;
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    EngineHost.SendMessage(copy, "Awake");
                    EngineHost.SendMessage(copy, "OnEnable");
                }
                return copy;
            }

            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneTree(srcGo, map, pairs);
            foreach (var p in pairs)
            {
                if (p.Key is Transform t) ((Transform)p.Value).CopyLocalFrom(t);
                else
                {
                    CopyFields(p.Key, p.Value, map, 0);
                    if (p.Key is Behaviour b) ((Behaviour)p.Value).mEnabled = b.mEnabled;
                }
            }
            root.name = srcGo.name + "(Clone)";

            var rt = root.transform;
            if (parent != null)
            {
                rt.mParent = parent;
                parent.mChildren.Add(rt);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent == null || worldStays)
            {
                rt.position = srcGo.transform.position;
                rt.rotation = srcGo.transform.rotation;
            }

            EngineHost.RegisterClone(root, parent != null && !parent.gameObject.mIsAsset ? parent.gameObject.mScene : null);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, false);
            go.mActiveSelf = src.mActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            foreach (var c in src.mComponents)
            {
                if (c.mDestroyed) continue;
                Component copy;
                if (c is RectTransform) copy = go.AddComponent(typeof(RectTransform));
                else if (c is Transform) copy = go.transform;
                else
                {
                    copy = (Component)NewInstance(c.GetType());
                    go.AttachComponent(copy);
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in src.transform.mChildren)
            {
                var cc = CloneTree(child.gameObject, map, pairs).transform;
                cc.mParent = go.transform;
                go.transform.mChildren.Add(cc);
            }
            return go;
        }

        /// <summary>Runs the parameterless constructor, else one taking only ints (given 1s), else none.</summary>
        internal static object NewInstance(Type type)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (type.GetConstructor(flags, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(type, true);
            foreach (var ctor in type.GetConstructors(flags))
            {
                var ps = ctor.GetParameters();
                if (ps.Length > 0 && Array.TrueForAll(ps, p => p.ParameterType == typeof(int))) return ctor.Invoke(Array.ConvertAll(ps, p => (object)1));
            }
            var o = RuntimeHelpers.GetUninitializedObject(type);
            (o as Object)?.Adopt();
            return o;
        }

        static bool IsStop(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (var t = src.GetType(); !IsStop(t); t = t.BaseType)
            {
                bool ownType = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!ownType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (TryCopyValue(f.GetValue(src), map, depth, out var value)) f.SetValue(dst, value);
                }
            }
        }

        static bool TryCopyValue(object v, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            // Null is kept as null, while Unity's serializer gives a clone an empty array or list,
            // or a fresh instance of a [Serializable] class, where the original field held null.
            if (v == null || v is string) return true;
            if (v is Object o)
            {
                if (map.TryGetValue(o, out var mapped)) result = mapped;
                return true;
            }
            if (v is Delegate) return false;
            var type = v.GetType();
            // Any struct is copied whole, including one not marked [Serializable], which Unity's
            // serializer would not copy and would leave at its default in the clone.
            if (type.IsValueType) return true;
            if (depth > 8) return false;
            var element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            if (element != null && typeof(Delegate).IsAssignableFrom(element)) return false;
            if (v is Array array && array.Rank == 1)
            {
                var copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopyValue(array.GetValue(i), map, depth + 1, out var e)) copy.SetValue(e, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v)
                {
                    if (TryCopyValue(item, map, depth + 1, out var e)) list.Add(e);
                }
                result = list;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                var copy = NewInstance(type);
                CopyFields(v, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }
    }
}
