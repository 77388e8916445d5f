/*
 * Posts a Fabric event through the injected SoundManager when this object is enabled and another
 * when it is disabled. Either one is skipped when its event name is null or empty.
 */
using UnityEngine;
using Zenject;

namespace MelleVel.Sound
{
    public class TriggerSoundOnEnabled : MonoBehaviour
    {
        public string EnableSound;
        public string DisableSound;
        private SoundManager SoundManager;

        private void OnEnable()
        {
            if(!string.IsNullOrEmpty(EnableSound))
            {
                SoundManager.TriggerEvent(EnableSound);
            }
        }

        private void OnDisable()
        {
            if (!string.IsNullOrEmpty(DisableSound))
            {
                SoundManager.TriggerEvent(DisableSound);
            }
        }
        
        [Inject]
        private void Construct(SoundManager soundManager)
        {
            SoundManager = soundManager;
        }
    }
}
