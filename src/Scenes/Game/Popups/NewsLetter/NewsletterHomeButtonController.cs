/*
 * Watches the player's newsletter email while this object is enabled and, for each non-empty
 * value, registers it with the server through a routine. Only one routine runs at a time. A
 * completed registration with a non-null response queues the newsletter reward popup. Nothing is
 * subscribed once the reward has been awarded.
 */
using System;
using System.Collections;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Base;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using MelleVel.State;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.NewsLetter
{
    public class NewsletterHomeButtonController : MonoBehaviourRoutineRunner
    {
        public GameInterfaceBasedVisibility GameInterfaceComponent;
        
        protected Routine ExecutionRoutine;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected ServerManager ServerManager;
        protected GameScene GameScene;

        public void OnEnable()
        {
            // Checked only on enable, so a reward granted while enabled does not end the
            // subscription.
            if (PlayerStateManager.State.NewsletterRewardAwarded)
            {
                return;
            }
            
            PlayerStateManager
                .State
                .NewsletterEmailAddress
                .TakeUntilDisable(gameObject)
                .Subscribe(Email =>
            {
                if (Email.IsNullOrEmpty())
                {
                    return;
                }

                // An email that arrives while a registration is still running is dropped, not
                // queued.
                if (ExecutionRoutine != null &&
                    !ExecutionRoutine.IsCompleted)   {
                    return;
                }
                
                if (ExecutionRoutine == null ||
                    ExecutionRoutine.IsCompleted)
                {
                    ExecutionRoutine = new Routine(GenerateRoutine(Email));
                    ExecuteRoutine(ExecutionRoutine);
                }
            })
                .AddTo(this);
        }

        protected IEnumerator GenerateRoutine(string Email)
        {
            // Records the email as an analytics user property before the server call.
            Amplitude.Instance.setUserProperty("newsletterEmail", Email);
            
            var Response = ServerManager
                .Create<NewsletterAssign, NewsletterAssignResponse>()
                .SetEmail(Email)
                .Call();

            // Steps the request enumerator by hand, yielding one frame per step until it reports
            // completion or runs out.
            while (Response.MoveNext() &&
                   !Response.Current.IsCompleted)
            {
                yield return true;
            }

            if (Response.Current.IsCompleted)
            {
                if (Response.Current.Response != null)
                {
                    // The reward is shown only for a completed call with a non-null Response. A
                    // failed call leaves nothing shown.
                    GameScene.ControllerSettings.PopupManager.NewsletterRewardPopup.Show(new PopupTrigger()
                    {
                        Priority = PopupTrigger.Priorities.NewsletterReward,
                        DelayedExecution = true,
                        HidePreviousPopupOnShow = true
                    });
                }
            }
        }
        
        [Inject]
        public void Construct(PlayerStateManager PlayerStateManager, ServerManager ServerManager, GameScene GameScene)
        {
            this.PlayerStateManager = PlayerStateManager;
            this.ServerManager = ServerManager;
            this.GameScene = GameScene;
        }
    }
}
