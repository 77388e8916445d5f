/*
 * Turns a community code into a server claim and routes the result to the matching popup. A code
 * arrives in one of two ways: through the location state's PendingCode property, which is watched
 * while this component is enabled, or through ProcessCode, which the entry popup calls. Both paths
 * run ProcessCodeAsync, which polls the CodeClaim request until it completes. A response with data
 * goes to CodeClaimSuccessCallBack, which filters the rewards and opens the reward popup. Anything
 * else goes to CodeClaimFailCallBack, which maps the server text to an error code and shows an
 * alert. Each outcome also sends an analytics event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Persisting;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Base;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CommunityCodes {
    public class RedeemCodeController : MonoBehaviourRoutineRunner {

        #region DI
        protected GameSettingsManager             GameSettingsManager;
        protected PlayerStateManager              PlayerStateManager;
        protected AnalyticsManager                AnalyticsManager;
        protected ServerManager                   ServerManager;
        protected GameScene                       GameScene;
        
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, 
            AnalyticsManager analyticsManager, ServerManager serverManager, GameScene gameScene)
        {
            GameSettingsManager           = gameSettingsManager;
            PlayerStateManager            = playerStateManager;
            AnalyticsManager              = analyticsManager;
            ServerManager                 = serverManager;
            GameScene                     = gameScene;
        }
        #endregion

        public void OnEnable() {
            // No subscription is made while the player is in the default location and has not
            // finished the tutorial, so any code queued then stays in PendingCode until a later
            // enable passes this check.
            if (PlayerStateManager.CurrentLocationState.IsDefault && PlayerStateManager.State.TutorialStep.Value < Tutorial.TutorialSteps.Completed)
            {
                return;
            }
            // TakeUntilDisable ends the subscription on disable, so every enable subscribes again
            // and repeats the check above.
            PlayerStateManager.CurrentLocationState.PendingCode
                .TakeUntilDisable(gameObject)
                .Subscribe(Code => {
                    // Null and empty values are skipped, which also absorbs the null that the next
                    // line writes back and the property then emits to this subscriber.
                    if (Code.IsNullOrEmpty()) return;
                    // The property is cleared before the claim starts, because a ReactiveProperty
                    // replays its current value to new subscribers; otherwise a re-enable would
                    // claim the same code again.
                    PlayerStateManager.CurrentLocationState.PendingCode.Value = null;
                    ExecuteRoutine(new Routine(ProcessCodeAsync(Code)));
                }).AddTo(this);
        }

        /// <summary>
        /// Waits one frame at a time until the request's current result reports IsCompleted. If the
        /// enumerator ends before that, neither branch runs, so no popup opens and no callback
        /// fires. The optional callbacks run after the built-in success or failure handling.
        /// </summary>
        protected IEnumerator ProcessCodeAsync(string Code, Action SuccessCallBack = null, Action FailedCallBack = null) {
            var Response = ServerManager.Create<CodeClaim, CodeClaimResponse>()
                .SetCode(Code)
                .Call();
            while (Response.MoveNext() && !Response.Current.IsCompleted) yield return true;
            if (Response.Current.IsCompleted)
            {
                // A completed call with a null Response counts as a failure. Its Error may also be
                // null, and CodeClaimFailCallBack handles that case.
                if (Response.Current.Response != null)
                {
                    CodeClaimSuccessCallBack(Response.Current.Response);
                    SuccessCallBack.Trigger();
                }
                else
                {
                    CodeClaimFailCallBack(Response.Current.Error);
                    FailedCallBack.Trigger();
                }
            }
        }

        /// <summary>
        /// Called by the entry popup. The coroutine runs on GameScene rather than on this
        /// component's routine runner.
        /// </summary>
        public void ProcessCode(string Code, Action SuccessCallBack = null, Action FailedCallBack = null) {
            GameScene.StartCoroutine(ProcessCodeAsync(Code, SuccessCallBack, FailedCallBack));
        }

        #region Response CallBacks

        /// <summary>
        /// Analytics records the code as returned in Response.Code, and the popup gets only the
        /// rewards that FilterRewards keeps.
        /// </summary>
        protected void CodeClaimSuccessCallBack(CodeClaimResponse Response) {
            List<CodeClaimReward> ValidRewards = FilterRewards(Response.Rewards);
            SendAnalyticsEvent("OnCodeClaimed", Response.Code, "Code");
            GameScene.ControllerSettings.PopupManager
                .RedeemCommunityCodeRewardPopup
                .Show(Response.Code, ValidRewards, new PopupTrigger()
                {
                    Priority = PopupTrigger.Priorities.RedeemCodeReward,
                    DelayedExecution = true,
                    HidePreviousPopupOnShow = true,
                    OverrideAutoHideAllowed = false
                });
        }

        protected void CodeClaimFailCallBack(ServerError Error) {
            // A missing error or an empty message is replaced by a text containing "connection",
            // so TransformedErrorCode maps it to INTERNET_ERROR.
            if (Error == null || string.IsNullOrEmpty(Error.ErrorMessage)) 
                Error = new ServerError() {ErrorMessage = "Internet Connection Error"};

            var TransformedErrorMessage = TransformedErrorCode(Error.ErrorMessage);

            GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup.ShowAlert(
                TransformedErrorMessage.ErrorMessage,
                new PopupTrigger() { 
                    Priority = PopupTrigger.Priorities.RedeemCodeReward, 
                    DelayedExecution = true,
                    HidePreviousPopupOnShow = true,
                    OverrideAutoHideAllowed = false
                }
            );
            SendAnalyticsEvent("OnCodeClaimError", TransformedErrorMessage.ErrorCode.ToString(), "ErrorCode");
        }

        #endregion
        /// <summary>
        /// Drops Business rewards whose RewardValue is not a business key in the current location,
        /// and ItemDecoration rewards whose RewardValue matches no ItemID. All other types pass
        /// unchanged, in order. For example, [Gems, Business "x"] with no key "x" gives [Gems].
        /// </summary>
        protected List<CodeClaimReward> FilterRewards(List<CodeClaimReward> Rewards) {
            List<CodeClaimReward> ValidRewards = Rewards.Where(x => {
                if (x.RewardType == RewardType.Business && GameSettingsManager.CurrentLocationSettings.Businesses.GetByKey(x.RewardValue) == null)
                    return false;
                if (x.RewardType == RewardType.ItemDecoration &&
                    !GameSettingsManager.Setting.ItemDecorationsSetting.Where(p => p.ItemID == x.RewardValue).Any())
                    return false;
                return true;
            }).ToList();
            return ValidRewards;
        }

        protected void SendAnalyticsEvent(string EventKey, string Message, string DataKey)
        {
            AnalyticsManager.SendEvent(EventKey, new Dictionary<string, object>() { { DataKey, Message } });
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins, so a message containing both
        /// "not allowed" and "invalid" becomes NOT_ALLOWED. Matching uses the lowercased copy,
        /// while parameters are cut from the original Message and keep their case. With no match,
        /// the ErrorCode keeps its initial value.
        /// </summary>
        protected RedeemCommunityCodeTransformedErrorMessage TransformedErrorCode(string Message) {
            RedeemCommunityCodeTransformedErrorMessage TransformedErrorMessage = new RedeemCommunityCodeTransformedErrorMessage();
            var error = Message.ToLower();
            if (error.Contains("expired"))
            {
                TransformedErrorMessage.ErrorCode = RedeemCommunityCodeErrorCode.EXPIRED;
                // Takes the second-to-last space-separated word: a message ending "... A B" gives
                // "A", and a one-word message gives null.
                var time = Message.Split(' ').Reverse().Skip(1).Take(1).FirstOrDefault();
                TransformedErrorMessage.ErrorMessage.SetParameter("time", time);
            }
            else if (error.Contains("is only valid for")) {
                TransformedErrorMessage.ErrorCode = RedeemCommunityCodeErrorCode.NOT_VALID_FOR_LOCATION;
                // Takes the last space-separated word; a message ending in a space gives an empty
                // string.
                var location = Message.Split(' ').LastOrDefault();
                TransformedErrorMessage.ErrorMessage.SetParameter("location", location);
            }
            else if (error.Contains("not allowed")) {
                TransformedErrorMessage.ErrorCode = RedeemCommunityCodeErrorCode.NOT_ALLOWED;
            }
            else if (error.Contains("invalid"))
            {
                TransformedErrorMessage.ErrorCode = RedeemCommunityCodeErrorCode.INVALID_CODE;
            }
            else if (error.Contains("already"))
            {
                TransformedErrorMessage.ErrorCode = RedeemCommunityCodeErrorCode.ALREADY_CLAIMED;
            }
            else if (error.Contains("connection"))
            {
                TransformedErrorMessage.ErrorCode = RedeemCommunityCodeErrorCode.INTERNET_ERROR;
            }
            return TransformedErrorMessage;
        }
    }
}
