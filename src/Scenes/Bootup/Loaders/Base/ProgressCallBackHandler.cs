namespace MelleVel.Scenes.Bootup.Loaders.Base
{
    /// <summary>
    ///     Callback that notifies the traker of the loading progress.
    /// </summary>
    public delegate void ProgressCallBackHandler(BaseLoader Loader, float Progress);
}
