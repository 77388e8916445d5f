/*
 * Keeps one subscription's menu button in step with its state. It shows Activate when the user is
 * not subscribed and Leave while a valid trial runs, along with a trial countdown. Setup stores
 * the setting and controller and applies visibility. Refresh, called from OnEnable, rebuilds three
 * nested reactive chains tagged by level in Disposables. Each callback checks
 * Controller.IsButtonVisible again, and once that turns false it calls Refresh, which clears every
 * chain and hides the object.
 */
namespace MelleVel.Subscription {
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.Subscription.Elements;
using System;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

public class SubscriptionButtonController : MonoBehaviour
{
    public GameObject ButtonActivate;
    public GameObject ButtonLeave;

    public TextMeshProUGUI TextTrialTimer;

    protected SubscriptionMenuController Controller;

    protected SubscriptionCardSetting Setting;

    protected GameSettingsManager GameSettingsManager;
    protected GameScene GameScene;

    protected CompositeDisposableTree Disposables = new CompositeDisposableTree();

    public void Setup(SubscriptionCardSetting Setting, SubscriptionMenuController Controller)
    {
        this.Controller = Controller;
        this.Setting = Setting;

        bool IsVisible = Controller.IsButtonVisible(Setting);

        // A hidden object does not get OnEnable, so Refresh does not run until the button is
        // shown.
        gameObject.SetActiveOptimized(IsVisible);
    }

    public void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        Disposables.Clear();

        // This covers OnEnable firing before Setup, for example when the object starts active. The
        // button then hides itself.
        if (Controller == null || Setting == null)
        {
            gameObject.SetActiveOptimized(false);
            return;
        }

        if (Controller.IsButtonVisible(Setting) == false)
        {
            gameObject.SetActiveOptimized(false);
            return;
        }

        Setting.SubscriptionState.IsSubscribed.TakeUntilDisable(gameObject).Subscribe(IsSubscribed =>
        {
            if (Controller.IsButtonVisible(Setting) == false)
            {
                Refresh();
                return;
            }

            ButtonActivate.SetActiveOptimized(!IsSubscribed);
            // Leave needs both an active subscription and a valid trial. A paid subscription with
            // no trial shows neither button.
            ButtonLeave.SetActiveOptimized(Setting.SubscriptionState.HasValidTrial && IsSubscribed);

            if (IsSubscribed == false)
            {
                Disposables.Clear(1);
                return;
            }

            Setting.SubscriptionState.IsTrial.TakeUntilDisable(gameObject).Subscribe(IsTrial =>
            {
                if (Controller.IsButtonVisible(Setting) == false)
                {
                    Refresh();
                    return;
                }

                // The pushed value is again replaced by HasValidTrial. When no trial is valid,
                // Leave hides and the timer chains are cleared.
                IsTrial = Setting.SubscriptionState.HasValidTrial;
                ButtonLeave.SetActiveOptimized(IsTrial);

                if (IsTrial == false)
                {
                    Disposables.Clear(1);
                    return;
                }

                Setting.SubscriptionState.TrialTimePassed.SampleAsTimer().TakeUntilDisable(gameObject).Subscribe(TimePassed =>
                {
                    if (Controller.IsButtonVisible(Setting) == false)
                    {
                        Refresh();
                        return;
                    }

                    double SecondsRemaining = Setting.SubscriptionState.TrialTimeLeft;

                    // When time runs out, Leave is set from HasValidTrial again and the timer
                    // chain stops, so the text keeps its last value.
                    if (SecondsRemaining <= 0)
                    {
                        ButtonLeave.SetActiveOptimized(Setting.SubscriptionState.HasValidTrial);
                        Disposables.Clear(2);
                        return;
                    }

                    // This formats with ToReadableString(2), unlike the popup, which passes true.
                    TextTrialTimer.SetLocalText(TimeSpan.FromSeconds(SecondsRemaining).ToReadableString(2));
                }).AddTo(Disposables, 2).AddTo(this);
            }).AddTo(Disposables, 1).AddTo(this);
        }).AddTo(Disposables, 0).AddTo(this);
    }

    /// <summary>
    /// Activate and Leave both open the same subscription popup with this setting.
    /// </summary>
    public void OnActivateClicked()
    {
        GameScene.ControllerSettings.PopupManager.SubscriptionPopup.Show(Setting);
    }

    public void OnLeaveClicked()
    {
        GameScene.ControllerSettings.PopupManager.SubscriptionPopup.Show(Setting);
    }

    [Inject]
    public void Construct(GameSettingsManager gameSettingsManager, GameScene gameScene)
    {
        GameSettingsManager = gameSettingsManager;
        GameScene = gameScene;
    }
}
}
