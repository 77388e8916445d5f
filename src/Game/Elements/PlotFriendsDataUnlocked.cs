/*
 * Serializable pair of a container object and a text label that shows a friends count.
 */
using System;
using TMPro;
using UnityEngine;

namespace MelleVel.Game.Elements
{
    [Serializable]
    public class PlotFriendsDataUnlocked
    {
        public GameObject Container;

        public TextMeshPro FriendsCount;
    }
}
