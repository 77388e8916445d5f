/*
 * Target platform for news items; None is last at 3, not the default.
 */
namespace MelleVel.Scenes.Game.News
{
    public enum NewsPlatform
    {
        All,
        Android,
        iOS,
        None
    }
}
