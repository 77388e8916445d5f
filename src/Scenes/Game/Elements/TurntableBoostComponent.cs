/*
 * Runs the turntable boost. A tap extends boost time up to a configured cap, spawns a pooled note
 * at the touch point and briefly reverses the disk's spin. While playing, FixedUpdate sets the
 * needle from Progress.fillAmount, spins the disk and spaces out floating tap texts. Two
 * BoostState streams are linked: when boost time runs out the force-end timer is zeroed, and when
 * the force-end timer reaches zero the boost time is reset. Planting mode pauses the boost and
 * animation, and Gameplay resumes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Assets;
using MelleVel.Common.Elements.UI;
using MelleVel.Common.Interfaces;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements.Doopers;
using MelleVel.State.Elements;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static UnityEngine.UI.Image;
using TMPro;
using DG.Tweening;

namespace MelleVel.Scenes.Game.Elements
{
    public class TurntableBoostComponent:
        Base.BaseBoostTriggerComponent,
        IInteractable {

        public TextMeshProUGUI TimeLeftBeforeForceEndText;
        public TextMeshProUGUI TimeIncreaseText;
        public TextMeshProUGUI[] TapText;
        public Image DjNiddle;
        public Image Disk;
        public Animator Piano;
        public GameObject SwipeMessage;


        protected ComponentPooler mNodesPooler;
        public Transform NodesContainer;
        public DjNodeAnimator[] NodesPrefabs;


        /// <summary>
        /// Needle angle in degrees at full progress; FixedUpdate scales it by Progress.fillAmount,
        /// so a fill of 0.5 gives -15.
        /// </summary>
        protected float DjNiddleMaxAngle = -30f;
        /// <summary>
        /// Degrees the disk turns per FixedUpdate; SetDiskAnimation multiplies it by
        /// -DiskRotateMultiplier for 0.05 seconds, e.g. 2 becomes -16.
        /// </summary>
        protected float DiskRotateSpeed = 2f;
        protected float DiskRotateMultiplier = 8f;

        public Vector3 TapTextStartPosition;
        public Vector3 TapTextEndPosition = new Vector3(0f, 0f, 0f);


        private MelleVel.Localization.LocalizedText LocalizedComponent;
        /// <summary>
        /// Boost seconds left, recorded at the last tap or the last tap-text start;
        /// PlayTapTextAnimationCB compares the current time left against it.
        /// </summary>
        private float LastTapTime;
        /// <summary>
        /// Minimum change in boost seconds left between two tap-text animations.
        /// </summary>
        private float TapTextAnimationDelay = 2f;
        
        public bool DisableUIWhenClicked
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Built on first access, which needs Construct to have supplied DiContainer; pooled note
        /// objects start inactive.
        /// </summary>
        public ComponentPooler NodesPooler
        {
            get 
            {
                if(mNodesPooler == null) { 
                    mNodesPooler = ComponentPooler.Create<DjNodeAnimator>(
                        DiContainer,
                        NodesContainer,
                        NodesPrefabs,
                        8
                    ).SetActiveOnCreate(false);
                }

                return mNodesPooler;
            }
        }

        protected override MelleVel.State.Elements.BoostState BoostState
        {
            get
            {
                // Read fresh on every access, so it follows whichever location is current at that
                // moment.
                return CurrentLocationState.GetBoost(BoostTypes.Turntable);
            }
        }

        protected override MelleVel.Base.BasePopup TriggerPopup
        {
            get
            {
                return GameScene.ControllerSettings.PopupManager.TurntableMultiplierPopup;
            }
        }

        protected override MelleVel.ItemDecoration.Settings.ItemDecorationBoostTypes BoostType
        {
            get
            {
                return MelleVel.ItemDecoration.Settings.ItemDecorationBoostTypes.None;
            }
        }

        public override int HintMinTime
        {
            get
            {
                return CurrentLocationSetting.Defaults.DJBoostHintMin;
            }
        }

        public override int HintMaxTime
        {
            get
            {
                return CurrentLocationSetting.Defaults.DJBoostHintMax;
            }
        }

        public void Interact(
            MelleVel.Common.Interfaces.InputStates inputState,
            GameInterfaceType gameplayMode)
        {

        }

        public void Clicked(GameInterfaceType gameplayMode)
        {
            // Recorded before AddTime below, so a tap that adds 2 or more seconds already meets
            // the TapTextAnimationDelay check in PlayTapTextAnimationCB.
            LastTapTime = (float)BoostState.TimeLeft();
            StartCoroutine(SetDiskAnimation());
            
            if (gameplayMode == GameInterfaceType.Gameplay)
            {
                // With TimeLeftAsInt below 1, the tap goes to OnClicked instead of extending time.
                if (BoostState.TimeLeftAsInt() < 1)
                {
                    OnClicked();
                }
                else if (BoostState.TimeLeft() < CurrentLocationSetting.Defaults.TurntableBoostMaxTime)
                {
                    // Added time is capped at TurntableBoostMaxTime. With a max of 60, 55 s left
                    // and 10 s per tap, only 5 s is added. At the cap, taps play no notes or
                    // sound.
                    double boostTimeLeft = CurrentLocationSetting.Defaults.TurntableBoostMaxTime - BoostState.TimeLeft();
                    BoostState.AddTime(Math.Min(CurrentLocationSetting.Defaults.TurntableBoostTapSeconds, boostTimeLeft));
                    NotesAnimationPlay();
                    SoundManager.TriggerEvent("OnDjTap");
                }
            }
        }

        protected IEnumerator SetDiskAnimation()
        {
           
            // Taps that overlap within 0.05 s compound, e.g. 2 → -16 → 128. Each coroutine then
            // divides by -8 once, so the speed still returns to 2 whatever order they finish in.
            DiskRotateSpeed *= -DiskRotateMultiplier;
            
            yield return new WaitForSeconds(0.05f);

            DiskRotateSpeed /= -DiskRotateMultiplier;
        }

        protected void NotesAnimationPlay()
        {
            TouchController TouchController = GameScene.ControllerSettings.TouchController;
            // The screen touch position is converted to world space so the note appears where the
            // player tapped.
            Vector3 LastTouchPosition = TouchController.GetWorldPosition(TouchController.LastTouchPosition);
            NodesPooler.CreateObject<DjNodeAnimator>((Item) => {

                Item.transform.position = LastTouchPosition;
                Item.SetActiveOptimized(true);
                
                // Each note returns to the pool after one second, unless the object is disabled
                // first, which cancels the timer.
                Observable.Timer(TimeSpan.FromSeconds(1))
                    .TakeUntilDisable(this.gameObject)
                    .Subscribe((_) => {
                        NodesPooler.Put(Item);
                    })
                    .AddTo(this);

            });
        }

        protected void TapTextAnimationPlay()
        {
            if (TapText != null)
            {
                // Integer overload of Random.Range, which excludes the max, so x is from -100 to
                // -11 and is shared by every tap text this round.
                float r = UnityEngine.Random.Range(-100, -10);
                TapTextStartPosition.x = r;

                for (var iIndex = 0; iIndex < TapText.Length; iIndex++)
                {
                    // PlaySequence runs the lambda at once only when it creates a new sequence.
                    // The lambda therefore reads this pass's iIndex and end y, which each pass
                    // overwrites.
                    float fRandomMoveAmount = UnityEngine.Random.Range(150, 180);
                    TapTextEndPosition.y = fRandomMoveAmount;

                    PlaySequence("TapText_Animation" + iIndex, Sequence => {
                        if (TapText != null && TapText[iIndex] != null && TapText[iIndex].transform != null && TapText[iIndex].gameObject != null)
                        {
                            TapText[iIndex].transform.localPosition = TapTextStartPosition;
                            TapText[iIndex].transform.localScale = new Vector3(1f, 1f, 1f);
                            TapText[iIndex].SetActiveOptimized(true);

                            // Text i waits 0.17·i s, then moves over 2.5 s while shrinking to zero
                            // in 1 s, then waits 2.5·(2−i) s. With three texts the last reaches
                            // StopTapTextAnimation first, at 0.34 + 2.5 = 2.84 s, and that call
                            // stops all of them.
                            Sequence.AppendInterval(0.17f * iIndex)
                                .Append(
                                    DOTween.Sequence()
                                           .Join(TapText[iIndex].transform.DOLocalMove(TapTextEndPosition, 2.5f))
                                           .Join(TapText[iIndex].transform.DOScale(new Vector3(0f, 0f, 0f), 1f))
                                )
                            .AppendInterval(2.5f * (2f - iIndex)).AppendCallback(StopTapTextAnimation);  

                        }
                    });

                }
            }

        }

        protected void StopTapTextAnimation()
        {
            // Hides every tap text at near-zero scale and clears isPlayingTapTextAnimation,
            // allowing PlayTapTextAnimationCB to start another round.
            for (int iIndex = 0; iIndex < TapText.Length; iIndex++)
            {
                StopSequence("TapText_Animation" + iIndex);
                TapText[iIndex].transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                TapText[iIndex].transform.gameObject.SetActive(false);
                isPlayingTapTextAnimation = false;
            }
        }

        protected void PlaySequence(string SequenceID, Action<Sequence> GenerateCode)
        {
            // Looked up by string id: an existing sequence is resumed rather than rebuilt, so
            // GenerateCode runs only when none with this id exists.
            var Tween = DOTween.TweensById(SequenceID, false);
            
            if (Tween == null)
            {
                // New sequences loop forever and carry the id so StopSequence can kill them by
                // name.
                Sequence Sequence = DOTween.Sequence().SetLoops(-1).SetId(SequenceID);
                GenerateCode(Sequence);

                if (!Sequence.IsPlaying())
                {
                    Sequence.Play();
                }
            }
            else
            { 
                var mTween = Tween.First();
                if (!mTween.IsPlaying())
                {
                    mTween.Play();
                }
            }
        }

        protected void StopSequence(string SequenceID)
        {
            if (DOTween.IsTweening(SequenceID))
            {
                // Killed without completing, so the tweens do not jump to their end values;
                // StopTapTextAnimation sets scale and visibility itself.
                DOTween.Kill(SequenceID, false);
            }
            
        }

        public override void OnEnable()
        {
            base.OnEnable();
            
            // Note timers end when the object is disabled, and the pool is swept on each enable.
            NodesPooler.Sweep();
            // Shows the seconds each tap adds, e.g. "+10" when TurntableBoostTapSeconds is 10.
            TimeIncreaseText.SetLocalText("+" + CurrentLocationSetting.Defaults.TurntableBoostTapSeconds);

            if (BoostState != null)
            {
                // Both streams are sampled as timers and end on disable; each handler acts on the
                // other's state.
                BoostState
                    .SecondsLeftBeforeForceEnd
                    .TakeUntilDisable(this.gameObject)
                    .SampleAsTimer()
                    .Subscribe(OnTimeLeftBeforeForceEndChanged)
                    .AddTo(this);

                BoostState.TimeLeftReactive
                    .TakeUntilDisable(this.gameObject)
                    .SampleAsTimer()
                    .Subscribe(OnBoostTimeLeftChanged)
                    .AddTo(this);
            }

            this.LocalizedComponent = TimeLeftBeforeForceEndText.GetComponent<LocalizedText>();
        }

        protected void OnTimeLeftBeforeForceEndChanged(double SecondsLeft)
        {
            if (SecondsLeft > 0)
            {
                // The text key is set first, then the remaining time is passed as the "time"
                // parameter, only if the label has a LocalizedText component.
                TimeLeftBeforeForceEndText.SetLocalText("[#Interface.Turntable.DebugMessage2]");
                if (LocalizedComponent != null) {
                    LocalizedComponent.SetParameter("time", TimeSpan.FromSeconds(SecondsLeft).ToReadableHoursMaxString());
                }
            }
            else
            {
                BoostState.ResetTime();
            }
        }

        protected void OnBoostTimeLeftChanged(double SecondsLeft)
        {
            if (SecondsLeft <= 0)
            {
                // Zeroing the force-end timer feeds the reset branch above once that stream
                // reports it.
                BoostState.SetTimeBeforeForceEnd(0);
            }
        }

        public override void OnGameInterfaceChanged(GameInterfaceType gameplayMode)
        {
            // Any other interface type leaves the boost and animation unchanged.
            switch (gameplayMode)
            {
                case GameInterfaceType.Gameplay: 
                    if (BoostState.IsActive)
                    {
                        BoostState.IsPaused = false;
                        PlayDjAnimation();
                    }
                    break;
                case GameInterfaceType.Planting:
                    if (BoostState.IsActive)
                    {
                        BoostState.IsPaused = true;
                        StopDjAnimation();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Set by OnEventChanged and consumed on the next FixedUpdate, so the start sound lags one
        /// physics step, while the finished sound plays at once.
        /// </summary>
        protected bool triggerTurntableBoostStartedNextFrame = false;
        void FixedUpdate()
        {
            if(triggerTurntableBoostStartedNextFrame)
            {
                triggerTurntableBoostStartedNextFrame = false;
                SoundManager.TriggerEvent("OnMusicBoostStarted");
            }

            // QueueRefreshOnNextFrame and Progress come from BaseBoostTriggerComponent. The needle
            // angle is set outright each step, while the disk is rotated by an increment.
            if (QueueRefreshOnNextFrame && isPlaying)
            {
                DjNiddle.GetComponent<RectTransform>().eulerAngles = new Vector3(0f, 0f, DjNiddleMaxAngle * Progress.fillAmount);
                Disk.GetComponent<RectTransform>().Rotate(Vector3.forward * DiskRotateSpeed);
                PlayTapTextAnimationCB();
            }
        }

        protected override void OnEventChanged(bool v)
        {
            SwipeMessage.SetActive(v);
            GameScene.TurntableBoostStatusChanged(v);
            if(v) {
                triggerTurntableBoostStartedNextFrame = true;
            } 
            else {
                SoundManager.TriggerEvent("OnMusicBoostFinished");
            }
        }

        public bool isPlaying
        {
            get;
            protected set;
        }

        public bool isPlayingTapTextAnimation
        {
            get;
            protected set;
        }

        protected override void OnEffectVisibilityChanged(bool v)
        {
            base.OnEffectVisibilityChanged(v);
            if (v)
            {
                // isPlaying stops an animation that is already running from being restarted when
                // visibility is reported again.
                if (!isPlaying)
                {
                    PlayDjAnimation();
                }
            }
            else if (isPlaying)
            {
                StopDjAnimation();
            }
        }

        protected void PlayDjAnimation()
        {
            isPlaying = true;
            Piano.enabled = true;
        }

        protected void StopDjAnimation()
        {
            isPlaying = false;
            Piano.enabled = false;
        }



        private void PlayTapTextAnimationCB()
        {

            // Fires when boost time left has moved by at least 2 seconds in either direction: last
            // 30, now 27.5 gives 2.5, so it plays and records 27.5.
            if((Mathf.Abs(LastTapTime - (float)BoostState.TimeLeft()) >= TapTextAnimationDelay) && !isPlayingTapTextAnimation)
            {
                TapTextAnimationPlay();
                LastTapTime = (float)BoostState.TimeLeft();
            }
           
        }



        /// <summary>
        /// Used only when NodesPooler builds the pool.
        /// </summary>
        protected DiContainer DiContainer;
        [Inject]
        public void Construct(DiContainer diContainer)
        {
            DiContainer = diContainer;
        }

    }
}
