namespace MelleVel.Scenes.Game.News
{
    /// <summary>
    /// The platform is fixed in code; it does not detect the device.
    /// </summary>
    public static class NewsPlatformInstance
    {
        public static NewsPlatform CurrentPlatform { get { return NewsPlatform.Android; } }
    }
}
