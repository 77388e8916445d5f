// Stand-in for UnityEngine (engine runtime): GameObject, the node of the object tree that holds components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        internal bool mIsAsset;          // prefab registered as an asset: not in a scene, no messages
        internal SceneData mScene;
        internal Transform mTransform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            mTransform = new Transform();
            AttachComponent(mTransform);
            if (register) EngineHost.RegisterGameObject(this);
        }

        public Transform transform { get { return mTransform; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is accepted and stored. Unity only allows layers in the range 0 to 31 and
        /// reports an error for others.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag. Unity throws when a tag is assigned that is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (mIsAsset || mDestroyed || !mActiveSelf) return false;
                var p = mTransform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        internal bool ActiveIgnoringAsset
        {
            get { return !mDestroyed && mActiveSelf && (mTransform.parent == null || mTransform.parent.gameObject.ActiveIgnoringAsset); }
        }

        public Scene scene { get { return new Scene(mScene); } }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            bool before = activeInHierarchy;
            mActiveSelf = value;
            if (before != activeInHierarchy) EngineHost.HierarchyActiveChanged(this);
        }

        internal void AttachComponent(Component c)
        {
            c.mGameObject = this;
            mComponents.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return mTransform;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt != null && rt != componentType && GetComponent(rt) == null) AddComponent(rt);
                }
            }
            if (componentType == typeof(RectTransform))
            {
                if (mTransform is RectTransform) return mTransform;
                var rt = new RectTransform();
                rt.mGameObject = this;
                mTransform.ReplaceWith(rt);
                mComponents[mComponents.IndexOf(mTransform)] = rt;
                mTransform = rt;
                return rt;
            }
            if (componentType.IsAbstract) throw new ArgumentException("Cannot add an abstract component " + componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            if (!mIsAsset) EngineHost.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in mComponents)
            {
                if (!c.mDestroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() { return Collect<T>(new[] { this }); }

        public Component[] GetComponents(Type type) { return Collect(new[] { this }, type).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return Collect(Descendants(includeInactive), type).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(Descendants(includeInactive)); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Collect(Descendants(includeInactive), type).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)Collect(Ancestors(includeInactive), typeof(T)).FirstOrDefault();
        }

        public Component GetComponentInParent(Type type) { return Collect(Ancestors(false), type).FirstOrDefault(); }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive) { return Collect<T>(Ancestors(includeInactive)); }

        // This object then its subtree, depth first in sibling order.
        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !ActiveIgnoringAsset) yield break;
            yield return this;
            foreach (var child in mTransform.mChildren.ToArray())
            {
                foreach (var go in child.gameObject.Descendants(includeInactive)) yield return go;
            }
        }

        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = mTransform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.ActiveIgnoringAsset) yield return t.gameObject;
            }
        }

        static T[] Collect<T>(IEnumerable<GameObject> objects) { return Collect(objects, typeof(T)).Cast<T>().ToArray(); }

        static IEnumerable<Component> Collect(IEnumerable<GameObject> objects, Type type)
        {
            foreach (var go in objects)
            {
                foreach (var c in go.mComponents.ToArray())
                {
                    if (!c.mDestroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        /// <summary>Active objects only. A leading '/' anchors the path at a root object.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in EngineHost.LiveGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!rooted || t.parent == null)) return go;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // No meshes are drawn here: a named, empty object stands for the primitive.
            return new GameObject(type.ToString());
        }

    }
}
