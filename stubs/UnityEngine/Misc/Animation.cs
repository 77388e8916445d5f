// Stand-in for UnityEngine (engine runtime): animators and legacy animations that run their clips' events (the host supplies the clips), particles and audio clips as state holders (nothing is drawn or heard).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// An animator: clips by state or trigger name ("" is the entry state, played when the object
    /// becomes active). Play(state) or SetTrigger(name) plays the clip of that name, whose events
    /// then reach the object's behaviours as the engine's animation events do.
    /// </summary>
    public class Animator : Behaviour, IClipPlayer
    {
        public int currentStateHash { get; private set; }
        public float normalizedTime { get; private set; }
        public bool isPlaying { get; private set; }
        // Triggers set and not yet consumed by a clip of that name.
        public readonly HashSet<int> triggers = new HashSet<int>();
        /// <summary>The controller's clips, each named after its state or trigger (set by the host as the editor would).</summary>
        public List<AnimationClip> clips = new List<AnimationClip>();
        internal int clipGen;
        [NonSerialized] bool running;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            currentStateHash = stateNameHash; this.normalizedTime = normalizedTime; isPlaying = true;
            var clip = clips.Find(c => StringToHash(c.name) == stateNameHash);
            if (clip != null) ClipPlayer.Start(this, ++clipGen, clip, normalizedTime * clip.length, null);
        }
        public void StopPlayback() => isPlaying = false;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            var clip = isActiveAndEnabled ? clips.Find(c => StringToHash(c.name) == id) : null;
            if (clip == null) { triggers.Add(id); return; }
            triggers.Remove(id);
            currentStateHash = id;
            ClipPlayer.Start(this, ++clipGen, clip, 0f, null);
        }
        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
        public void ResetTrigger(int id) => triggers.Remove(id);

        int IClipPlayer.Gen => clipGen;
        void IClipPlayer.ActiveChanged(bool active)
        {
            if (active == running) return;
            running = active;
            clipGen++;
            var entry = clips.Find(c => string.IsNullOrEmpty(c.name));
            if (active && entry != null) ClipPlayer.Start(this, clipGen, entry, 0f, null);
        }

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

    /// <summary>An event of a clip: at time (seconds) the named method is called on the animated object's behaviours.</summary>
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public bool legacy = true;
        public AnimationEvent[] events = new AnimationEvent[0];
        public void AddEvent(AnimationEvent evt) { var l = new List<AnimationEvent>(events) { evt }; events = l.ToArray(); }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    /// <summary>A legacy animation: plays its clips by name (Play() plays clip, also on becoming active when playAutomatically) and fires their events.</summary>
    public class Animation : Behaviour, IClipPlayer
    {
        public List<AnimationClip> clips = new List<AnimationClip>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public bool isPlaying => playing != null;
        public string playing { get; private set; }
        public float time { get; set; }
        internal int clipGen;
        [NonSerialized] bool running;

        public void AddClip(AnimationClip clip, string newName) { if (clip != null && !clips.Contains(clip)) { clip.name = newName; clips.Add(clip); } }
        public AnimationClip GetClip(string name) => clips.Find(c => c.name == name);
        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => clip != null && Play(clip.name ?? "");
        public bool Play(string animation)
        {
            var c = GetClip(animation) ?? (clip != null && (clip.name ?? "") == animation ? clip : null);
            if (c == null) return false;
            playing = animation;
            if (isActiveAndEnabled) ClipPlayer.Start(this, ++clipGen, c, time, () => { playing = null; time = 0f; });
            return true;
        }
        public void Rewind() => time = 0f;
        public void Stop() { playing = null; time = 0f; clipGen++; }

        int IClipPlayer.Gen => clipGen;
        void IClipPlayer.ActiveChanged(bool active)
        {
            if (active == running) return;
            running = active;
            if (!active) Stop();
            else if (playAutomatically && clip != null) Play();
        }
    }

    internal interface IClipPlayer
    {
        int Gen { get; }
        void ActiveChanged(bool active);
    }

    /// <summary>Runs played clips on the frame loop (unscaled time) and sends their events.</summary>
    internal static class ClipPlayer
    {
        class Pending { public Behaviour Owner; public int Gen; public double Due; public AnimationEvent Event; public Action End; }
        static readonly List<Pending> pending = new List<Pending>();
        static bool hooked;

        internal static void Start(Behaviour owner, int gen, AnimationClip clip, float from, Action end)
        {
            if (!hooked) { hooked = true; EngineHost.OnFrame += Frame; }
            double now = Time.unscaledTime - from;
            foreach (var e in clip.events ?? new AnimationEvent[0])
                if (e.time >= from) pending.Add(new Pending { Owner = owner, Gen = gen, Due = now + e.time, Event = e });
            pending.Add(new Pending { Owner = owner, Gen = gen, Due = now + Math.Max(clip.length, from), End = end });
        }

        static void Frame()
        {
            var due = pending.Where(p => p.Due <= Time.unscaledTime).OrderBy(p => p.Due).ToList();
            pending.RemoveAll(p => due.Contains(p) || p.Owner.mDestroyed);
            foreach (var p in due)
            {
                if (p.Owner.mDestroyed || !p.Owner.isActiveAndEnabled || ((IClipPlayer)p.Owner).Gen != p.Gen) continue;
                if (p.End != null) { p.End(); continue; }
                if (p.Event == null) continue;
                foreach (var mb in p.Owner.gameObject.GetComponents<MonoBehaviour>())
                {
                    var m = EngineHost.FindMessage(mb.GetType(), p.Event.functionName, 0);
                    if (m != null) { EngineHost.SendMessage(mb, p.Event.functionName); continue; }
                    m = EngineHost.FindMessage(mb.GetType(), p.Event.functionName, 1);
                    if (m == null) continue;
                    var t = m.GetParameters()[0].ParameterType;
                    object arg = t == typeof(string) ? p.Event.stringParameter : t == typeof(int) ? p.Event.intParameter
                        : t == typeof(float) ? p.Event.floatParameter : (object)p.Event;
                    EngineHost.SendMessage(mb, p.Event.functionName, arg);
                }
            }
        }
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
