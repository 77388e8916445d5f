/*
 * Typed list of BoostState entries; all behavior comes from BaseListCollection.
 */
using Newtonsoft.Json;
using MelleVel.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace MelleVel.State.Elements
{
    public class BoostStateCollection : BaseListCollection<BoostState>
    {
    }
}
