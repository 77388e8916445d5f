namespace MelleVel.Scenes.Bootup.Loaders.Base
{
    /// <summary>
    ///     Callback when the custom loading process is complete.
    /// </summary>
    public delegate void CompleteCallBackHandler(BaseLoader Loader);
}
