using System.Collections.Generic;
using UnityEngine;

namespace MelleVel.Assets
{
    /// <summary>
    ///     Manages a pool of components for reuse, primarily to optimize performance by reducing instantiation and garbage collection.
    /// </summary>
    public class ComponentPoolManager : MonoBehaviour
    {
        /// <summary>
        ///     The collection of pooled <see cref="Behaviour"/> objects available for reuse.
        /// </summary>
        public Queue<Behaviour> PoolCollection
        {
            get
            {
                // The queue is created lazily on first access, so it works without any
                // initialisation step.
                if (mPoolCollection == null)
                {
                    mPoolCollection = new Queue<Behaviour>();
                }
                return mPoolCollection;
            }
        }

        // Backing field for the pool collection.
        protected Queue<Behaviour> mPoolCollection;

        /// <summary>
        ///     Disables a behaviour and adds it to the pool for future use.
        /// </summary>
        /// <param name="source">The <see cref="Behaviour"/> to pool.</param>
        public void Put(Behaviour source)
        {
            // Pooled behaviours are only disabled, not deactivated; their GameObject stays active.
            source.enabled = false;
            PoolCollection.Enqueue(source);
        }

        /// <summary>
        ///     Retrieves and re-enables a behaviour from the pool if available.
        /// </summary>
        /// <typeparam name="T">The type of behaviour to retrieve.</typeparam>
        /// <returns>The re-enabled behaviour of type T or null if none available.</returns>
        public T Pull<T>()
            where T : Behaviour
        {
            if (PoolCollection.Count > 0)
            {
                // The cast yields null when the dequeued item is not a T, and setting enabled on
                // it would then throw. Callers should pull the same type they put.
                T item = PoolCollection.Dequeue() as T;
                item.enabled = true;
                return item;
            }
            return null;
        }
    }
}
