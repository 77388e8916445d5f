using MelleVel.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace MelleVel.Assets
{
    /// <summary>
    ///     Defines the parameters for a specific component type pooling, including initial counts and prefabs for instantiation.
    /// </summary>
    public class ComponentPoolerParameter<TComponent> : IComponentPoolerParameter
        where TComponent : Component
    {
        protected Queue<TComponent> PoolCollection;
        /// <summary>
        /// PredictedCount is the target pool size used by the pooler at Init; Prefabs supplies the
        /// random templates for new instances.
        /// </summary>
        public ComponentPoolerParameter(int PredictedCount = 1, params TComponent[] Prefabs)
        {
            this.PredictedCount = PredictedCount;
            this.Prefabs = Prefabs;
            ComponentType = typeof(TComponent);
            PoolCollection = new Queue<TComponent>();
        }

        /// <summary>
        ///     Gets the type of component being managed by this parameter.
        /// </summary>
        public Type ComponentType { get; protected set; }

        /// <summary>
        ///     Gets the predicted count of instances to maintain in the pool.
        /// </summary>
        public int PredictedCount { get; protected set; }

        /// <summary>
        ///     Gets the array of prefabs used for instantiating new components.
        /// </summary>
        public TComponent[] Prefabs { get; protected set; }

        /// <summary>
        ///     Gets the total number of prefabs available.
        /// </summary>
        public int PrefabsCount { get { return Prefabs.Length; } }

        /// <summary>
        ///     Gets a random prefab from the available prefabs.
        /// </summary>
        public Component AnyRandomPrefab { get { return Prefabs.Random(); } }

        /// <summary>
        /// The queue is rebuilt from scratch. Every TComponent found under the containers,
        /// including inactive ones, is deactivated and queued again.
        /// </summary>
        public void Sweep(List<Transform> Containers)
        {
            PoolCollection.Clear();
            Containers.ForEach(Container =>
            {
                if (Container.gameObject == null)
                    return;
                Container.GetComponentsInChildren<TComponent>(true).ToList().ForEach(Item =>
                {
                    // When TComponent is Transform, the containers themselves would also match, so
                    // they are excluded to avoid pooling the containers.
                    if (Item is Transform)
                    {
                        if (Item == Container)
                            return;
                        if (Containers.Contains(Item as Transform))
                            return;
                    }
                    Item.SetActiveOptimized(false);
                    PoolCollection.Enqueue(Item);
                });
            });
        }

        public bool TypeSupported(Type Type)
        {
            // This is true when the requested type is TComponent or one of its base types. A
            // derived type requested from a base-type parameter does not match.
            return Type.IsAssignableFrom(ComponentType);
        }

        public TExportComponent CreateObject<TExportComponent>(Zenject.DiContainer DiContainer, Transform Container)
            where TExportComponent : Component
        {
            // Reuses a queued instance when one exists and creates a new one only when the queue
            // is empty.
            TExportComponent Instance = default;
            if (PoolCollection.Count > 0)
            {
                Instance = PoolCollection.Dequeue() as TExportComponent;
                if (Container != Instance.transform.parent)
                {
                    Instance.transform.SetParent(Container);
                }
            }
            else
            {
                Instance = GenerateObject(DiContainer, Container) as TExportComponent;
            }
            // Always handed out inactive, so the caller decides when the object becomes visible.
            Instance.SetActiveOptimized(false);
            return Instance;
        }

        public Component GenerateObject(Zenject.DiContainer DiContainer, Transform Container)
        {
            // Created through Zenject so that injected fields on the prefab are filled in. One of
            // the prefabs is chosen at random.
            return DiContainer.InstantiatePrefabForComponent<TComponent>(Prefabs.Random(), Container);
        }

        public void Enqueue<TImportComponent>(TImportComponent Element)
            where TImportComponent : Component
        {
            PoolCollection.Enqueue(Element as TComponent);
        }
    }
}
