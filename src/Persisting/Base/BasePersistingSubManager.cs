using UnityEngine;

namespace MelleVel.Persisting.Base
{
    /// <summary>
    /// A manager component on the game's persisting object: GameInstaller binds it by its type and
    /// GameEventManager relays the lifecycle hooks to it in EventExecutionOrder.
    /// </summary>
    public abstract class BasePersistingSubManager : MonoBehaviour, IBaseManager
    {
        /// <summary>
        /// Managers that don't name an order run after those that do.
        /// </summary>
        public virtual int EventExecutionOrder => 100;

        public virtual void OnGameStarted() { }
        public virtual void OnGamePaused() { }
        public virtual void OnGamePausing() { }
        public virtual void OnGameResumed() { }
        public virtual void OnGameResuming() { }
        public virtual void OnGameQuit() { }
        public virtual void OnBootupCompleted() { }
        public virtual void OnGameSceneLoaded() { }
        public virtual void OnGameSettingsLoaded() { }
        public virtual void OnGameStateLoaded() { }
    }
}
