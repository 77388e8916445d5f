/*
 * Moves a harvest truck or boat between three stops, shows which load it carries, and hands clicks
 * and input to the scene's harvest controller. Each stop comes from a Transform set on this object
 * when one is assigned, and otherwise from the controller's stored position. DOMoveIn and
 * DOMoveOut return DOTween sequences to the caller. Each sequence snaps the container to its
 * start, sets IsMoving, triggers the animator and sound, tweens for two seconds, then stops the
 * animation and clears IsMoving. Construct must run before these are used, because they rely on
 * the injected scene and sound manager.
 */
using UnityEngine;
using Zenject;
using MelleVel.Extensions;
using MelleVel.Sound;
using MelleVel.Common;
using MelleVel.Common.Interfaces;
using DG.Tweening;

namespace MelleVel.Scenes.Game.Elements.Harvest
{
    public class HarvestVehicle : MonoBehaviour, IInteractable
    {
        public bool DisableUIWhenClicked { get { return false; } }
        public Transform TruckContainer;
        public SortingGroupContainer TruckSortingOrder;
        public OpacityContainer HighlightOpacityContainer;
        public Transform Highlight;
        public GameObject TriggerRoot;
        public GameObject CashPile;
        public GameObject WeedPile;
        public Transform PlaceHolder;
        public Animator TruckAnimator;
        public GameObject BoatMoveEffect; //Just For Boat Animation

        public Transform TruckComePosition;

        public Transform TruckAvailablePosition;

        public Transform TruckGonePosition;

        protected GameScene GameScene;
        protected SoundManager SoundManager;

        [Inject]
        public void Construct(GameScene gameScene, SoundManager soundManager)
        {
            GameScene = gameScene;
            SoundManager = soundManager;
        }

        /// <summary>
        /// This property is write-only. Cash shows only the cash pile, Weed shows only the weed
        /// pile, and Empty hides both.
        /// </summary>
        public LoadedStates LoadedState {
            set
            {
                CashPile.gameObject.SetActive(value == LoadedStates.Cash);
                WeedPile.gameObject.SetActive(value == LoadedStates.Weed);
            }
        }

        public enum Positions
        {
            Start,
            Available,
            End
        }

        /// <summary>
        /// Each case prefers this object's own Transform, so a single vehicle can have its own
        /// route, and falls back to the controller's shared Vector3. The initial value matches the
        /// Start fallback.
        /// </summary>
        protected Vector3 GetPositionVector(Positions position)
        {
            Vector3 retVal = GameScene.ControllerSettings.HarvestController.TruckComePosition;
            switch (position) {
            case Positions.Start:
                if(TruckComePosition != null)
                {
                    retVal = TruckComePosition.position;
                }
                else
                {
                    retVal = GameScene.ControllerSettings.HarvestController.TruckComePosition;
                }
                break;
            case Positions.Available:
                if(TruckAvailablePosition != null)
                {
                    retVal = TruckAvailablePosition.position;
                }
                else
                {
                    retVal = GameScene.ControllerSettings.HarvestController.TruckAvailablePosition;
                }
                break;
            case Positions.End:
                if(TruckGonePosition != null)
                {
                    retVal = TruckGonePosition.position;
                }
                else
                {
                    retVal = GameScene.ControllerSettings.HarvestController.TruckGonePosition;
                }
                break;
            }
            return retVal;
        }

        public void SetPosition(Positions position)
        {
            TruckContainer.position = GetPositionVector (position);
        }

        /// <summary>
        /// Set true in the opening callback and false only in the closing callback of DOMoveIn or
        /// DOMoveOut, so it stays true for as long as a sequence has not reached its end.
        /// </summary>
        public bool IsMoving { get; private set; }

        /// <summary>
        /// The Available target is computed when this method is called, but the snap to Start
        /// happens only when the first callback runs.
        /// </summary>
        public Sequence DOMoveIn()
        {
            return DOTween.Sequence()
                .AppendCallback(() => {
                    IsMoving = true;
                    SoundManager.TriggerEvent("OnHarvestTruckMovesIn", Fabric.EventAction.PlaySound);
                    SetPosition (Positions.Start);
                    BoatMoveEffect.SetActiveOptimized(false);
                    TruckAnimator.SetTrigger ("Start");
                    BoatMoveEffect.SetActiveOptimized(true);
                })
                .Append(TruckContainer.DOMove (GetPositionVector(Positions.Available), 2f).SetEase (Ease.OutSine))
                .AppendCallback (() => {
                    TruckAnimator.SetTrigger ("Stop");
                    BoatMoveEffect.SetActiveOptimized(false);
                    IsMoving = false;
                });
        }

        /// <summary>
        /// Mirror of DOMoveIn. It starts from Available and accelerates out to End with InSine over
        /// two seconds, and is returned for the caller to play or chain.
        /// </summary>
        public Sequence DOMoveOut()
        {
            return DOTween.Sequence ()
                .AppendCallback(() => {
                    IsMoving = true;
                    SoundManager.TriggerEvent("OnHarvestTruckMovesOut", Fabric.EventAction.PlaySound);
                    SetPosition (Positions.Available);
                    TruckAnimator.SetTrigger ("Start");
                    BoatMoveEffect.SetActiveOptimized(true);
                })
                .Append(TruckContainer.DOMove (GetPositionVector(Positions.End), 2f).SetEase (Ease.InSine))
                .AppendCallback (() => {
                    TruckAnimator.SetTrigger ("Stop");
                    BoatMoveEffect.SetActiveOptimized(false);
                    IsMoving = false;
                });
        }

        public enum LoadedStates
        {
            Empty,
            Weed,
            Cash
        }

        /// <summary>
        /// Neither clicks nor drag input are handled here. Both are passed straight to the harvest
        /// controller together with the interface mode.
        /// </summary>
        public void Clicked(GameInterfaceType gameplayMode)
        {
            GameScene.ControllerSettings.HarvestController.Clicked(gameplayMode);
        }
        public void Interact(InputStates inputState, GameInterfaceType gameplayMode)
        {
            GameScene.ControllerSettings.HarvestController.Interact(inputState, gameplayMode);
        }
    }
}
