/*
 * Contract for objects that take input. Interact receives every pointer phase with the current
 * interface mode, and Clicked receives a click. DisableUIWhenClicked is read-only.
 */
using MelleVel.Common;
using MelleVel.Common.Interfaces;
using MelleVel.Scenes.Game;
using UnityEngine;

namespace MelleVel.Common.Interfaces
{
    /// <summary>
    /// Object can be interacted with
    /// </summary>
    public interface IInteractable
    {
        bool DisableUIWhenClicked { get; }
        void Interact(InputStates inputState, GameInterfaceType gameplayMode);
        void Clicked(GameInterfaceType gameplayMode);
    }
}
