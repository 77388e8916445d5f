/*
 * Runs the subscription menu on the home screen and decides when subscription popups appear. On
 * enable it schedules an offer popup for the first valid subscription the player neither holds nor
 * has seen, once that subscription's skin has loaded. It also shows a reward popup whenever a
 * subscription has rewards to claim. These subscriptions end when the GameObject is disabled. When
 * the base class refreshes the layout, it hides the free gems button while any card shows a leave
 * button.
 */
using System;
using System.Linq;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Subscription;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Subscription.Elements
{
    public class SubscriptionHomeController : SubscriptionMenuController
    {
        public GameInterfaceBasedVisibility GameInterfaceComponent;

        /// <summary>
        /// Pending auto-show timer; it is replaced each time a popup is scheduled, so at most one
        /// is waiting.
        /// </summary>
        protected IDisposable CachedTimer;

        /// <summary>
        /// Handle from hiding the free gems button; it is non-null while this controller keeps the
        /// button hidden.
        /// </summary>
        protected IDisposable FreeGemsButtonLock;
        
        protected GameSettingsManager GameSettingsManager;
        protected GameScene GameScene;

        public void OnEnable()
        {
            SchedulePopup();
            Setup();
            foreach (var Subscription in SubscriptionManager.SubscriptionSettingCollection)
            {
                Subscription.SubscriptionState
                    .ClaimableCount
                    .TakeUntilDisable(gameObject)
                    .Subscribe(ClaimCount =>
                    {
                        // Any positive count shows the reward popup, delayed, with priority and
                        // hiding any popup already shown; every new positive value shows it again.
                        if (ClaimCount > 0)
                        {
                            GameScene.ControllerSettings.PopupManager.SubscriptionPopup.Show(new PopupTrigger()
                            {
                                Priority = PopupTrigger.Priorities.SubscriptionReward,
                                DelayedExecution = true,
                                HidePreviousPopupOnShow = true
                            }, Subscription);
                        }
                    })
                    .AddTo(this);
            }
        }

        public void SchedulePopup()
        {
            // No offer popup is scheduled while the current location's tutorial is active.
            if (PlayerStateManager.CurrentLocationState.IsTutorialActive == true)
            {
                return;
            }

            // Picks the first setting, in collection order, that is valid, not subscribed and not
            // yet shown.
            var FirstSubscription = SubscriptionManager.SubscriptionSettingCollection
                                                       .Where(Subscription => Subscription.IsValid == true &&
                                                                              Subscription.SubscriptionState.IsSubscribed.Value == false &&
                                                                              Subscription.SubscriptionState.IsShown == false)
                                                       .FirstOrDefault();

            if ( FirstSubscription == null)
            {
                return;
            }

            // Scheduling waits for the first non-null skin, and the wait ends if the GameObject is
            // disabled first.
            FirstSubscription.SkinLoader
                .Skin
                .TakeUntilDisable(gameObject)
                .Where(x => x != null)
                .FirstOrDefault()
                .SubscribeWithState(FirstSubscription, (Skin, Setting) =>
                {
                    if (Skin == null)
                    {
                        return;
                    }
                    SchedulePopup(Setting);
                })
                .AddTo(this);
        }

        protected void SchedulePopup(SubscriptionCardSetting SubscriptionSetting)
        {
            // These checks run again because the skin can arrive later, after the object was
            // disabled, after a harvest this session, or after the popup was already shown.
            if (gameObject.activeInHierarchy == false)
            {
                return;
            }

            if ( GameScene.ControllerSettings.HarvestController.HasHarvestedThisSession == true )
            {
                return;
            }

            if ( SubscriptionSetting.SubscriptionState.IsShown == true )
            {
                return;
            }

            // Any earlier timer is disposed before a new one starts; the delay in seconds comes
            // from AutoShowSubscription in the current location defaults.
            CachedTimer.SafeDispose();
            CachedTimer = Observable.Timer(TimeSpan.FromSeconds(GameSettingsManager.CurrentLocationDefaults.AutoShowSubscription))
                                    .TakeUntilDisable(gameObject)
                                    .SubscribeWithState(SubscriptionSetting, (_, Setting) =>
                                    {
                                        GameScene.ControllerSettings.PopupManager.SubscriptionPopup.Show(Setting);
                                    })
                                    .AddTo(this);
        }

        /// <summary>
        /// On the home screen a card's button is shown only when its trial button is marked
        /// visible.
        /// </summary>
        public override bool IsButtonVisible(SubscriptionCardSetting SubscriptionSetting)
        {
            return SubscriptionSetting.IsTrialButtonVisible;
        }

        protected override void OnLayoutRefreshed()
        {
            // True when any card has both its own GameObject and its leave button active; missing
            // references along the chain count as not active.
            var AnyActiveLeaveButton = SubscriptionsButtons.Any(x => x.Value != null &&
                                                                     x.Value.gameObject != null &&
                                                                     x.Value.gameObject.activeSelf == true &&
                                                                     x.Value.ButtonLeave != null &&
                                                                     x.Value.ButtonLeave.gameObject != null &&
                                                                     x.Value.ButtonLeave.activeSelf == true);

            if (AnyActiveLeaveButton == true)
            {
                // The override is taken only once, so repeated layout refreshes don't stack locks.
                if (FreeGemsButtonLock == null)
                {
                    FreeGemsButtonLock = GameScene.LayoutReferences.FreeGemsButtonController.GameInterfaceComponent.SetOverrideActive(false);
                }
            }
            else
            {
                // Disposing the lock releases this controller's hide override on the free gems
                // button, and clearing the field lets a later refresh take it again.
                FreeGemsButtonLock.SafeDispose();
                FreeGemsButtonLock = null;
            }
        }

        [Inject]
        public void Construct(GameSettingsManager GameSettingsManager, GameScene GameScene)
        {
            this.GameSettingsManager = GameSettingsManager;
            this.GameScene = GameScene;
        }
    }
}
