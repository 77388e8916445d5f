// Stand-in for DOTween (DG.Tweening): tweens, sequences and the frame-driven tween manager.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, OutBack, OutBounce }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete, onUpdate;
        internal bool active = true, playing = true, started, completed;
        internal Sequence parent;
        internal float pos; // position over all loops, in seconds

        internal abstract float Duration { get; } // one loop
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : Duration * loops;
        internal float NestedDuration => loops < 0 ? Duration : Duration * loops;
        internal Tween Root => parent == null ? this : parent.Root;
        // Applies the timeline from one local time to another within one loop (to < from runs backwards).
        internal abstract void Apply(float from, float to, bool callbacks);
        internal virtual void Rewind() { }
        internal abstract bool TargetGone();

        internal static void Fire(TweenCallback c)
        {
            if (c == null) return;
            try { c(); }
            catch (Exception e) { Debug.LogWarning("DOTween: error in a tween callback: " + e); }
        }

        internal void Seek(float to, bool callbacks)
        {
            if (started && to == pos) return;
            float from = pos, d = Duration, full = loops < 0 ? float.PositiveInfinity : NestedDuration;
            if (to > full) to = full; // a parent's float rounding must not start another loop
            started = true;
            pos = to;
            if (d <= 0) Apply(0, 0, callbacks);
            else
            {
                int lf = LoopOf(from, d), lt = LoopOf(to, d), step = lt >= lf ? 1 : -1;
                if (lt - lf > 1000) lf = lt - 1;
                for (int l = lf; Root.active; l += step)
                {
                    float a = l == lf ? from - l * d : (step > 0 ? 0 : d), b = l == lt ? to - l * d : (step > 0 ? d : 0);
                    // LoopType.Incremental is treated like Restart here: each later loop rewinds
                    // to the start values, whereas in DOTween an Incremental loop carries on from
                    // where the previous loop ended.
                    if (l != lf && step > 0 && loopType != LoopType.Yoyo) Rewind();
                    bool back = loopType == LoopType.Yoyo && (l & 1) == 1;
                    if (a != b) Apply(back ? d - a : a, back ? d - b : b, callbacks);
                    if (l == lt) break;
                }
            }
            if (!callbacks || !Root.active) return;
            Fire(onUpdate);
            if (parent != null && to >= full && from < full) Fire(onComplete);
        }

        static int LoopOf(float p, float d) => p <= 0 ? 0 : (int)Math.Ceiling(p / d) - 1;

        internal void Advance(float dt)
        {
            float full = FullDuration;
            Seek(Math.Min(pos + dt, full), true);
            if (active && pos >= full && !completed) { completed = true; Fire(onComplete); active = false; }
        }

        internal void DoKill(bool complete)
        {
            if (!active) return;
            if (complete && loops >= 0 && !completed)
            {
                Seek(FullDuration, true);
                if (active && !completed) { completed = true; Fire(onComplete); }
            }
            active = false;
        }

        internal static float Eval(Ease e, float t)
        {
            if (t >= 1f) return 1f;
            const float c1 = 1.70158f;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (-2 * t + 2) * (-2 * t + 2) / 2;
                case Ease.OutBack: return 1 + (c1 + 1) * (t - 1) * (t - 1) * (t - 1) + c1 * (t - 1) * (t - 1);
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return 1 - (1 - t) * (1 - t); // OutQuad, DOTween's default
            }
        }
    }

    public class Tweener : Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal Action startup;
        internal Action<float> set;
        bool begun;

        internal override float Duration => duration;
        internal override bool TargetGone() => !ReferenceEquals(target, null) && target == null;
        internal override void Rewind() => Apply(0, 0, false);

        internal override void Apply(float from, float to, bool callbacks)
        {
            if (!begun) { begun = true; startup?.Invoke(); }
            set(duration > 0 ? Eval(ease, to / duration) : 1f);
        }

        internal static Tweener Make<T>(UnityEngine.Object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            var t = new Tweener { target = target, duration = duration };
            T start = default;
            t.startup = () => start = get();
            t.set = k => set(lerp(start, end, k));
            TweenManager.Add(t);
            return t;
        }
    }

    public class Sequence : Tween
    {
        class Part { public float at; public Tween tween; public TweenCallback callback; }
        readonly List<Part> parts = new List<Part>();
        float duration, lastStart;

        internal override float Duration => duration;
        internal override bool TargetGone() => parts.Exists(p => p.tween != null && p.tween.TargetGone());

        internal Sequence Add(float at, Tween t, TweenCallback cb)
        {
            if (t != null)
            {
                if (t.parent != null || t == this) return this;
                t.parent = this;
                TweenManager.tweens.Remove(t);
                duration = Math.Max(duration, at + t.NestedDuration);
                lastStart = at;
            }
            else if (cb == null) return this;
            parts.Add(new Part { at = at, tween = t, callback = cb });
            return this;
        }

        internal float End => duration;
        internal float LastStart => lastStart;
        internal void Extend(float interval) => duration += interval;

        internal override void Rewind()
        {
            for (int i = parts.Count - 1; i >= 0; i--)
                if (parts[i].tween != null && parts[i].tween.started) parts[i].tween.Seek(0, false);
        }

        internal override void Apply(float from, float to, bool callbacks)
        {
            bool fwd = to >= from;
            for (int n = 0; n < parts.Count && Root.active; n++)
            {
                var p = parts[fwd ? n : parts.Count - 1 - n];
                if (p.tween == null)
                {
                    bool hit = fwd ? p.at >= from && (p.at < to || to == duration) : p.at <= from && (p.at > to || to == 0);
                    if (hit && callbacks) Fire(p.callback);
                    continue;
                }
                float s = p.at, e = s + p.tween.NestedDuration;
                if (fwd ? to >= s && from <= e : from >= s && to <= e)
                    p.tween.Seek(Math.Max(0, Math.Min(to - s, e - s)), callbacks);
            }
        }
    }

    internal static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static int lastFrame;

        internal static void Add(Tween t)
        {
            DropStale();
            tweens.Add(t);
            EngineHost.OnFrame -= Tick; // re-hooked on each new tween, so EngineHost.Reset cannot drop it
            EngineHost.OnFrame += Tick;
        }

        // The frame count going back means EngineHost.Reset ran: tweens from before it are dropped.
        static void DropStale()
        {
            if (Time.frameCount < lastFrame) { foreach (var t in tweens) t.active = false; tweens.Clear(); }
            lastFrame = Time.frameCount;
        }

        static void Tick()
        {
            DropStale();
            float dt = Time.deltaTime;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !t.playing || t.parent != null) continue;
                try
                {
                    if (t.TargetGone()) t.active = false; // target destroyed: killed quietly
                    else t.Advance(dt * t.timeScale);
                }
                catch (Exception e)
                {
                    t.active = false;
                    Debug.LogWarning("DOTween: tween killed after an error: " + e.Message);
                }
            }
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        internal static List<Tween> Find(object idOrTarget) =>
            tweens.FindAll(t => t.active && t.parent == null && (Equals(t.id, idOrTarget) || (t is Tweener w && idOrTarget != null && ReferenceEquals(w.target, idOrTarget))));
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            Tweener.Make(null, getter, setter, endValue, duration, (a, b, k) => a + (b - a) * k);
        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            Tweener.Make(null, getter, setter, endValue, duration, TweenLerp.V3);
        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) =>
            Tweener.Make(null, getter, setter, endValue, duration, TweenLerp.Col);

        public static int Kill(object targetOrId, bool complete = false)
        {
            var found = TweenManager.Find(targetOrId);
            foreach (var t in found) t.DoKill(complete);
            return found.Count;
        }

        public static int KillAll(bool complete = false)
        {
            var all = TweenManager.tweens.FindAll(t => t.active && t.parent == null);
            foreach (var t in all) t.DoKill(complete);
            return all.Count;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) =>
            TweenManager.Find(targetOrId).Exists(t => !alsoCheckIfIsPlaying || t.playing);

        public static List<Tween> TweensById(object id, bool playingOnly = false)
        {
            var found = TweenManager.tweens.FindAll(t => t.active && t.parent == null && Equals(t.id, id) && (!playingOnly || t.playing));
            return found.Count == 0 ? null : found;
        }
    }

    internal static class TweenLerp
    {
        internal static float F(float a, float b, float k) => a + (b - a) * k;
        internal static Vector2 V2(Vector2 a, Vector2 b, float k) => new Vector2(F(a.x, b.x, k), F(a.y, b.y, k));
        internal static Vector3 V3(Vector3 a, Vector3 b, float k) => new Vector3(F(a.x, b.x, k), F(a.y, b.y, k), F(a.z, b.z, k));
        internal static Color Col(Color a, Color b, float k) => new Color(F(a.r, b.r, k), F(a.g, b.g, k), F(a.b, b.b, k), F(a.a, b.a, k));
    }
}
