/*
 * Extends IInteractable with a priority and a flag for skipping other interactables.
 */
namespace MelleVel.Common.Interfaces
{
    public interface IInteractablePriority : IInteractable
    {
        int Priority { get; }
        bool DoesSkipOtherInteractable { get; }
    }
}
