using System.Collections.Generic;

namespace MelleVel.Scenes.Game.News
{
    /// <summary>
    /// A named list type for the feed entries.
    /// </summary>
    public class NewsItemCollection : List<NewsItem>
    {
    }
}
