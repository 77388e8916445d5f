/*
 * Builds and refreshes the subscription buttons of a menu, one per subscription setting that
 * passes IsButtonVisible. Setup hides every cached button, then either reuses the cached button
 * for a setting's Key or waits for the setting's skin and instantiates its button prefab under
 * this transform through the DiContainer. Buttons are cached by Key in SubscriptionsButtons and
 * kept across calls. Construct must run before Setup. Subclasses can narrow visibility and react
 * to layout changes through the virtual hooks.
 */
using System.Collections.Generic;
using MelleVel.Extensions;
using MelleVel.IAP;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.State;
using MelleVel.Subscription;
using UniRx;
using UnityEngine;
using Zenject;
using ModestTree;

namespace MelleVel.Subscription.Elements
{
    public class SubscriptionMenuController : MonoBehaviour
    {
        protected SubscriptionManager SubscriptionManager;
        protected PlayerStateManager PlayerStateManager;
        protected DiContainer DiContainer;

        protected Dictionary<string, SubscriptionButtonController> SubscriptionsButtons = new Dictionary<string, SubscriptionButtonController>();
        protected CompositeDisposable InitializersDisposables = new CompositeDisposable();

        [Inject]
        public void Construct(SubscriptionManager SubscriptionManager, PlayerStateManager PlayerStateManager, DiContainer DiContainer)
        {
            this.SubscriptionManager = SubscriptionManager;
            this.PlayerStateManager = PlayerStateManager;
            this.DiContainer = DiContainer;
        }

        public void Setup()
        {
            if (PlayerStateManager.CurrentLocationState.IsTutorialActive)
                return;

            // Clear disposes skin waits still pending from an earlier Setup, so a late skin cannot
            // add a second button for the same key, which Dictionary.Add would reject.
            InitializersDisposables.Clear();

            // Deactivate all buttons
            SubscriptionsButtons.ForEach(Button => Button.Value.SetActiveOptimized(false));

            // Layout Refreshed event
            OnLayoutRefreshed();

            // Create new buttons for all existing subscriptions
            SubscriptionManager.SubscriptionSettingCollection.ForEach(Setting =>
            {
                if (!IsButtonVisible(Setting))
                    return;

                // A cached button is set up again instead of being instantiated a second time.
                if (SubscriptionsButtons.ContainsKey(Setting.Key))
                    SetupSubscriptionButton(SubscriptionsButtons[Setting.Key], Setting);
                else
                {
                    // Waits for the first non-null skin; TakeUntilDisable ends the wait if this
                    // object is disabled first.
                    Setting.SkinLoader.Skin.TakeUntilDisable(gameObject).Where(x => x != null).FirstOrDefault().Subscribe(SubscriptionSkin =>
                    {
                        // FirstOrDefault yields null when the stream completes without a skin, for
                        // example after a disable.
                        if (SubscriptionSkin == null)
                            return;

                        SubscriptionButtonController SubscriptionButton = DiContainer.InstantiatePrefabForComponent<SubscriptionButtonController>(SubscriptionSkin.ButtonController, transform);
                        SubscriptionsButtons.Add(Setting.Key, SubscriptionButton);
                        SetupSubscriptionButton(SubscriptionsButtons[Setting.Key], Setting);
                    }).AddTo(InitializersDisposables).AddTo(this);
                }
            });
        }

        /// <summary>
        /// Each button is moved to first sibling, so the setting processed last ends up at the top.
        /// </summary>
        protected void SetupSubscriptionButton(SubscriptionButtonController ButtonController, SubscriptionCardSetting Setting)
        {
            // Move Item at first sibling
            ButtonController.transform.SetAsFirstSibling();

            // Setup Button
            ButtonController.Setup(Setting, this);

            // Layout has been refreshed
            OnLayoutRefreshed();
        }

        /// Evaluate if the subscription setting can be displayed in the UI
        public virtual bool IsButtonVisible(SubscriptionCardSetting SubscriptionSetting)
        {
            // Defers to the setting, which checks the player's user group and the subscription
            // state; subclasses can add conditions.
            if (!SubscriptionSetting.IsButtonVisible)
                return false;

            return true;
        }

        /// <summary>
        /// Empty here; it runs once per Setup and again after each button is set up.
        /// </summary>
        protected virtual void OnLayoutRefreshed()
        {
        }
    }
}
