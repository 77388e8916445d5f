/*
 * Shows a gold-bar reward that the player claims with a tap. Show pauses state saving, displays
 * the amount and logs analytics, while OnEnable pulses the icon in a looping tween. A single click
 * stops the pulse, flies three gold bars from the icon, credits the metacurrency and, one frame
 * later, hides the popup and releases the save pause. OnDisable kills the tween and clears the
 * claim state for the next showing.
 */
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Monetization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.State;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using MelleVel.State.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace MelleVel.Scenes.Game.Popups.Metacurrency
{
	public class GoldBarRewardPopup : BasePopup
    {
        public Image IconImage;
        public TextMeshProUGUI RewardAmount;

        /// <summary>
        /// Guards OnClick so the reward is credited once per showing; OnDisable clears it.
        /// </summary>
        protected bool AnimationShown;
        protected double RewardQty;
        /// <summary>
        /// Handle from pausing saves in Show, disposed after the claim, so saving stays paused
        /// while the reward is on screen.
        /// </summary>
        protected IDisposable SaveLock;

        protected GameScene GameScene;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;

        public override InventoryFlag HasInventory
        {
            get
            {
                return InventoryFlag.All;
            }

        }

        public override GrowLocationState InventoryState
        {
            get
            {
                return PlayerStateManager.State;
            }
        }

        public override bool IsAllowedClose
        {
            get
            {
                return false;
            }
        }
        
        public void OnEnable()
        {
            IconImage.transform.localScale = new Vector3(1, 1, 1);

            // Loops forever, scaling from 1 to 1.2 and back over 0.7 seconds each way; the id lets
            // OnDisable and OnClick kill it.
            DOTween.Sequence().SetId("GoldBarAnimator").SetLoops(-1)
            .Append(IconImage.transform.DOScale(new Vector3(1.2f, 1.2f, 1), 0.7f).SetEase(Ease.InOutSine))
            .Append(IconImage.transform.DOScale(1, 0.7f).SetEase(Ease.InOutSine))
            .Play();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            DOTween.Kill("GoldBarAnimator");

            AnimationShown = false;
            RewardQty = 0;

            StopCoroutine(ManualHidePopup(3.0f));
        }

        /// <summary>
        /// Without an explicit trigger one is generated from ForceShow. EarnedFrom is logged as the
        /// Placement, and the icon is re-enabled because a previous claim hid it.
        /// </summary>
        public void Show(double RewardValue, bool ForceShow = true, GoldBarEarnedFrom EarnedFrom = GoldBarEarnedFrom.None, PopupTrigger OverrideTrigger = null)
        {
            if(OverrideTrigger == null)
            {
                OverrideTrigger = GenerateTrigger(ForceShow);
            }

            SaveLock = PlayerStateManager.PlayerStateSaveManager.Pause();

            RewardQty = RewardValue;

            RewardAmount.SetLocalText(RewardQty.ToString());

            Dictionary<string, object> Arguments = new Dictionary<string, object>();

            Arguments.AddDictionary(new Dictionary<string, object>()
            {
                {"Amount", RewardValue.ToString()},
                {"Placement", EarnedFrom.ToString()}
            });

            AnalyticsManager.SendEvent("GoldBarsEarned", Arguments);
            IconImage.SetActiveOptimized(true);

            Show(OverrideTrigger);
        }

        public void OnClick()
        {
            if (!AnimationShown)
            {
                // The tween is killed and the scale reset before hiding the icon, so the next
                // pulse starts from 1.
                DOTween.Kill("GoldBarAnimator");
                IconImage.transform.localScale = new Vector3(1, 1, 1);
                IconImage.SetActiveOptimized(false);

                GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldBar(new DooperParameters()
                {
                    StartPosition = IconImage.transform.position,
                    Count = 3
                });

                AnimationShown = true;

                // Credits the stored RewardQty; ManualHidePopup then hides the popup after one
                // frame and releases the save lock.
                PlayerStateManager.AddMetacurrency(RewardQty);

                StartCoroutine(ManualHidePopup(1.5f));
            }
        }

        protected IEnumerator ManualHidePopup(float waitDelay)
        {
            yield return new WaitForEndOfFrame();

            ManualHide();

            SaveLock.SafeDispose();
        }

        /// <summary>
        /// Defaults to true; SetHidePreviousPopupOnShow lets a caller keep the popup underneath
        /// visible.
        /// </summary>
        protected bool mHidePreviousPopupOnShow = true;

        public override bool HidePreviousPopupOnShow
        {
            get
            {
                return mHidePreviousPopupOnShow;
            }
        }

        public void SetHidePreviousPopupOnShow(bool value) {
            mHidePreviousPopupOnShow = value;
        }

        [Inject]
        public void Construct(GameScene gameScene, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager)
        {
            GameScene = gameScene;
            PlayerStateManager = playerStateManager;
            AnalyticsManager = analyticsManager;
        }
    }
}
