/*
 * Tracks a boost linked to one decoration item by adding a serialized item ID to the base boost
 * state; SetItemID returns the same instance for chaining.
 */
using MelleVel.State;
using MelleVel.State.Elements;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.ItemDecoration.State
{
    public class ItemDecorationBoostState : BoostState
    {
        public ItemDecorationBoostState(BoostTypes pBoostType, MelleVel.Settings.Elements.Booster pBooster) : base(pBoostType, pBooster) { }

        [JsonProperty("itemID")]
        public string ItemID { get; set; }

        public ItemDecorationBoostState SetItemID(string itemID)
        {
            ItemID = itemID;
            return this;
        }
    }
}
