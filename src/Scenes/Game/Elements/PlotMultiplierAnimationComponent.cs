/*
 * Spawns a one-shot plot multiplier animation from a Resources prefab at a given world position;
 * each spawned instance destroys its own game object once OnAnimationComplete is called on it.
 */
namespace MelleVel.Scenes.Game.Elements
{
    using UnityEngine;

    public class PlotMultiplierAnimationComponent : MonoBehaviour
    {
        public static void Show(Vector3 Position)
        {
            var animationComponent = (GameObject)Instantiate(Resources.Load("Prefabs/Elements/[Preset] Plot Multiplier Animation"));
            animationComponent.transform.position = Position;
        }

        /// <summary>
        /// Nothing in this class calls this; it destroys the whole game object, not just this
        /// component.
        /// </summary>
        public void OnAnimationComplete()
        {
            Destroy(gameObject);
        }
    }
}
