// Stand-in for UnityEngine (engine runtime): animators, legacy animations, particles and audio clips as state holders (nothing is drawn or heard).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public int currentStateHash { get; private set; }
        public float normalizedTime { get; private set; }
        public bool isPlaying { get; private set; }
        // Triggers set and not yet consumed (no state machine runs here to consume them).
        public readonly HashSet<int> triggers = new HashSet<int>();

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { currentStateHash = stateNameHash; this.normalizedTime = normalizedTime; isPlaying = true; }
        public void StopPlayback() => isPlaying = false;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);
        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
        public void ResetTrigger(int id) => triggers.Remove(id);

        // CRC-32 of the UTF-8 name, as the engine hashes state and parameter names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public bool legacy = true;
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public bool isPlaying => playing != null;
        public string playing { get; private set; }
        public float time { get; set; }

        public void AddClip(AnimationClip clip, string newName) { if (clip != null) clips[newName] = clip; }
        public AnimationClip GetClip(string name) => clips.TryGetValue(name, out var c) ? c : null;
        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => clip != null && Play(clip.name);
        public bool Play(string animation)
        {
            if (!clips.ContainsKey(animation) && (clip == null || clip.name != animation)) return false;
            playing = animation;
            return true;
        }
        public void Rewind() => time = 0f;
        public void Stop() { playing = null; time = 0f; }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public Color startColor = Color.white;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public MainModule main => new MainModule(this);

        // A view on the system: setting through a copy changes the system, like the engine's module structs.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value.color; }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
