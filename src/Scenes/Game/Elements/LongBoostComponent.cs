/*
 * Clickable lights boost trigger that plays start and finish sounds. When an item boost is on but
 * the lights boost has no time left, it loops a nudge: its container bounces and a particle burst
 * plays. Two streams feed the decision, the boost's time left and ItemBoostStatusChanged, and each
 * is subscribed from enable until disable. Their handlers update IsLEDActive and IsLEDBoostActive,
 * and both then call CheckToShowLEDNudge. CallOnItemBoostStatusChanged always kills the previous
 * nudge and resets the container before it may start a new one, so repeated calls never stack
 * tweens.
 */
using System;
using MelleVel.Base;
using MelleVel.Common.Interfaces;
using MelleVel.Extensions;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.State.Elements;
using UniRx;
using UnityEngine;
using Zenject;
using DG.Tweening;

namespace MelleVel.Scenes.Game.Elements
{
    public class LongBoostComponent : BaseBoostTriggerComponent, IInteractable
    {
        public GameObject TutorialReference;

        public float InActiveY;
        public float ActiveY;
        public Transform Container;

        protected Vector3? mDefaultContainerPosition;

        protected bool IsLEDActive;
        protected bool IsLEDBoostActive;

        /// <summary>
        /// Stays null until the first time-left sample, which forces one evaluation even when the
        /// value matches the field defaults.
        /// </summary>
        protected bool? prevVisibility;

        /// <summary>
        /// The particle container is created on the first nudge and reused after that. PS is the
        /// ParticleSystem found under it.
        /// </summary>
        private Transform GO;
        private ParticleSystem PS;

        public bool DisableUIWhenClicked { get { return false; } }
        protected override BoostState BoostState { get { return CurrentLocationState.GetBoost(BoostTypes.Lights); } }
        protected override BasePopup TriggerPopup { get { return GameScene.ControllerSettings.PopupManager.RainMultiplier; } }
        protected override ItemDecorationBoostTypes BoostType { get { return ItemDecorationBoostTypes.LED; } }

        public override int HintMinTime { get { return CurrentLocationSetting.Defaults.LEDBoostHintMin; } }
        public override int HintMaxTime { get { return CurrentLocationSetting.Defaults.LEDBoostHintMax; } }

        public void Interact(InputStates inputState, GameInterfaceType gameplayMode)
        {
        }
        public void Clicked(GameInterfaceType gameplayMode)
        {
            // Only the Gameplay interface mode triggers the boost; clicks in other modes are
            // ignored.
            if (gameplayMode == GameInterfaceType.Gameplay)
            {
                OnClicked();
            }
        }
        protected override void OnEventChanged(bool v)
        {
            if (v)
            {
                SoundManager.TriggerEvent("OnLightsBoostStarted", Fabric.EventAction.PlaySound);
            }
            else
            {
                SoundManager.TriggerEvent("OnLightsBoostFinished", Fabric.EventAction.PlaySound);
            }
        }
        public override void OnEnable () {
            base.OnEnable();

            // Both subscriptions end when the object is disabled, so each enable adds a fresh pair
            // without duplicating old ones.
            BoostState.TimeLeftReactive
                .TakeUntilDisable(this.gameObject)
                .SampleAsTimer()
                .Subscribe(OnLEDTimeLeftChanged)
                .AddTo(this);

            ItemBoostStatusChanged
                .TakeUntilDisable(gameObject)
                .SampleAsTimer()
                .Subscribe(OnItemBoostStatusChanged)
                .AddTo(this);
        }

        /// <summary>
        /// Captures the container's local position on first read and returns it from then on. The
        /// first read happens in CallOnItemBoostStatusChanged before any nudge moves the container,
        /// so resets use the true rest position.
        /// </summary>
        public Vector3 DefaultContainerPosition {
            get {
                if (!mDefaultContainerPosition.HasValue) {
                    mDefaultContainerPosition = Container.localPosition;
                }
                return mDefaultContainerPosition.Value;
            }
        }

        /// <summary>
        /// Only changes of visibility matter. For example, samples of 12, 11 and 10 seconds all
        /// mean visible and cause a single evaluation, and the drop to 0 causes the next one.
        /// </summary>
        protected void OnLEDTimeLeftChanged(double Seconds)
        {
            bool currentVisibility = Seconds > 0;

            if (!prevVisibility.HasValue || prevVisibility.Value != currentVisibility)
            {
                IsLEDActive = currentVisibility;
                prevVisibility = currentVisibility;
                CheckToShowLEDNudge();
            }
        }

        protected void OnItemBoostStatusChanged(bool Active)
        {
            IsLEDBoostActive= Active;
            CheckToShowLEDNudge();
        }

        protected void CheckToShowLEDNudge()
        {
            // For example, an active item boost with 30 seconds of lights left stops the nudge.
            // When the lights run out, the nudge starts.
            if(IsLEDBoostActive && !IsLEDActive)
            {
                CallOnItemBoostStatusChanged(true);
            }
            else
            {
                CallOnItemBoostStatusChanged(false);
            }
        }
        protected void CallOnItemBoostStatusChanged(bool Active)
        {
            // The tween is killed without completing it, then the container snaps to rest, so a
            // bounce cut midway does not leave it offset.
            DOTween.Kill("LEDBoostNudge", false);
            Container.transform.localPosition = DefaultContainerPosition;
            
            if (PS != null)
            {
                PS.Stop();
            }
            
            if (Active)
            {
                // The container dips 0.1 units below rest and returns, twice. One loop lasts 0.33
                // + 0.16 + 0.266 + 0.23 + 0.266 + 2.16 = 3.412 seconds.
                var UpperDestination = DefaultContainerPosition.y;
                var LowerDestination = DefaultContainerPosition.y - 0.1f;

                DOTween.Sequence()
                    .SetId ("LEDBoostNudge")
                    .SetLoops (-1)
                    .AppendCallback (() => {
                        if(GO != null){
                            PS.Stop();
                            PS.Play();
                        }
                    })
                    .AppendInterval (0.33f)
                    .Append(Container.DOLocalMoveY (LowerDestination, 0.16f).SetEase (Ease.OutSine))
                    .Append(Container.DOLocalMoveY (UpperDestination, 0.266f).SetEase (Ease.OutSine))
                    .Append(Container.DOLocalMoveY (LowerDestination, 0.23f).SetEase (Ease.OutSine))
                    .Append(Container.DOLocalMoveY (UpperDestination, 0.266f).SetEase (Ease.OutSine))
                    .AppendInterval (2.16f)
                .Play ();

                if(GO == null){
                    GO = ((GameObject)Instantiate(Resources.Load("Prefabs/[Container] LED Particles"))).transform;
                    PS = GO.GetComponentInChildren<ParticleSystem>();
                    GO.gameObject.name = "LedParticles";
                    // Parenting to Container makes the particles follow the bounce.
                    GO.gameObject.transform.parent = Container;
                    GO.gameObject.transform.localPosition = new Vector3(0.1f, -0.96f, -10);
                    PS.Play();
                }
            }
        }
    }
}
