/*
 * Base component for a skin's background. It holds the harvest vehicle reference that the
 * decoration code replaces when the ride changes.
 */
using UnityEngine;
using MelleVel.Extensions;
using MelleVel.Location;
using Zenject;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Elements;
using MelleVel.Scenes.Game.Elements.Harvest;

namespace MelleVel.Scenes.Game.Elements
{
    public class GameBackground : MonoBehaviour
    {
        public HarvestVehicle Vehicle;
    }
}
