using MelleVel.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
namespace MelleVel.Assets
{
    /// <summary>
    ///     Manages an object pool for components, facilitating efficient reuse rather than constant creation and destruction.
    /// </summary>
    public class ComponentPooler : MonoBehaviour
    {
        /// <summary>
        ///     The currently active batch for deferred object activation.
        /// </summary>
        protected ComponentPoolerBatch ActiveBatch;

        /// <summary>
        ///     List of parameters used to configure the pooling behavior for different component types.
        /// </summary>
        protected List<IComponentPoolerParameter> Parameters;

        /// <summary>
        ///     List of containers where pooled objects are held.
        /// </summary>
        protected List<Transform> Containers;

        /// <summary>
        ///     DiContainer for Dependency Injection across different objects.
        /// </summary>
        protected DiContainer DiContainer;

        /// <summary>
        ///     Enumerates the ways in which elements can be ordered within their container.
        /// </summary>
        public enum ElementOrders
        {
            Ascending,
            Descending,
            None,
        }

        /// <summary>
        ///     Method to inject DiContainer.
        /// </summary>
        [Inject]
        public void Construct(DiContainer diContainer)
        {
            DiContainer = diContainer;
        }

        /// <summary>
        ///     Property to control whether newly created objects are active by default.
        /// </summary>
        public bool? OverrideSetActiveOnCreate { get; protected set; }

        /// <summary>
        ///     Method to set the default active state of objects created by this pooler.
        /// </summary>
        public ComponentPooler SetActiveOnCreate(bool OverrideSetActiveOnCreate)
        {
            this.OverrideSetActiveOnCreate = OverrideSetActiveOnCreate;
            return this;
        }

        /// <summary>
        ///     Gets or sets the order in which elements are placed in their container.
        /// </summary>
        public ElementOrders ElementOrder { get; set; }

        /// <summary>
        ///     Initializes the pooler with given containers and component parameters.
        /// </summary>
        private void Init(List<Transform> Containers, List<IComponentPoolerParameter> Parameters)
        {
            this.Containers = Containers;
            this.Parameters = Parameters;
            Parameters.ForEach(Parameter =>
            {
                // Only the shortfall is generated: with PredictedCount 5 and 2 prefabs, 3 objects
                // are made, and a negative difference becomes 0. All new objects go under the
                // first container.
                int GenerateCount = Math.Max(0, Parameter.PredictedCount - Parameter.PrefabsCount);
                for (int i = 0; i < GenerateCount; i++)
                {
                    Parameter.GenerateObject(DiContainer, Containers[0]);
                }
            });
            // Sweep then collects the freshly generated children into the queues, so they start
            // inactive and ready to be handed out.
            Sweep();
        }

        /// <summary>
        ///     Cleans up and returns all objects to their pool, resetting state.
        /// </summary>
        public void Sweep()
        {
            // Components waiting in a batch are dropped here, because Sweep is about to deactivate
            // and re-queue them. A later Dispose must not reactivate them.
            if (ActiveBatch != null)
                ActiveBatch.ProvidedComponents.Clear();
            // Each parameter clears its queue and rebuilds it from the container children, so
            // objects that were never Put back are reclaimed as well.
            Parameters.ForEach(Parameter =>
            {
                Parameter.Sweep(Containers);
            });
        }

        /// <summary>
        ///     Generic object factory method to retrieve an object of a specified type.
        /// </summary>
        public TComponent CreateObject<TComponent>(Action<TComponent> InitializeCallBack = null)
            where TComponent : Component
        {
            return CreateObject(Containers[0], (TComponent Item) =>
            {
                InitializeCallBack.Trigger(Item);
            });
        }

        /// <summary>
        /// Adapts a single-argument callback to the stateful overload, passing false as an unused
        /// state.
        /// </summary>
        public TComponent CreateObject<TComponent>(Transform Container, Action<TComponent> InitializeCallBack = null)
            where TComponent : Component
        {
            return CreateObject(Container, (TComponent Item, bool _) =>
            {
                InitializeCallBack.Trigger(Item);
            }, false);
        }

        /// <summary>
        /// Uses the first container when the caller does not name one.
        /// </summary>
        public TComponent CreateObject<TComponent, TState>(Action<TComponent, TState> InitializeCallBack, TState State)
            where TComponent : Component
        {
            return CreateObject(Containers[0], InitializeCallBack, State);
        }

        public TComponent CreateObject<TComponent, TState>(Transform Container, Action<TComponent, TState> InitializeCallBack, TState State)
            where TComponent : Component
        {
            // The first parameter whose component type is assignable to TComponent wins.
            // Registration order therefore matters when several parameters match one requested
            // type.
            var Parameter = Parameters.FirstOrDefault(Parameter => Parameter.TypeSupported(typeof(TComponent)));
            var NewInstance = Parameter.CreateObject<TComponent>(DiContainer, Container);
            if (NewInstance == null)
                return null;
            // Sibling order only changes for Ascending or Descending. None keeps the position the
            // object already had among its siblings.
            if (ElementOrder == ElementOrders.Ascending)
            {
                NewInstance.transform.SetAsLastSibling();
            }
            else if (ElementOrder == ElementOrders.Descending)
            {
                NewInstance.transform.SetAsFirstSibling();
            }
            // Outside a batch, activation happens immediately. Inside a batch it is deferred until
            // the batch is disposed, which avoids a burst of separate activation calls.
            if (ActiveBatch == null)
            {
                if (OverrideSetActiveOnCreate.HasValue)
                {
                    NewInstance.SetActiveOptimized(OverrideSetActiveOnCreate.Value);
                }
                else
                {
                    NewInstance.SetActiveOptimized(true);
                }
            }
            else
            {
                ActiveBatch.Add(NewInstance);
            }
            // The callback runs after activation or batching, so the object may still be inactive
            // at this point when a batch is open.
            InitializeCallBack.Trigger(NewInstance, State);
            return NewInstance;
        }

        /// <summary>
        ///     Puts an object back into the pool, deactivating it.
        /// </summary>
        public void Put<TComponent>(TComponent Object)
            where TComponent : Component
        {
            // The object is deactivated even when no parameter accepts its type. In that case it
            // is hidden but not queued.
            Object.SetActiveOptimized(false);
            var ComponentParameter = Parameters.FirstOrDefault(x => x.TypeSupported(typeof(TComponent)));
            if (ComponentParameter == null)
                return;
            ComponentParameter.Enqueue(Object);
        }

        /// <summary>
        ///     Creates a pooler on the first container for the given prefabs.
        /// </summary>
        public static ComponentPooler Create<TPoolerType>(DiContainer DiContainer, Transform Container, TPoolerType Prefab, int DefaultCount = 0)
            where TPoolerType : Component
        {
            return Create(DiContainer, new List<Transform>() { Container }, new TPoolerType[] { Prefab }, DefaultCount);
        }

        /// <summary>
        /// Wraps the single prefab in an array so that every prefab overload ends in the same
        /// builder.
        /// </summary>
        public static ComponentPooler Create<TPoolerType>(DiContainer DiContainer, List<Transform> Containers, TPoolerType Prefab, int DefaultCount)
            where TPoolerType : Component
        {
            return Create(DiContainer, Containers, new TPoolerType[] { Prefab }, DefaultCount);
        }

        public static ComponentPooler Create<TPoolerType>(DiContainer DiContainer, Transform Container, TPoolerType[] Prefabs, int DefaultCount)
            where TPoolerType : Component
        {
            return Create(DiContainer, new List<Transform>() { Container }, Prefabs, DefaultCount);
        }

        /// <summary>
        /// One parameter is built for the prefab type, with DefaultCount used as the predicted pool
        /// size.
        /// </summary>
        public static ComponentPooler Create<TPoolerType>(DiContainer DiContainer, List<Transform> Containers, TPoolerType[] Prefabs, int DefaultCount)
            where TPoolerType : Component
        {
            var Parameter = new ComponentPoolerParameter<TPoolerType>(DefaultCount, Prefabs);
            var Parameters = new List<IComponentPoolerParameter>() { Parameter };
            return Create(DiContainer, Parameters, Containers);
        }

        /// <summary>
        /// The pooler component is added to the first container's GameObject, so Containers must
        /// hold at least one entry. Injection runs before Init uses DiContainer.
        /// </summary>
        public static ComponentPooler Create(DiContainer DiContainer, List<IComponentPoolerParameter> Parameters, List<Transform> Containers)
        {
            var Container = Containers.FirstOrDefault();
            var PoolerInstance = DiContainer.InstantiateComponent<ComponentPooler>(Container.gameObject);
            PoolerInstance.Init(Containers, Parameters);
            return PoolerInstance;
        }

        /// <summary>
        ///     Method to start a new batch operation where multiple object pulls are grouped.
        /// </summary>
        public IDisposable Batch()
        {
            // One batch object is reused across calls. Sweep then returns everything to the pool,
            // so each batch starts from an empty set of live objects.
            if (ActiveBatch == null)
                ActiveBatch = new ComponentPoolerBatch(this);
            Sweep();
            return ActiveBatch;
        }
    }
}
