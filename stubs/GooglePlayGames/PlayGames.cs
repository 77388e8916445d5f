// Stand-in for the Google Play games plugin: configuration and activation only; sign-in itself
// goes through the engine's Social.localUser.
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; private set; }
        public static PlayGamesClientConfiguration? Configuration { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Configuration = configuration; }

        public static PlayGamesPlatform Activate()
        {
            return Instance ?? (Instance = new PlayGamesPlatform());
        }
    }
}
