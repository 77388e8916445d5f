using MelleVel.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace MelleVel.Assets
{
    /// <summary>
    ///     Manages a pool of GameObjects for efficient reuse, reducing the need for constant instantiation and destruction.
    /// </summary>
    public class PoolManager : MonoBehaviour
    {
        /// <summary>
        ///     Configures the pool with a specific object to use for instantiation, and maximum pool size.
        /// </summary>
        public PoolManager Set(GameObject presetObject, int maxPoolSize, Transform container)
        {
            // ExtendPool is reset here, so SetExtendPool must be called after Set.
            Preset = presetObject;
            MaxPoolSize = maxPoolSize;
            Container = container;
            ExtendPool = false;
            return this;
        }

        protected Transform Container;
        protected GameObject Preset;
        protected int MaxPoolSize;
        protected bool ExtendPool;
        protected ItemCreateCallBack EachItemCallBack;

        /// <summary>
        ///     Allows the pool to grow beyond its initial size if there is a demand.
        /// </summary>
        public PoolManager SetExtendPool(bool v)
        {
            ExtendPool = v;
            return this;
        }

        /// <summary>
        ///     Sets a callback method to be called whenever a new item is created for the pool.
        /// </summary>
        public PoolManager SetEachCallBack(ItemCreateCallBack v)
        {
            EachItemCallBack = v;
            return this;
        }

        /// <summary>
        ///     Collection of the pooled GameObjects available for reuse.
        /// </summary>
        public Queue<GameObject> PoolCollection;

        /// <summary>
        ///     Instantiates objects for the pool up to the maximum pool size.
        /// </summary>
        public void GenerateObjects()
        {
            PoolCollection = new Queue<GameObject>();
            // Indices start at 0 and names use index plus 1, so five objects are named Preset1 to
            // Preset5.
            for (int i = 0; i < MaxPoolSize; i++)
            {
                GenerateObject(i, true);
            }
        }

        /// <summary>
        ///     Pulls an object from the pool if available, or extends the pool if allowed.
        /// </summary>
        public GameObject Pull()
        {
            if (PoolCollection.Count > 0)
                return PoolCollection.Dequeue();
            // Growth is enabled by ExtendPool. Each extra object raises MaxPoolSize and is
            // returned directly rather than queued.
            if (ExtendPool)
            {
                MaxPoolSize++;
                // Using the new MaxPoolSize as the index means the seventh object of a pool of 5
                // (MaxPoolSize now 6) is named Preset7, skipping Preset6.
                return GenerateObject(MaxPoolSize, false);
            }
            return null;
        }

        /// <summary>
        ///     Returns an object back to the pool for reuse.
        /// </summary>
        public void Put(GameObject Object)
        {
            // There is no duplicate check and no size limit, so putting the same object twice
            // queues it twice.
            PoolCollection.Enqueue(Object);
        }

        /// <summary>
        ///     Internal method to instantiate a new pooled item and optionally add it to the pool immediately.
        /// </summary>
        protected GameObject GenerateObject(int ObjectIndex, bool addToPool)
        {
            // The last argument keeps the prefab's local transform values under Container instead
            // of preserving its world position.
            var instanceObject = UnityEngine.Object.Instantiate(Preset, Container, false);
            instanceObject.gameObject.name = Preset.gameObject.name + (ObjectIndex + 1).ToString();
            if (addToPool)
                PoolCollection.Enqueue(instanceObject);
            if (EachItemCallBack != null)
                EachItemCallBack(instanceObject);
            return instanceObject;
        }
    }
}
