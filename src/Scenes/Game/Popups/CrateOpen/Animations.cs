/*
 * Caches the Animator hash of the name "CrateOpen" for reuse.
 */
namespace MelleVel.Scenes.Game.Popups.CrateOpen
{
    using UnityEngine;

    public class Animations
    {
        public static int CrateOpen = Animator.StringToHash("CrateOpen");
    }
}
