using UnityEngine;

namespace MelleVel.Persisting.Base
{
    /// <summary>
    /// The scriptable-object twin of BasePersistingSubManager: an asset that GameInstaller binds by
    /// its type and that receives the same lifecycle hooks.
    /// </summary>
    public abstract class BaseScriptableObjectSubManager : ScriptableObject, IBaseManager
    {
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
