/*
 * Swaps the clip set of a RandomAudioClipComponent on the same object when the game scene loads.
 * It uses the visiting skin's DjTapSound if a skin exists and that array is non-empty, otherwise
 * DefaultTapClip.
 */
using Fabric;
using MelleVel.Location;
using UnityEngine;
using Zenject;

namespace MelleVel.Sound
{
    public class DjTapAudioComponent : MonoBehaviour
    {
        public AudioClip[] DefaultTapClip;
        protected LocationManager LocationManager;

        public void OnGameSceneLoaded()
        {
            AudioClip[] tapclip = DefaultTapClip;
            if (LocationManager.VisitingSkin != null)
            {
                if (LocationManager.VisitingSkin.DjTapSound.Length > 0)
                {
                    tapclip = LocationManager.VisitingSkin.DjTapSound;
                }
            }
            var Component = GetComponent<RandomAudioClipComponent>();
            Component._audioClips = tapclip;
        }

        [Inject]
        public void Construct(LocationManager locationManager)
        {
            LocationManager = locationManager;
        }
    }
}
