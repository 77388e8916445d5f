/*
 * Base class for scene root components. Each enable registers the component as StageManager's
 * active scene and records Unity's active scene. Zenject supplies the shared managers through
 * Construct, and the location shortcuts read from those managers, so they only work after
 * injection. Subclasses must declare whether data may be saved while paused.
 */
using MelleVel.Common.Base;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.RemoteAssets;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace MelleVel.Scenes.Base
{
    public abstract class BaseScene : BaseComponent
    {
        public abstract bool AllowDataSaveOnPaused { get; }
        public Scene Scene { get; private set; }
        public virtual void Awake()
        {
            
        }
        public virtual void OnEnable()
        {
            // Each enable overwrites this value, so the scene component enabled most recently
            // becomes the active scene.
            StageManager.ActiveScene = this;
            // This captures whichever scene Unity reports as active at enable time, which is not
            // necessarily the scene holding this object.
            Scene = SceneManager.GetActiveScene();
        }
        public virtual void OnDisable()
        {
            
        }

        public GameObject[] RootElements;

        /// <summary>
        /// Reads through the injected managers each time it is accessed, so it reflects their
        /// current location rather than a value fixed at enable time.
        /// </summary>
        protected GrowLocationState CurrentLocationState => PlayerStateManager.CurrentLocationState;
        protected LocationGameSettings CurrentLocationSetting => GameSettingsManager.CurrentLocationSettings;
        #region Dependency

        protected GameSettingsManager    GameSettingsManager   { get; private set; }
        protected RemoteAssetsManager    RemoteAssetsManager   { get; private set; }
        protected PlayerStateManager     PlayerStateManager    { get; private set; }
        protected LocationManager        LocationManager       { get; private set; }
        protected StageManager           StageManager          { get; private set; }

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager,
                              RemoteAssetsManager remoteAssetsManager,
                              PlayerStateManager playerStateManager,
                              LocationManager locationManager,
                              StageManager stageManager)
        {
            GameSettingsManager = gameSettingsManager;
            RemoteAssetsManager = remoteAssetsManager;
            PlayerStateManager  = playerStateManager;
            LocationManager     = locationManager;
            
            StageManager        = stageManager;
        }

        #endregion
    }
}
