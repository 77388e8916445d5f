// Stand-in for the Fabric audio middleware: events and components hold their state but make no
// sound.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
    public enum EventAction { PlaySound, StopSound }

    public class EventManager
    {
        public static EventManager Instance { get; } = new EventManager();
        public readonly List<string> Posted = new List<string>();

        public bool PostEvent(string eventName, EventAction eventAction)
        {
            Posted.Add(eventName + ":" + eventAction);
            return true;
        }
    }

    /// <summary>The audio manager object: kept across scene loads once it wakes (Fabric's don't-destroy-on-load setting).</summary>
    public class FabricManager : MonoBehaviour
    {
        public bool _dontDestroyOnLoad = true;

        void Awake() { if (_dontDestroyOnLoad) DontDestroyOnLoad(gameObject); }
    }

    public class Component : MonoBehaviour
    {
        private bool mPlaying;
        public float Volume { get; set; } = 1f;
        public void SetVolume(float volume) { Volume = volume; }
        public void Play(GameObject parentGameObject) { mPlaying = true; }
        public void Stop() { mPlaying = false; }
        public bool IsPlaying() { return mPlaying; }
    }

    public class GroupComponent : Component { }

    public class AudioComponent : Component
    {
        public AudioClip AudioClip { get; set; }
    }

    public class RandomAudioClipComponent : Component
    {
        public AudioClip[] _audioClips;
    }
}
