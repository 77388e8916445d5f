/*
 * Animates a panel that widens from zero to its stored width, fades in its content and optional
 * glow, and then runs the show callback. With AutoHide on, it waits, fades and collapses,
 * deactivates itself and runs the complete callback. Show starts the animation directly when the
 * object is active, or activates it so OnEnable starts it. Every tween carries an ID built from
 * the object name, so Reset can kill a sequence that is still running before starting again.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using MelleVel.Settings.Elements.Milestones;
using MelleVel.State.Elements;
using MelleVel.Common;
using System;
using MelleVel.Extensions;

namespace MelleVel.Scenes.Game.Elements.UI
{
    public class SlideComponent : MonoBehaviour
    {
        public OpacityContainer ContentOpacity;
        public OpacityContainer GlowOpacity;
        public RectTransform Slide;
        protected Action CompleteCallBack;
        protected Action ShowCallBack;
        /// <summary>
        /// When AutoHide is off, the slide stays open and the complete callback never runs.
        /// </summary>
        public bool AutoHide = true;

        public float? SlideWidth;

        public string TweenID { get { return "Slide-" + gameObject.name; } }
        public void OnEnable()
        {
            ShowInternal();
        }

        protected void Reset()
        {
            // Killing the old sequence first stops it from finishing later and deactivating the
            // object in the middle of a new show.
            DOTween.Kill(TweenID);
            // The full width is read only once, before the first collapse; reading it after the
            // collapse would give 0.
            if(SlideWidth == null)
            {
                SlideWidth = Slide.sizeDelta.x;
            }
            ContentOpacity.Initialize();
            if (GlowOpacity != null)
            {
                GlowOpacity.Initialize();
            }
            Slide.sizeDelta = new Vector2(0, Slide.sizeDelta.y);
            ContentOpacity.SetOpacity = 0;
            if(GlowOpacity != null) 
            {
                GlowOpacity.SetOpacity = 0;
            }
            
        }

        protected void ShowInternal()
        {
            Reset();

            // Timeline: the width grows for 0.4 s, then the content fades in for 0.6 s, then the
            // glow for 0.3 s, so the show callback fires at 1.3 s, or at 1.0 s without a glow.
            var seq = DOTween.Sequence().SetId(TweenID).Append(Slide.DOSizeDelta(new Vector2(SlideWidth.Value, Slide.sizeDelta.y), 0.4f)).Append(ContentOpacity.DOOpacity(1, 0.6f));
            if (GlowOpacity != null)
            {
                seq.Append(GlowOpacity.DOOpacity(1, 0.3f));
            }
            seq.AppendCallback(() =>
            {
                if (ShowCallBack != null)
                    ShowCallBack();
            });
            if (AutoHide)
            { 
                // After a 2 s hold, the glow fade (0.3 s), content fade (0.6 s) and collapse (0.4
                // s) all start together, because Join lines up with the preceding Append.
                seq.AppendInterval(2);
                if (GlowOpacity != null)
                {
                    seq.Append(GlowOpacity.DOOpacity(0, 0.3f)).Join(ContentOpacity.DOOpacity(0, 0.6f));
                }
                else
                {
                    seq.Append(ContentOpacity.DOOpacity(0, 0.6f));
                }
                seq.Join(Slide.DOSizeDelta(new Vector2(0, Slide.sizeDelta.y), 0.4f))
                    .AppendCallback(() =>
                    {
                        // The object is deactivated before the complete callback runs, so the
                        // callback sees it inactive, and a new Show from there reactivates it and
                        // replays the animation through OnEnable.
                        gameObject.SetActive(false);
                    }).AppendCallback(() =>
                    {
                        if (CompleteCallBack != null)
                            CompleteCallBack();
                    });
            }
            seq.Play();
        }

        public void Show(Action CompleteCallBack = null, Action ShowCallBack = null)
        {
            this.CompleteCallBack = CompleteCallBack;
            this.ShowCallBack = ShowCallBack;
            // When the object is already active, OnEnable will not fire, so the animation is
            // started directly; the callbacks are stored first in both cases.
            if (gameObject.activeSelf)
                ShowInternal();
            else
                gameObject.SetActive(true);
        }
    }
}
