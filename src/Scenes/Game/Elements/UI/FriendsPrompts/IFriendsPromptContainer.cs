/*
 * Callbacks that let a friends prompt refresh or hide its container, and disable then restore its
 * controls.
 */
namespace MelleVel.Scenes.Game.Elements.UI.FriendsPrompts
{
    public interface IFriendsPromptContainer
    {
        void ContainerRefresh();
        void ContainerHide();
        void ContainerDisableControls();
        void ContainerRestoreControls();
    }
}
