/*
 * Callback raised when restoring progress is cancelled; the flag says whether to load the default
 * state.
 */
namespace MelleVel.Scenes.Bootup.Popups
{
    public delegate void RestoreProgressCancelCallBack(bool loadDefaultState);
}
