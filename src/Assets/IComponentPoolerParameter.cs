using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace MelleVel.Assets
{
    /// <summary>
    /// Contract for one pool of Component instances. Both creation methods receive the Zenject
    /// DiContainer and target Transform from the caller rather than holding them.
    /// </summary>
    public interface IComponentPoolerParameter
    {
        Type ComponentType { get; }
        Int32 PredictedCount { get; }
        Int32 PrefabsCount { get; }
        Component AnyRandomPrefab { get; }
        void Sweep(List<Transform> Containers);
        bool TypeSupported(Type Type);

        /// <summary>
        /// Will Generate a new Object instance with the Prefab
        /// </summary>
        Component GenerateObject(DiContainer DiContainer, Transform Container);

        /// <summary>
        /// Will Generate a new Object instance with the Prefab
        /// </summary>
        TComponent CreateObject<TComponent>(DiContainer DiContainer, Transform Container) where TComponent : Component;

        /// <summary>
        /// Generic over Component, so a caller can return a pooled element without casting to
        /// ComponentType.
        /// </summary>
        void Enqueue<TComponent>(TComponent Element) where TComponent : Component;
    }
}
