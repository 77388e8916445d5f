using MelleVel.State;

namespace MelleVel.Scenes.Game
{
    /// <summary>
    /// The game scene's names for why the game was paused.
    /// </summary>
    public class GameSceneController
    {
        public static class PausedReason
        {
            /// <summary>
            /// The player left the game: a pause that no ad, purchase or Facebook dialog caused.
            /// </summary>
            public const PlayerStatePauseReason GamePlayerExit = PlayerStatePauseReason.Manual;
        }
    }
}
