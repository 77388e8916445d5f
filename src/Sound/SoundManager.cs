/*
 * Owns the global sound and music on/off flags and applies them as 0 or 1 volumes to Fabric's SFX,
 * VO and Music groups under the _AudioManager scene object. Both flags start from the player's
 * persisted StateMeta; the toggles write back to it, while DisableSound and RestoreSound change
 * them only temporarily. At bootup the Fabric manager object is activated and a coroutine waits
 * for injection and the group lookups before the first apply. On game scene load it forwards the
 * call to the ambient and turntable audio components.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Persisting.Base;
using MelleVel.State;
using Zenject;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelleVel.Sound
{
    public class SoundManager : BasePersistingSubManager
    {
        #region Static SingletonManager
        public static SoundManager Instance;
        #endregion

        protected Fabric.FabricManager _FabricManager;

        protected ReactiveBool mSoundState;
        protected ReactiveBool mMusicState;
        protected bool? PreviousStateSound = null;
        protected bool? PreviousStateMusic = null;

        protected Fabric.GroupComponent mSFXComponent;
        protected Fabric.GroupComponent mVOComponent;
        protected Fabric.GroupComponent mMusicComponent;
        private PlayerStateManager PlayerStateManager;

        public void Awake()
        {
            // Any later SoundManager whose Awake runs replaces this static reference.
            Instance = this;
        }

        public override int EventExecutionOrder
        {
            get
            {
                return 8;
            }
        }

        public Fabric.FabricManager FabricManager
        {
            get
            {
                if (_FabricManager == null)
                {
                    // Found by root object name in the active scene. If it is missing the result
                    // stays null and the search repeats on the next access.
                    var RootGameObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
                    var _AudioManager = RootGameObjects.Where(x => x.name == "_AudioManager").FirstOrDefault();
                    if(_AudioManager != null)
                    {
                        _FabricManager = _AudioManager.GetComponent<Fabric.FabricManager>();
                    }
                }
                return _FabricManager;
            }
        }

        public void	TriggerEvent(string v, Fabric.EventAction eventAction = Fabric.EventAction.PlaySound)
        {
            try
            {
                // Any exception from posting is swallowed, so a failed post produces no sound and
                // no error for the caller.
                Fabric.EventManager.Instance.PostEvent(v, eventAction);
            }
            catch {
            }
        }

        public ReactiveBool SoundState
        {
            get
            {
                if (mSoundState == null)
                {
                    // Seeded once from the persisted flag. Changes go back to StateMeta only
                    // through ApplyToSettings.
                    mSoundState = new ReactiveBool(PlayerStateManager.StateMeta.SoundState);
                }
                return mSoundState;
            }
        }

        public ReactiveBool MusicState
        {
            get
            {
                if (mMusicState == null)
                {
                    mMusicState = new ReactiveBool(PlayerStateManager.StateMeta.MusicState);
                }
                return mMusicState;
            }
        }

        /// <summary>
        /// Flips the flag, applies it to the Fabric groups, persists it, and returns the new value.
        /// </summary>
        public bool ToggleSound()
        {
            SoundState.Value = !SoundState.Value;
            ApplyToFabric();
            ApplyToSettings();
            return SoundState.Value;
        }

        public bool ToggleMusic()
        {
            MusicState.Value = !MusicState.Value;
            ApplyToFabric();
            ApplyToSettings();
            return MusicState.Value;
        }

        public void DisableSound()
        {
            // Previous values are captured only when none are saved yet, so two DisableSound calls
            // still restore the state from before the first call. Nothing is persisted here, so
            // the forced-off state is never saved.
            if (!PreviousStateSound.HasValue)
            {
                PreviousStateSound = SoundState.Value;
            }
            if (!PreviousStateMusic.HasValue)
            {
                PreviousStateMusic = MusicState.Value;
            }
            SoundState.Value = false;
            MusicState.Value = false;
            ApplyToFabric();
        }

        public void RestoreSound()
        {
            // Clearing the saved values lets the next DisableSound capture fresh ones. With
            // nothing saved, the flags stay as they are and are only reapplied.
            if (PreviousStateSound.HasValue)
            {
                SoundState.Value = PreviousStateSound.Value;
                PreviousStateSound = null;
            }
            if (PreviousStateMusic.HasValue)
            {
                MusicState.Value = PreviousStateMusic.Value;
                PreviousStateMusic = null;
            }
            ApplyToFabric();
        }

        protected IEnumerator PerformASAP(){
            // yield return true waits one frame. The loop repeats until injection has happened and
            // the SFX and VO groups can be found.
            while(PlayerStateManager == null || SFXComponent == null || VOComponent == null){
                yield return true;
            }
            ApplyToFabric();
        }

        public override void OnBootupCompleted()
        {
            // Activated first because GameObject.Find, used by the group lookups, only finds
            // active objects.
            FabricManager.gameObject.SetActive(true);
            StartCoroutine(PerformASAP());
        }

        public override void OnGameSceneLoaded()
        {
            var ambientAudioComponent = FabricManager.gameObject.GetComponentInChildren<AmbientAudioComponent>();
            ambientAudioComponent.OnGameSceneLoaded();
            var turntableComponent = FabricManager.gameObject.GetComponentInChildren<TurntableAudioComponent>();
            turntableComponent.OnGameSceneLoaded();
        }

        public Fabric.GroupComponent SFXComponent
        {
            get
            {
                if (mSFXComponent == null)
                {
                    // Absolute path from the scene root. A null result is not cached, so the
                    // lookup repeats until the object exists.
                    var gameObject = GameObject.Find("/_AudioManager/SFX");
                    if (gameObject != null)
                    {
                        mSFXComponent = gameObject.GetComponent<Fabric.GroupComponent>();
                    }
                }
                return mSFXComponent;
            }
        }

        public Fabric.GroupComponent VOComponent
        {
            get
            {
                if (mVOComponent == null)
                {
                    var gameObject = GameObject.Find("/_AudioManager/VO");
                    if (gameObject != null)
                    {
                        mVOComponent = gameObject.GetComponent<Fabric.GroupComponent>();
                    }
                }
                return mVOComponent;
            }
        }

        public Fabric.GroupComponent MusicComponent
        {
            get
            {
                if (mMusicComponent == null)
                {
                    mMusicComponent = GameObject.Find("/_AudioManager/Music").GetComponent<Fabric.GroupComponent>();
                }
                return mMusicComponent;
            }
        }

        public void ApplyToFabric()
        {
            // Volumes are all-or-nothing: SFX and VO both follow the sound flag, and Music follows
            // the music flag.
            float soundLevel = SoundState.Value == true ? 1 : 0;
            float musicLevel = MusicState.Value == true ? 1 : 0;

            SFXComponent.Volume = soundLevel;
            VOComponent.Volume = soundLevel;
            MusicComponent.Volume = musicLevel;
        }

        public void ApplyToSettings()
        {
            PlayerStateManager.StateMeta.SoundState = SoundState.Value;
            PlayerStateManager.StateMeta.MusicState = MusicState.Value;
        }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager){
            PlayerStateManager = playerStateManager;
        }
    }
}
