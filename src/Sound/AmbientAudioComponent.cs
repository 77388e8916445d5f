/*
 * Plays the location's ambient background clip through a Fabric AudioComponent on the same object,
 * and ducks it while another Fabric component in the parent's hierarchy is playing. SoundManager
 * calls OnGameSceneLoaded to choose and start the clip. A repeating quarter-second poll sets
 * TargetVolume to 0 or to the location's AmbientAudioVolume, and Update eases the actual volume
 * toward that target each frame. LocationManager must be injected through Construct before
 * OnGameSceneLoaded runs.
 */
using System;
using Fabric;
using MelleVel.Location;
using UnityEngine;
using Zenject;

namespace MelleVel.Sound
{
    public class AmbientAudioComponent : MonoBehaviour
    {
        public AudioClip DefaultBackgroundClip;
        /// <summary>
        /// Scales the per-frame easing rate in Update; higher values reach TargetVolume sooner.
        /// </summary>
        public float FadeSpeed = 1f;
        /// <summary>
        /// Initial target only, until OnGameSceneLoaded or the first poll replaces it with the
        /// location's ambient volume.
        /// </summary>
        public float TargetVolume = 5f;

        private float mVolume;
        protected LocationManager LocationManager;

        private void Start()
        {
            // Polls every 0.25 seconds, starting after 0.25 seconds, rather than every frame.
            InvokeRepeating("MuteIfOtherComponentsPlaying", .25f, .25f);
        }

        public void OnGameSceneLoaded()
        {
            AudioClip backgroundAudioClip = DefaultBackgroundClip;
            // A skin's BackgroundMusic replaces the default clip. A non-empty
            // MultipleBackgroundMusic array then replaces that with a random entry, but the array
            // is considered only when BackgroundMusic is set.
            if (LocationManager.VisitingSkin != null && LocationManager.VisitingSkin.BackgroundMusic)
            {
                backgroundAudioClip = LocationManager.VisitingSkin.BackgroundMusic;
                if (LocationManager.VisitingSkin.MultipleBackgroundMusic != null && LocationManager.VisitingSkin.MultipleBackgroundMusic.Length > 0)
                {
                    // The int overload of Random.Range excludes the upper bound, so the index runs
                    // from 0 to Length-1.
                    backgroundAudioClip = LocationManager.VisitingSkin.MultipleBackgroundMusic[UnityEngine.Random.Range(0, LocationManager.VisitingSkin.MultipleBackgroundMusic.Length)];
                }
            }
            if (backgroundAudioClip != null)
            {
                if (AudioComponent.IsPlaying())
                {
                    AudioComponent.Stop();
                }
                AudioComponent.AudioClip = backgroundAudioClip;
                TargetVolume = Settings.GameSettingsManager.Instance.CurrentLocationDefaults.AmbientAudioVolume;
                AudioComponent.Play(gameObject);
            }
        }

        private bool IsOtherComponentPlaying
        {
            get
            {
                // GetComponentsInChildren also returns components on the parent itself. Only
                // components on this object are skipped.
                foreach (var component in transform.parent.GetComponentsInChildren<global::Fabric.Component>())
                {
                    if (component != null && component.gameObject != this.gameObject)
                    {
                        if (component.IsPlaying())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        private void MuteIfOtherComponentsPlaying()
        {
            var isOtherComponentPlaying = IsOtherComponentPlaying;
            if (isOtherComponentPlaying)
            {
                TargetVolume = 0;
            }
            else if (!isOtherComponentPlaying)
            {
                TargetVolume = Settings.GameSettingsManager.Instance.CurrentLocationDefaults.AmbientAudioVolume;
            }
        }

        private void Update()
        {
            if (Mathf.Abs(Volume - TargetVolume) > 0.01f)
            {
                // Lerp by smoothDeltaTime*FadeSpeed closes a fraction of the remaining gap each
                // frame. With FadeSpeed 1 at about 60 fps that is roughly 1.6% per frame, so the
                // fade slows near the target and stops once within 0.01.
                Volume = Mathf.Lerp(Volume, TargetVolume, Time.smoothDeltaTime * FadeSpeed);
            }
        }

        private float Volume
        {
            get
            {
                return mVolume;
            }
            set
            {
                mVolume = value;
                // Every assignment pushes the new level to Fabric.
                AudioComponent.SetVolume(mVolume);
            }
        }

        private global::Fabric.AudioComponent AudioComponent
        {
            get
            {
                // Looked up on every access rather than cached.
                return GetComponent<global::Fabric.AudioComponent>();
            }
        }

        [Inject]
        public void Construct(LocationManager locationManager){
            LocationManager = locationManager;
        }
    }
}
