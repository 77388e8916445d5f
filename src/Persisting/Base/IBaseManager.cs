namespace MelleVel.Persisting.Base
{
    /// <summary>
    ///     A base manager interface, which all determine what executions are done in the monobehaviour lifecycle.
    /// </summary>
    public interface IBaseManager
    {
        /// <summary>
        /// Pausing and Paused, and Resuming and Resumed, are separate hooks, so each phase is
        /// handled on its own.
        /// </summary>
        int EventExecutionOrder { get; }
        void OnGameStarted();
        void OnGamePaused();
        void OnGamePausing();
        void OnGameResumed();
        void OnGameResuming();
        void OnGameQuit();
        void OnBootupCompleted();
        void OnGameSceneLoaded();
        void OnGameSettingsLoaded();
        void OnGameStateLoaded();
    }
}
