// Stand-in for Zenject (dependency injection): [Inject], bindings and the DiContainer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// Unlike Zenject's [Inject], this attribute has no Id, Optional or Source settings, so every
    /// marked member must resolve or injection throws.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class InjectAttribute : Attribute { }

    public class ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        /// <summary>
        /// Zenject records the scope here; this stub ignores it, since each binding already holds
        /// one fixed instance.
        /// </summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder AsSingle() => this;
    }

    public class FromBinder
    {
        internal DiContainer Container;
        internal Type[] Contracts;

        // Binds every contract type of this binder to the given instance.
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance)
        {
            foreach (var t in Contracts)
            {
                if (instance != null && !t.IsInstanceOfType(instance))
                    throw new InvalidOperationException($"Zenject: {instance.GetType()} is not a {t}");
                Container.AddBinding(t, instance);
            }
            return new ScopeConcreteIdArgConditionCopyNonLazyBinder();
        }
    }

    public class FromBinderGeneric<TContract> : FromBinder
    {
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance) => base.FromInstance(instance);
    }

    public class DiContainer
    {
        readonly Dictionary<Type, List<object>> mBindings = new Dictionary<Type, List<object>>();
        // Objects injected at least once (any container); contexts skip these when sweeping a tree.
        static readonly ConditionalWeakTable<object, object> sInjected = new ConditionalWeakTable<object, object>();

        public DiContainer ParentContainer { get; }

        public DiContainer(DiContainer parent = null) { ParentContainer = parent; }

        internal void AddBinding(Type contract, object instance)
        {
            if (!mBindings.TryGetValue(contract, out var list)) mBindings[contract] = list = new List<object>();
            list.Add(instance);
        }

        public FromBinderGeneric<TContract> Bind<TContract>() =>
            new FromBinderGeneric<TContract> { Container = this, Contracts = new[] { typeof(TContract) } };

        public FromBinder Bind(params Type[] contracts) => new FromBinder { Container = this, Contracts = contracts };

        // Own bindings first, then the parent's; a DiContainer parameter gets the asking container.
        public bool TryResolve(Type contract, out object value)
        {
            if (contract == typeof(DiContainer)) { value = this; return true; }
            for (var c = this; c != null; c = c.ParentContainer)
            {
                if (c.mBindings.TryGetValue(contract, out var list))
                {
                    if (list.Count > 1) throw new InvalidOperationException($"Zenject: {list.Count} bindings match {contract}");
                    value = list[0];
                    return true;
                }
            }
            value = null;
            return false;
        }

        public object TryResolve(Type contract) => TryResolve(contract, out var v) ? v : null;
        public T TryResolve<T>() where T : class => (T)TryResolve(typeof(T));

        public object Resolve(Type contract)
        {
            if (TryResolve(contract, out var v)) return v;
            // Failures throw InvalidOperationException throughout this stub, where Zenject throws
            // its own ZenjectException.
            throw new InvalidOperationException($"Zenject: unable to resolve {contract}");
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        // [Inject] members per type, base classes first; a virtual method is kept once (called virtually).
        sealed class Plan { public FieldInfo[] Fields; public PropertyInfo[] Properties; public MethodInfo[] Methods; }
        static readonly ConcurrentDictionary<Type, Plan> sPlans = new ConcurrentDictionary<Type, Plan>();

        static Plan PlanFor(Type type) => sPlans.GetOrAdd(type, t =>
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var chain = new List<Type>();
            for (; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            bool marked(MemberInfo m) => m.IsDefined(typeof(InjectAttribute), false);
            return new Plan
            {
                Fields = chain.SelectMany(c => c.GetFields(all)).Where(marked).ToArray(),
                Properties = chain.SelectMany(c => c.GetProperties(all)).Where(marked).ToArray(),
                Methods = chain.SelectMany(c => c.GetMethods(all)).Where(marked).GroupBy(m => m.GetBaseDefinition()).Select(g => g.First()).ToArray(),
            };
        });

        // Fills [Inject] fields and properties, then calls [Inject] methods with resolved arguments.
        public void Inject(object target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            sInjected.AddOrUpdate(target, null);
            var plan = PlanFor(target.GetType());
            foreach (var f in plan.Fields) f.SetValue(target, ResolveFor(f.FieldType, target, f.Name));
            foreach (var p in plan.Properties) p.GetSetMethod(true).Invoke(target, new[] { ResolveFor(p.PropertyType, target, p.Name) });
            foreach (var m in plan.Methods)
            {
                var args = m.GetParameters().Select(p => ResolveFor(p.ParameterType, target, m.Name)).ToArray();
                try { m.Invoke(target, args); }
                catch (TargetInvocationException e) { Rethrow(e); }
            }
        }

        static void Rethrow(TargetInvocationException e) =>
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();

        object ResolveFor(Type contract, object target, string member)
        {
            if (TryResolve(contract, out var v)) return v;
            throw new InvalidOperationException($"Zenject: unable to resolve {contract} for {target.GetType()}.{member}");
        }

        internal static bool WasInjected(object o) => sInjected.TryGetValue(o, out _);

        // Every MonoBehaviour under the object, children before their parent.
        internal static List<MonoBehaviour> MonoBehavioursIn(GameObject go, List<MonoBehaviour> into = null)
        {
            into = into ?? new List<MonoBehaviour>();
            var tr = go.transform;
            for (int i = 0; i < tr.childCount; i++) MonoBehavioursIn(tr.GetChild(i).gameObject, into);
            into.AddRange(go.GetComponents<MonoBehaviour>().Where(m => m != null));
            return into;
        }

        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var m in MonoBehavioursIn(gameObject)) Inject(m);
        }

        internal void InjectGameObjectOnce(GameObject gameObject)
        {
            foreach (var m in MonoBehavioursIn(gameObject)) if (!WasInjected(m)) Inject(m);
        }

        // New T through its widest public constructor with resolved arguments, then injected.
        public T Instantiate<T>() => (T)Instantiate(typeof(T));

        public object Instantiate(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            object o;
            if (ctor == null) o = Activator.CreateInstance(type, true);
            else
            {
                var args = ctor.GetParameters().Select(p => ResolveFor(p.ParameterType, type, ".ctor")).ToArray();
                try { o = ctor.Invoke(args); }
                catch (TargetInvocationException e) { Rethrow(e); throw; }
            }
            Inject(o);
            return o;
        }

        // Like Zenject: AddComponent, then inject. On an inactive object this precedes Awake;
        // on an active one the engine has already run Awake/OnEnable during AddComponent.
        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            var c = gameObject.AddComponent<T>();
            Inject(c);
            return c;
        }

        // Clones the prefab inactive, injects the clone's tree, then activates it if the prefab was active,
        // so [Inject] methods run before Awake.
        public GameObject InstantiatePrefab(Object prefab, Transform parent = null)
        {
            var source = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (source == null) throw new ArgumentException("Zenject: prefab must be a GameObject or Component");
            bool wasActive = source.activeSelf;
            if (wasActive) source.SetActive(false);
            GameObject clone;
            try { clone = parent != null ? Object.Instantiate(source, parent) : Object.Instantiate(source); }
            finally { if (wasActive) source.SetActive(true); }
            InjectGameObject(clone);
            if (wasActive) clone.SetActive(true);
            return clone;
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parent = null)
        {
            var clone = InstantiatePrefab(prefab, parent);
            var c = clone.GetComponent<T>();
            if (c == null) c = clone.GetComponentInChildren<T>(true);
            if (c == null) throw new InvalidOperationException($"Zenject: prefab {prefab.name} has no {typeof(T)}");
            return c;
        }

        public T InstantiatePrefabResourceForComponent<T>(string resourcePath, Transform parent = null)
        {
            var prefab = Resources.Load<GameObject>(resourcePath);
            if (prefab == null) throw new InvalidOperationException($"Zenject: no prefab at resource path '{resourcePath}'");
            return InstantiatePrefabForComponent<T>(prefab, parent);
        }
    }
}
