/*
 * Relays application lifecycle and loading events to every other injected manager, and logs a
 * Crashlytics breadcrumb for most of them. Unity drives Awake, OnApplicationPause and
 * OnApplicationQuit, while the bootup, scene, settings and state triggers are public and called
 * from elsewhere. Each trigger goes through EachManager, which walks the shared manager list that
 * Contruct receives by injection, in that list's order. Pause and resume each make two separate
 * passes, so every manager gets the -ing callback before any manager gets the -ed one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelleVel.Persisting.Base;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.Utils;
using Zenject;

namespace MelleVel.Persisting
{
    public class GameEventManager : BasePersistingSubManager
    {
        /// <summary>
        /// Set on the first pause and never cleared. Resume events are therefore sent only after a
        /// pause has been seen, and an unpause that comes before any pause sends nothing.
        /// </summary>
        protected bool DidPaused = false;
        public bool IsPaused { get; protected set; }
        public bool IsQuitting { get; protected set; }
        /// <summary>
        /// True while the app is paused or once quitting has begun; IsQuitting is never reset after
        /// it is set.
        /// </summary>
        public bool IsPausedOrQuitting => IsPaused || IsQuitting;
        protected PlayerStateManager PlayerStateManager;
        /// <summary>
        /// Shared list injected by the installer and already sorted by EventExecutionOrder; it may
        /// contain this manager, which EachManager skips.
        /// </summary>
        protected List<IBaseManager> Managers;

        public void Awake()
        {
            // If injection has not run yet, Managers is still null and EachManager notifies
            // nobody.
            Trigger_OnGameStarted();
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            IsPaused = pauseStatus;
            if (pauseStatus)
            {
                DidPaused = true;
                Trigger_OnApplicationPausing();
                Trigger_OnApplicationPaused();
            }
            else if (DidPaused)
            {
                Trigger_OnApplicationResuming();
                Trigger_OnApplicationResumed();
            }
        }

        public void OnApplicationQuit()
        {
            IsQuitting = true;
            Trigger_OnApplicationQuit();
        }

        private void Trigger_OnApplicationResuming()
        {
            Diagnostics.LogCrashlytics("GameResumed");
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGameResuming();
            });
        }

        private void Trigger_OnApplicationResumed()
        {
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGameResumed();
            });
        }

        private void Trigger_OnApplicationPausing()
        {
            Diagnostics.LogCrashlytics("GamePaused");
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGamePausing();
            });
        }

        private void Trigger_OnApplicationPaused()
        {
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGamePaused();
            });
        }

        private void Trigger_OnApplicationQuit()
        {
            Diagnostics.LogCrashlytics("GameQuit");
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGameQuit();
            });
        }

        private void Trigger_OnGameStarted()
        {
            Diagnostics.LogCrashlytics("GameStarted");
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGameStarted();
            });
        }

        public void Trigger_BootupCompleted()
        {
            Diagnostics.LogCrashlytics("BootupCompleted");
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnBootupCompleted();
            });
        }

        public void Trigger_GameSceneLoaded()
        {
            // Falls back to "None" so the breadcrumb still has a location value before player
            // state has loaded.
            string location = "None";
            if (PlayerStateManager.IsStateLoaded)
            {
                location = PlayerStateManager.CurrentLocationID;
            }
            Diagnostics.LogCrashlytics("GameSceneLoaded", location);
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGameSceneLoaded();
            });
        }

        public void Trigger_GameSettingsLoaded()
        {
            Diagnostics.LogCrashlytics("GameSettingsLoaded");
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGameSettingsLoaded();
            });
        }

        public void Trigger_GameStateLoaded()
        {
            Diagnostics.LogCrashlytics("GameStateLoaded");
            EachManager(delegate (IBaseManager Manager)
            {
                Manager.OnGameStateLoaded();
            });
        }

        /// <summary>
        /// Calls CallBack on each list entry in order, skipping null entries and this manager so it
        /// never receives its own events; does nothing while Managers is null.
        /// </summary>
        protected void EachManager(Action<IBaseManager> CallBack)
        {
            if (Managers != null)
            {
                for (int i = 0; i < Managers.Count; i++)
                {
                    if (Managers[i] != null && Managers[i] != this)
                    {
                        CallBack(Managers[i]);
                    }
                }
            }
        }

        #region Construct
        /// <summary>
        /// Zenject method injection. GameInstaller calls Container.Inject on each manager, which
        /// supplies the sorted list bound there.
        /// </summary>
        [Inject]
        protected void Contruct(PlayerStateManager PlayerStateManager, List<IBaseManager> Managers)
        {
            this.Managers = Managers;
            this.PlayerStateManager = PlayerStateManager;
        }
        #endregion
    }
}
