/*
 * Holds plot references set in the inspector: the container and placeholder slots, a plot preset,
 * and the bud-collect, smoke and water-drop effects.
 */
using System;
using MelleVel.Game.Elements;
using ModestTree;
using UnityEngine;

namespace MelleVel.Scenes.Game
{
    [Serializable]
    public class GameScenePlotSettings
    {
        public GameObject PlotsContainer;
        public GameObject[] PlotsPlaceHolders;
        public PlotComponent PlotPreset;
        public AnimationClip BudCollectAnimation;
        public ParticleSystem BudSmokeParticle;
        public GameObject WaterDropAnimationPrefab;
    }
}
