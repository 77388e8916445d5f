/*
 * Drives the music boost. It reads the music boost state, forwards clicks in gameplay mode,
 * reports status changes to the scene and sound manager, and runs looping DOTween animations on
 * scene props while the effect is visible. Each prop animation is an infinite sequence keyed by a
 * string id. PlaySequence builds that sequence once or resumes it, and StopSequence kills it by
 * the same id, after which the matching DOStop method resets the props. The isPlaying flag keeps
 * the start and stop groups from running twice in a row. The start sound is deferred to the next
 * FixedUpdate, while the finish sound fires at once.
 */
namespace MelleVel.Scenes.Game.Elements
{
    using DG.Tweening;
    using MelleVel.Base;
    using MelleVel.Common.Interfaces;
    using MelleVel.ItemDecoration.Settings;
    using MelleVel.Scenes.Game.Elements.Base;
    using MelleVel.State.Elements;
    using System;
    using System.Linq;
    using UnityEngine;

    public class ShortBoostComponent : BaseBoostTriggerComponent, IInteractable
    {
        public GameObject SwipeMessage;
        public Transform[] DogFaces;
        public Transform HangingShoe;
        public GameObject[] ElectricFrame;
        public ParticleSystem CandyMachineGlowParticles;
        public SpriteRenderer CandyMachineGlow;
        public Color[] CandyMachineGlowColors;
        public GameObject[] PultLights;
        public GameObject CarLights;
        public Transform[] SpeakerScaleAssets;
        public Transform[] SpeakerMoveInPlaceAssets;
        public Transform[] LeftSpeakerNodes;
        public Transform[] RightSpeakerNodes;

        /// <summary>
        /// Each speaker node pair moves from its start to its end local position. The right node's
        /// end has a negative x, so the pair spread apart horizontally.
        /// </summary>
        protected Vector3 LeftSpeakerNodeStartPosition = new Vector3(0f, 0f, 0f);
        protected Vector3 LeftSpeakerNodeEndPosition = new Vector3(0.14f, 0.52f, 0f);
        protected Vector3 RightSpeakerNodeStartPosition = new Vector3(0f, 0f, 0f);
        protected Vector3 RightSpeakerNodeEndPosition = new Vector3(-0.558f, 0.056f, 0f);

        /// <summary>
        /// Set when the boost turns on and cleared by FixedUpdate after the start sound fires, so
        /// the sound plays once per start.
        /// </summary>
        protected bool triggerMusicBoostStartedNextFrame;

        public bool DisableUIWhenClicked
        {
            get { return false; }
        }

        protected override BoostState BoostState
        {
            get { return CurrentLocationState.GetBoost(BoostTypes.Music); }
        }

        protected override BasePopup TriggerPopup
        {
            get { return GameScene.ControllerSettings.PopupManager.SunMultiplier; }
        }

        protected override ItemDecorationBoostTypes BoostType
        {
            get { return ItemDecorationBoostTypes.None; }
        }

        public override int HintMinTime
        {
            get { return CurrentLocationSetting.Defaults.DJBoostHintMin; }
        }

        public override int HintMaxTime
        {
            get { return CurrentLocationSetting.Defaults.DJBoostHintMax; }
        }

        /// <summary>
        /// Empty: this component reacts only to clicks, not to input states.
        /// </summary>
        public void Interact(InputStates inputState, GameInterfaceType gameplayMode)
        {
        }

        /// <summary>
        /// Clicks count only in gameplay mode; every other interface mode is ignored.
        /// </summary>
        public void Clicked(GameInterfaceType gameplayMode)
        {
            if (gameplayMode == GameInterfaceType.Gameplay)
            {
                OnClicked();
            }
        }

        /// <summary>
        /// Fires the start sound at the first physics step after the boost turned on. The flag is
        /// cleared before triggering, so the event fires once.
        /// </summary>
        private void FixedUpdate()
        {
            if (triggerMusicBoostStartedNextFrame)
            {
                triggerMusicBoostStartedNextFrame = false;
                SoundManager.TriggerEvent("OnMusicBoostStarted");
            }
        }

        /// <summary>
        /// True shows the swipe message and schedules the start sound for FixedUpdate. False hides
        /// the message and fires the finish sound immediately.
        /// </summary>
        protected override void OnEventChanged(bool v)
        {
            SwipeMessage.SetActive(v);
            GameScene.DJBoostStatusChanged(v);
            if (v)
            {
                triggerMusicBoostStartedNextFrame = true;
            }
            else
            {
                SoundManager.TriggerEvent("OnMusicBoostFinished");
            }
        }

        /// <summary>
        /// True between a start group and the next stop group. Repeated visibility calls with the
        /// same value therefore do nothing.
        /// </summary>
        public bool isPlaying
        {
            get;
            protected set;
        }

        /// <summary>
        /// Runs the base handler first, then starts or stops all prop animations as one group.
        /// </summary>
        protected override void OnEffectVisibilityChanged(bool v)
        {
            base.OnEffectVisibilityChanged(v);

            if (v)
            {
                //Start effect
                if (!isPlaying)
                {
                    DOPlay_DogFaces();
                    DOPlay_WireElectric();
                    DOPlay_Pult();
                    DOPlay_HangingShoe();
                    DOPlay_CandyMachine();
                    DOPlay_CarLights();
                    DOPlay_Speakers();
                    DOPlay_SpeakerNodes();
                    DOPlay_Vignette();
                    isPlaying = true;
                }
            }
            else
            {
                //Stop effect
                if (isPlaying)
                {
                    DOStop_DogFaces();
                    DOStop_WireElectric();
                    DOStop_Pult();
                    DOStop_HangingShoe();
                    DOStop_CandyMachine();
                    DOStop_CarLights();
                    DOStop_Speakers();
                    DOStop_SpeakerNodes();
                    DOStop_Vignette();
                    isPlaying = false;
                }
            }
        }

        /// <summary>
        /// Runs on every update of the glow color tween. It copies the sprite's current color into
        /// the particles' start color, so newly emitted particles match the glow.
        /// </summary>
        protected void CandyMachineColorChanged()
        {
            if (CandyMachineGlowParticles != null)
            {
                // The main module is a struct wrapper, but setting startColor through this local
                // copy still changes the particle system.
                var mainModule = CandyMachineGlowParticles.main;
                mainModule.startColor = CandyMachineGlow.color;
            }
        }

        #region events
        /// <summary>
        /// Index of the visible electric frame. Reset does not clear it, so a restarted loop
        /// continues from the next frame.
        /// </summary>
        protected int ElectricFrameIndex = 0;
        /// <summary>
        /// Advances to the next frame, wraps to 0 after the last one, and shows only that frame.
        /// With 3 frames and a start index of 0, successive calls show frames 1, 2, 0, 1.
        /// </summary>
        protected void NextElectricFrame()
        {
            if (ElectricFrame != null && ElectricFrame.Length > 0)
            {
                ElectricFrameIndex++;
                if (ElectricFrame.Length - 1 < ElectricFrameIndex)
                {
                    ElectricFrameIndex = 0;
                }

                for (var i = 0; i < ElectricFrame.Length; i++)
                {
                    ElectricFrame[i].gameObject.SetActive(i == ElectricFrameIndex);
                }
            }
        }

        /// <summary>
        /// Hides every frame without touching ElectricFrameIndex.
        /// </summary>
        protected void ResetElectrictFrame()
        {
            if (ElectricFrame != null && ElectricFrame.Length > 0)
            {
                for (var i = 0; i < ElectricFrame.Length; i++)
                {
                    ElectricFrame[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Index of the lit pult light. It cycles the same way as the electric frames and also
        /// survives a reset.
        /// </summary>
        protected int PultFrameIndex = 0;
        protected void NextPultFrame()
        {
            if (PultLights != null && PultLights.Length > 0)
            {
                PultFrameIndex++;
                if (PultLights.Length - 1 < PultFrameIndex)
                {
                    PultFrameIndex = 0;
                }

                for (var i = 0; i < PultLights.Length; i++)
                {
                    PultLights[i].gameObject.SetActive(i == PultFrameIndex);
                }
            }
        }

        /// <summary>
        /// Hides every pult light; PultFrameIndex is kept.
        /// </summary>
        protected void ResetPultFrame()
        {
            if (PultLights != null && PultLights.Length > 0)
            {
                for (var i = 0; i < PultLights.Length; i++)
                {
                    PultLights[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Flips the car lights. The check uses activeInHierarchy, so if a parent is inactive the
        /// lights count as off and are set active.
        /// </summary>
        protected void ToggleCarLights()
        {
            if (CarLights != null)
            {
                if (CarLights.activeInHierarchy)
                {
                    CarLights.SetActive(false);
                }
                else
                {
                    CarLights.SetActive(true);
                }
            }
        }

        #endregion

        #region DO
        /// <summary>
        /// Builds one looping sequence per left node and uses the same index into
        /// RightSpeakerNodes, so that array needs at least as many entries. Each loop waits 0.6 × i
        /// s, moves and grows both nodes for 0.6 s, shrinks them in 0.1 s, then waits 0.6 × (2 − i)
        /// s. For i = 0 that gives 0 + 0.6 + 0.1 + 1.2 = 1.9 s, and for i = 2 it gives 1.2 + 0.6 +
        /// 0.1 + 0 = 1.9 s. With up to three nodes, all loops share a 1.9 s period and the nodes
        /// pop out one after another.
        /// </summary>
        protected void DOPlay_SpeakerNodes()
        {
            if (LeftSpeakerNodes != null && RightSpeakerNodes != null && LeftSpeakerNodes.Length > 0 && RightSpeakerNodes.Length > 0)
            {
                for (var i = 0; i < LeftSpeakerNodes.Length; i++)
                {
                    // Gives the lambda its own copy of the index.
                    var iIndex = i;
                    PlaySequence("Dooper_Speaker_Nodes" + i.ToString(), (Sequence) =>
                    {
                        // These resets run only when the sequence is first built, not on every
                        // loop.
                        LeftSpeakerNodes[iIndex].transform.localPosition = LeftSpeakerNodeStartPosition;
                        RightSpeakerNodes[iIndex].transform.localPosition = RightSpeakerNodeStartPosition;
                        LeftSpeakerNodes[iIndex].localScale = new Vector3(0f, 0f, 0f);
                        RightSpeakerNodes[iIndex].localScale = new Vector3(0f, 0f, 0f);

                        LeftSpeakerNodes[iIndex].gameObject.SetActive(true);
                        RightSpeakerNodes[iIndex].gameObject.SetActive(true);

                        Sequence.AppendInterval(0.6f * iIndex);
                        Sequence.Append
                        (
                            DG.Tweening.DOTween.Sequence()
                            .Join(LeftSpeakerNodes[iIndex].DOLocalMove(LeftSpeakerNodeEndPosition, 0.6f))
                            .Join(LeftSpeakerNodes[iIndex].DOScale(1f, 0.6f))
                            .Join(RightSpeakerNodes[iIndex].DOLocalMove(RightSpeakerNodeEndPosition, 0.6f))
                            .Join(RightSpeakerNodes[iIndex].DOScale(1f, 0.6f))
                        );
                        Sequence.Append
                        (
                            DG.Tweening.DOTween.Sequence()
                            .Join(RightSpeakerNodes[iIndex].DOScale(new Vector3(0f, 0f, 0f), 0.1f))
                            .Join(LeftSpeakerNodes[iIndex].DOScale(new Vector3(0f, 0f, 0f), 0.1f))
                        );
                        Sequence.AppendInterval(0.6f * (2 - iIndex));
                    });
                }
            }
        }

        /// <summary>
        /// Each step rotates all faces together to a z angle: 5° in 0.1 s, 10° in 0.2 s, then back
        /// to 0° in 0.1 s, for a 0.4 s loop.
        /// </summary>
        protected void DOPlay_DogFaces()
        {
            if (DogFaces != null && DogFaces.Length > 0)
            {
                Action<DG.Tweening.Sequence, float, float> CreateStep = (Sequence, z, time) =>
                {
                    var descendantSequence = DG.Tweening.DOTween.Sequence();
                    for (var i = 0; i < DogFaces.Length; i++)
                    {
                        descendantSequence.Join(DogFaces[i].DOLocalRotate(new Vector3(0f, 0f, z), time).SetEase(DG.Tweening.Ease.InSine));
                    }
                    Sequence.Append(descendantSequence);
                };

                // Zeroes every face before building the loop, so it starts level.
                for (var i = 0; i < DogFaces.Length; i++)
                {
                    DogFaces[i].transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                }

                PlaySequence("Dooper_DogFaces", Sequence =>
                {
                    CreateStep(Sequence, 5f, 0.1f);
                    CreateStep(Sequence, 10f, 0.2f);
                    CreateStep(Sequence, 0f, 0.1f);
                });
            }
        }

        /// <summary>
        /// Advances one electric frame every 0.04 s, which is 25 frame changes per second.
        /// </summary>
        protected void DOPlay_WireElectric()
        {
            if (ElectricFrame != null && ElectricFrame.Length > 0)
            {
                PlaySequence("Dooper_WireFrame", sequence =>
                {
                    sequence.AppendCallback(NextElectricFrame);
                    sequence.AppendInterval(0.04f);
                });
            }
        }

        /// <summary>
        /// Steps to the next pult light every 0.1 s.
        /// </summary>
        protected void DOPlay_Pult()
        {
            if (PultLights != null && PultLights.Length > 0)
            {
                PlaySequence("Dooper_PultFrame", sequence =>
                {
                    sequence.AppendCallback(NextPultFrame);
                    sequence.AppendInterval(0.1f);
                });
            }
        }

        /// <summary>
        /// Swings the shoe to 10°, across to −10°, then back to 0° over 0.3 + 0.6 + 0.3 = 1.2 s.
        /// DORotate drives world rotation, not local rotation.
        /// </summary>
        protected void DOPlay_HangingShoe()
        {
            if (HangingShoe != null)
            {
                PlaySequence("Dooper_HangingShoe", Sequence =>
                {
                    Sequence.Append(HangingShoe.DORotate(new Vector3(0f, 0f, 10f), 0.3f).SetEase(DG.Tweening.Ease.InSine));
                    Sequence.Append(HangingShoe.DORotate(new Vector3(0f, 0f, -10f), 0.6f).SetEase(DG.Tweening.Ease.InSine));
                    Sequence.Append(HangingShoe.DORotate(new Vector3(0f, 0f, 0f), 0.3f).SetEase(DG.Tweening.Ease.InSine));
                });
            }
        }

        /// <summary>
        /// Fades the glow through each configured color for 1.6 s each, so 3 colors give a 4.8 s
        /// loop. Every step updates the particle color as it runs.
        /// </summary>
        protected void DOPlay_CandyMachine()
        {
            if (CandyMachineGlow != null && CandyMachineGlowColors != null && CandyMachineGlowColors.Length > 0)
            {
                PlaySequence("Dooper_CandyMachineGlow", Sequence =>
                {
                    for (var i = 0; i < CandyMachineGlowColors.Length; i++)
                    {
                        Sequence.Append(CandyMachineGlow.DOColor(CandyMachineGlowColors[i], 1.6f).OnUpdate(CandyMachineColorChanged));
                    }
                });

                // The glow object is shown here and hidden again by DOStop_CandyMachine.
                CandyMachineGlow.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Toggles the car lights every 1.6 s, so a full on-off cycle takes 3.2 s.
        /// </summary>
        protected void DOPlay_CarLights()
        {
            if (CarLights != null)
            {
                PlaySequence("Dooper_CarLights", Sequence =>
                {
                    Sequence.AppendCallback(ToggleCarLights);
                    Sequence.AppendInterval(1.6f);
                });
            }
        }

        /// <summary>
        /// Each step scales every speaker on y and moves the move-in-place assets to local y =
        /// scale − 1. So 1.05 gives 0.05, 0.95 gives −0.05 and 1 gives 0, over 0.1, 0.2 and 0.1 s.
        /// SpeakerMoveInPlaceAssets must be assigned whenever SpeakerScaleAssets has entries.
        /// </summary>
        protected void DOPlay_Speakers()
        {
            if (SpeakerScaleAssets != null && SpeakerScaleAssets.Length > 0)
            {
                Action<DG.Tweening.Sequence, float, float> CreateScaleSequence = (Sequence, yScale, duration) =>
                {
                    var moveInPlaceScale = yScale - 1f;
                    var descendantSequence = DG.Tweening.DOTween.Sequence();
                    for (var i = 0; i < SpeakerScaleAssets.Length; i++)
                    {
                        descendantSequence.Join(SpeakerScaleAssets[i].DOScaleY(yScale, duration).SetEase(DG.Tweening.Ease.InSine));
                    }
                    for (var i = 0; i < SpeakerMoveInPlaceAssets.Length; i++)
                    {
                        descendantSequence.Join(SpeakerMoveInPlaceAssets[i].DOLocalMoveY(moveInPlaceScale, duration).SetEase(DG.Tweening.Ease.InSine));
                    }
                    Sequence.Append(descendantSequence);
                };

                PlaySequence("Dooper_Speakers", Sequence =>
                {
                    CreateScaleSequence(Sequence, 1.05f, 0.1f);
                    CreateScaleSequence(Sequence, 0.95f, 0.2f);
                    CreateScaleSequence(Sequence, 1f, 0.1f);
                });
            }
        }

        /// <summary>
        /// Shows the vignette only if it is currently hidden.
        /// </summary>
        protected void DOPlay_Vignette()
        {
            if (GameScene.ControllerSettings.VignetteController.IsHidden)
            {
                GameScene.ControllerSettings.VignetteController.ShowVignette();
            }
        }
        #endregion
        #region
        /// <summary>
        /// Kills the speaker loop, then restores unit scale on the speakers and the local origin on
        /// the move-in-place assets.
        /// </summary>
        protected void DOStop_Speakers()
        {
            if (SpeakerScaleAssets != null && SpeakerScaleAssets.Length > 0)
            {
                StopSequence("Dooper_Speakers");

                for (var i = 0; i < SpeakerScaleAssets.Length; i++)
                {
                    SpeakerScaleAssets[i].localScale = new Vector3(1f, 1f, 1f);
                }

                for (var i = 0; i < SpeakerMoveInPlaceAssets.Length; i++)
                {
                    SpeakerMoveInPlaceAssets[i].localPosition = new Vector3(0f, 0f, 0f);
                }
            }
        }
        /// <summary>
        /// Kills each node loop by the same index-suffixed id used to start it. Both node arrays
        /// must be assigned, and the right one must be at least as long as the left.
        /// </summary>
        protected void DOStop_SpeakerNodes()
        {
            for (var i = 0; i < LeftSpeakerNodes.Length; i++)
            {
                StopSequence("Dooper_Speaker_Nodes" + i.ToString());
                LeftSpeakerNodes[i].localScale = new Vector3(0f, 0f, 0f);
                RightSpeakerNodes[i].gameObject.SetActive(false);
            }
        }
        protected void DOStop_DogFaces()
        {
            if (DogFaces != null && DogFaces.Length > 0)
            {
                StopSequence("Dooper_DogFaces");

                for (var i = 0; i < DogFaces.Length; i++)
                {
                    DogFaces[i].localRotation = Quaternion.Euler(0f, 0f, 0f);
                }
            }
        }
        /// <summary>
        /// Kills the frame loop and hides all frames; the frame index is kept.
        /// </summary>
        protected void DOStop_WireElectric()
        {
            StopSequence("Dooper_WireFrame");
            ResetElectrictFrame();
        }
        protected void DOStop_Pult()
        {
            StopSequence("Dooper_PultFrame");
            ResetPultFrame();
        }
        protected void DOStop_HangingShoe()
        {
            StopSequence("Dooper_HangingShoe");
        }
        /// <summary>
        /// Stops the color loop and hides the glow object.
        /// </summary>
        protected void DOStop_CandyMachine()
        {
            if (CandyMachineGlow != null)
            {
                StopSequence("Dooper_CandyMachineGlow");
                CandyMachineGlow.gameObject.SetActive(false);
            }
        }
        protected void DOStop_CarLights()
        {
            if (CarLights != null)
            {
                StopSequence("Dooper_CarLights");
                CarLights.SetActive(false);
            }
        }
        /// <summary>
        /// Hides the vignette only if it is currently shown.
        /// </summary>
        protected void DOStop_Vignette()
        {
            if (!GameScene.ControllerSettings.VignetteController.IsHidden)
            {
                GameScene.ControllerSettings.VignetteController.HideVignette();
            }
        }
        #endregion

        /// <summary>
        /// If no tween carries this id, creates an infinitely looping sequence with that id, lets
        /// the caller fill it and plays it. Otherwise it resumes the first existing match if it is
        /// paused. The generator therefore runs once per id until StopSequence kills the sequence.
        /// </summary>
        protected void PlaySequence(string SequenceID, Action<DG.Tweening.Sequence> GenerateCode)
        {
            // Null here means no active tween has this id.
            var tween = DG.Tweening.DOTween.TweensById(SequenceID);
            if (tween == null)
            {
                //Create main sequence
                var sequence = DG.Tweening.DOTween.Sequence()
                    .SetLoops(-1)
                    .SetId(SequenceID);

                //Regenerate
                GenerateCode(sequence);

                //Play
                if (!sequence.IsPlaying())
                {
                    sequence.Play();
                }
            }
            else
            {
                // Only the first match is resumed. This class creates a sequence only when none
                // exists, so one sequence per id is expected.
                var playSequence = tween.First();
                if (!playSequence.IsPlaying())
                {
                    playSequence.Play();
                }
            }
        }

        /// <summary>
        /// Kills every tween with this id, and only when one is active. For speaker nodes the index
        /// suffix must match the one used to start them.
        /// </summary>
        protected void StopSequence(string SequenceID)
        {
            // By default IsTweening also counts paused tweens, so a paused loop is still killed.
            if (DG.Tweening.DOTween.IsTweening(SequenceID))
            {
                DG.Tweening.DOTween.Kill(SequenceID);
            }
        }
    }
}
