// Stand-in for DOTween (DG.Tweening): settings/control extensions and the Transform, UI and sprite shortcuts.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t) => s.Add(s.End, t, null);
        public static Sequence Join(this Sequence s, Tween t) => s.Add(s.LastStart, t, null);
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.Add(atPosition, t, null);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Add(s.End, null, callback);
        public static Sequence AppendInterval(this Sequence s, float interval) { s.Extend(interval); return s; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
    }

    public static class TweenExtensions
    {
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!t.active) return;
            t.Seek(Math.Max(0, Math.Min(to, t.FullDuration)), false);
            t.playing = andPlay;
        }

        public static bool IsPlaying(this Tween t) => t.active && t.playing;
        public static void Kill(this Tween t, bool complete = false) => t.DoKill(complete);
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
    }

    public static class ShortcutExtensions
    {
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        static float Angle(float from, float to) { float d = (to - from) % 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }
        // Rotates by the shortest way per axis, like DOTween's default RotateMode.Fast.
        static Vector3 Rot(Vector3 a, Vector3 b, float k) => new Vector3(a.x + Angle(a.x, b.x) * k, a.y + Angle(a.y, b.y) * k, a.z + Angle(a.z, b.z) * k);

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Tweener.Make(t, () => t.position, v => t.position = Snap(v, snapping), endValue, duration, TweenLerp.V3);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Tweener.Make(t, () => t.localPosition, v => t.localPosition = Snap(v, snapping), endValue, duration, TweenLerp.V3);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Tweener.Make(t, () => t.localPosition.y, y => { var p = t.localPosition; p.y = snapping ? (float)Math.Round(y) : y; t.localPosition = p; }, endValue, duration, TweenLerp.F);
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) =>
            Tweener.Make(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, Rot);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) =>
            Tweener.Make(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration, Rot);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Tweener.Make(t, () => t.localScale, v => t.localScale = v, endValue, duration, TweenLerp.V3);
        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            Tweener.Make(t, () => t.localScale.x, x => { var s = t.localScale; s.x = x; t.localScale = s; }, endValue, duration, TweenLerp.F);
        public static Tweener DOScaleY(this Transform t, float endValue, float duration) =>
            Tweener.Make(t, () => t.localScale.y, y => { var s = t.localScale; s.y = y; t.localScale = s; }, endValue, duration, TweenLerp.F);

        // Wobbles the scale around its start by up to strength, fading out if asked, and ends back at the start.
        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Vector3 start = default;
            var tw = Tweener.Make(t, () => { start = t.localScale; return 0f; }, k =>
            {
                // The randomness argument is never read, and all three axes get the same sine
                // offset, whereas DOTween's DOShakeScale shakes along randomised directions that
                // randomness controls.
                float amp = k >= 1f ? 0f : strength * (fadeOut ? 1f - k : 1f) * (float)Math.Sin(k * vibrato * Math.PI);
                t.localScale = new Vector3(start.x + amp, start.y + amp, start.z + amp);
            }, 1f, duration, TweenLerp.F);
            tw.ease = Ease.Linear;
            return tw;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Tweener.Make(t, () => t.anchoredPosition.x, x => { var p = t.anchoredPosition; p.x = snapping ? (float)Math.Round(x) : x; t.anchoredPosition = p; }, endValue, duration, TweenLerp.F);
        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Tweener.Make(t, () => t.anchoredPosition.y, y => { var p = t.anchoredPosition; p.y = snapping ? (float)Math.Round(y) : y; t.anchoredPosition = p; }, endValue, duration, TweenLerp.F);
        /// <summary>
        /// The snapping argument is ignored here, unlike DOTween, which rounds the size to whole
        /// values when snapping is true.
        /// </summary>
        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            Tweener.Make(t, () => t.sizeDelta, v => t.sizeDelta = v, endValue, duration, TweenLerp.V2);
        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            Tweener.Make(g, () => g.color, c => g.color = c, endValue, duration, TweenLerp.Col);
        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            Tweener.Make(g, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, endValue, duration, TweenLerp.F);
        public static Tweener DOFillAmount(this Image i, float endValue, float duration) =>
            Tweener.Make(i, () => i.fillAmount, f => i.fillAmount = f, Math.Max(0f, Math.Min(1f, endValue)), duration, TweenLerp.F);
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration) =>
            Tweener.Make(r, () => r.color, c => r.color = c, endValue, duration, TweenLerp.Col);
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) =>
            Tweener.Make(r, () => r.color.a, a => { var c = r.color; c.a = a; r.color = c; }, endValue, duration, TweenLerp.F);
    }
}
