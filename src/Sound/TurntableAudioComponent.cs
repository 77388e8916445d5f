using Fabric;
using MelleVel.Location;
using UnityEngine;
using Zenject;

namespace MelleVel.Sound
{
    /// <summary>
    /// A component to the Turntable object that handles changing the music player's child to random, as well as choosing which music clips are available to play.
    /// </summary>
    public class TurntableAudioComponent : MonoBehaviour
    { 
        public AudioClip[] DefaultDjClip;

        protected LocationManager LocationManager;
    
        /// <summary>
        /// Set the Random music player's clips to the list from the current location, else use the default
        /// </summary>
        public void OnGameSceneLoaded()
        {
            // The default clips are used unless the visiting skin supplies a non-empty DJ list; a
            // null or empty list falls back here.
            var musicToPlay = DefaultDjClip;

            if (LocationManager.VisitingSkin != null && LocationManager.VisitingSkin.DjMusic != null &&
                LocationManager.VisitingSkin.DjMusic.Length > 0)
            {
                musicToPlay = LocationManager.VisitingSkin.DjMusic;
            }

            // Only the clip array is swapped, so this object must carry a RandomAudioClipComponent
            // or the lookup returns null and the assignment throws.
            var centralMusic = GetComponent<RandomAudioClipComponent>();
            centralMusic._audioClips = musicToPlay;
        }
        
        
        /// <summary>
        /// Set by injection; OnGameSceneLoaded dereferences it, so it must run after Construct.
        /// </summary>
        [Inject]
        public void Construct(
            LocationManager locationManager)
        {
            LocationManager = locationManager;
        }
    }
    
}
