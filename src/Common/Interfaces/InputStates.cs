/*
 * Pointer phases passed to IInteractable.Interact: Move 0, Down 1 and Up 2.
 */
namespace MelleVel.Common.Interfaces
{
    public enum InputStates
    {
        Move,
        Down,
        Up,
    }
}
