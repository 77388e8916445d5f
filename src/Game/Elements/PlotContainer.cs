/*
 * Unity component that tags a game object with an integer plot index.
 */
namespace MelleVel.Game.Elements
{
    using UnityEngine;

    public class PlotContainer : MonoBehaviour
    {
        public int PlotIndex;
    }
}
