/*
 * Registers a serializable list of grow goal slot states under a named list definition; it adds no
 * behavior of its own.
 */
using Newtonsoft.Json;
using MelleVel.Collections;
using MelleVel.GrowGoal;
using UnityEngine;
using MelleVel.Utils;
using MelleVel.Utils.Attributes;

namespace MelleVel.State.Elements
{
    [ListDefination("GrowGoalSlotCollection", typeof(GrowGoalSlotState))]
    public class GrowGoalSlotCollection : BaseListCollection<GrowGoalSlotState>
    {
    }
}
