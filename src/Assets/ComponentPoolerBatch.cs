using MelleVel.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace MelleVel.Assets
{
    /// <summary>
    ///     Represents a batch of pooled component operations, allowing them to be activated together. This supports efficient updates by minimizing the number of activation and deactivation calls.
    /// </summary>
    public class ComponentPoolerBatch : IDisposable
    {
        /// <summary>
        /// The owning pooler is kept so Dispose can read its active-on-create setting at the moment
        /// of disposal.
        /// </summary>
        protected ComponentPooler Pooler;
        /// <summary>
        ///     Collection of components provided within this batch.
        /// </summary>
        public List<Component> ProvidedComponents;

        public ComponentPoolerBatch(ComponentPooler Pooler)
        {
            this.Pooler = Pooler;
            ProvidedComponents = new List<Component>();
        }

        /// <summary>
        ///     Adds a component to the batch for later activation.
        /// </summary>
        public void Add(Component Component)
        {
            ProvidedComponents.Add(Component);
        }

        /// <summary>
        ///     Disposes the batch, setting all added components to the pooler's active-on-create state.
        /// </summary>
        public void Dispose()
        {
            // Every component collected while the batch was open gets the same final active state
            // in one pass.
            ProvidedComponents.ForEach(e =>
            {
                if (Pooler.OverrideSetActiveOnCreate.HasValue)
                {
                    e.SetActiveOptimized(Pooler.OverrideSetActiveOnCreate.Value);
                }
                else
                {
                    e.SetActiveOptimized(true);
                }
            });
            // Clearing lets the same batch instance be reused by the next Batch() call.
            ProvidedComponents.Clear();
        }
    }
}
