/*
 * Lets the player choose between the local game state and each conflicting cloud save. Show
 * refills pooled panels: one local panel wired to ResolveSave, then one per other state wired to
 * ResolveLoad. A choice is confirmed through the game scene's confirmation popup when a GameScene
 * is active. After that, the buttons are disabled and a force save or force load is sent to the
 * save manager. A failure re-enables the buttons, and a successful save hides the popup. Neither
 * automatic nor manual hiding is allowed, so the player must resolve the conflict here.
 */
using System;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements;
using MelleVel.State;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CloudConflict
{
    public class CloudConflictPopup : BasePopup
    {
        public StateComponent PresetComponent;

        protected ComponentPooler mStateComponentPooler;

        public Transform PanelsContainer;

        protected PlayerStateManager PlayerStateManager;
        protected StageManager StageManager;
        protected DiContainer DiContainer;

        public override bool IsAutoHideTriggerAllowed
        {
            get { return false; }
        }

        public override ReactiveBool IsManualHideTriggerAllowed
        {
            // A new ReactiveBool holding false is returned on every read.
            get { return new ReactiveBool(false); }
        }

        protected ComponentPooler StateComponent
        {
            get
            {
                // Created lazily on first access, after Construct has set DiContainer, which the
                // pooler needs to instantiate panels.
                return mStateComponentPooler ??
                       (mStateComponentPooler =
                           ComponentPooler.Create<StateComponent>(
                               DiContainer, PanelsContainer, PresetComponent, 2));
            }
        }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, StageManager StageManager, DiContainer diContainer)
        {
            this.PlayerStateManager = playerStateManager;
            this.StageManager = StageManager;
            this.DiContainer = diContainer;
        }

        public void Show(StateSaveResponse State)
        {
            // Sweep runs before any panel is created, and the local panel is created ahead of the
            // remote ones.
            StateComponent.Sweep();
            StateComponent.CreateObject<StateComponent>(
                (e) => { e.SetupForLocal(ResolveSave); });

            State.OtherStates.ForEach(
                (ConflictingState) =>
                {
                    StateComponent.CreateObject<StateComponent>(
                        (e) => { e.Setup(ConflictingState, ResolveLoad); });
                });

            Show(true);
        }

        public void OnEnable()
        {
            RestoreButtons();
            // Two frames after enabling, the layout group's spacing is nudged up and back to its
            // old value, which marks the layout for rebuild once the panels exist; AddTo(this)
            // ends the subscription with this object.
            Observable.TimerFrame(2)
                .Subscribe(_ =>
                {
                    var ls = Container.GetComponent<UnityEngine.UI.HorizontalOrVerticalLayoutGroup>();
                    ls.spacing += 0.01f;
                    ls.spacing -= 0.01f;
                }).AddTo(this);
        }

        protected void ResolveLoad(ConflictingState LoadState)
        {
            TakeConfirmation(() =>
            {
                DisableButtons();
                // Unlike ResolveSave, no success callback is passed, so this popup does not hide
                // itself after a load.
                PlayerStateManager.PlayerStateSaveManager.ResolveConflict(
                    StateSaveAction.ForceLoad(LoadState), null, FailedCallBack);
            });
        }

        protected void ResolveSave()
        {
            TakeConfirmation(() =>
            {
                DisableButtons();
                PlayerStateManager.PlayerStateSaveManager
                    .ResolveConflict(
                        StateSaveAction.ForceSave(),
                        this.SuccessCallBack, FailedCallBack);
            });
        }

        protected void TakeConfirmation(Action CallBack)
        {
            if (StageManager.ActiveScene is GameScene)
            {
                var GameScene = (StageManager.ActiveScene as GameScene);
                // The action runs only if the player accepts; since DisableButtons is inside the
                // action, declining leaves the panels clickable.
                GameScene.ControllerSettings
                    .PopupManager.CurrencyConfirmationPopup
                    .SetAcceptCallBack(CallBack)
                    .Show("[#Popups.Cloud.Confirm]");
            }
            else
            {
                // Outside a GameScene there is nothing to host the confirmation, so the action
                // runs at once.
                CallBack.Trigger();
            }
        }

        protected void SuccessCallBack()
        {
            ManualHide();
        }

        protected void FailedCallBack(ServerError obj)
        {
            // The error is ignored; the buttons are re-enabled so the player can choose again.
            RestoreButtons();
        }
    }
}
