/*
 * Hosts the activate and rewards panels for one subscription inside a popup, and Setup passes both
 * the popup owner and the setting down. While enabled, it shows the rewards panel only when
 * ClaimableCount is above zero and shows the activate panel otherwise.
 */
namespace MelleVel.Subscription {
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.Subscription.Popup;
using System;
using UnityEngine;
using UniRx;
using Extensions;

public class SubscriptionComponent : MonoBehaviour
{
    public SubscriptionActivateComponent ContainerSubscriptionActivate;
    public SubscriptionRewardComponent ContainerSubscriptionRewards;

    protected SubscriptionCardSetting SubscriptionSetting { get; set; }

    public SubscriptionPopup ParentPopup { get; protected set; }

    protected CompositeDisposable LayoutDisposables = new CompositeDisposable();

    public void Setup(SubscriptionPopup ParentPopup, SubscriptionCardSetting SubscriptionSetting)
    {
        this.ParentPopup = ParentPopup;
        this.SubscriptionSetting = SubscriptionSetting;

        ContainerSubscriptionActivate.Setup(this, SubscriptionSetting);
        ContainerSubscriptionRewards.Setup(this, SubscriptionSetting);
    }

    public void OnEnable()
    {
        RefreshLayout();
    }

    protected void RefreshLayout()
    {
        // Clearing first stops an earlier enable's subscription from running twice.
        LayoutDisposables.Clear();

        SubscriptionSetting.SubscriptionState.ClaimableCount.TakeUntilDisable(gameObject).Subscribe(ClaimCount =>
        {
            // For example, a count of 0 shows activate, and a count of 2 shows rewards until they
            // are claimed.
            bool HasClaimable = ClaimCount > 0;

            ContainerSubscriptionRewards.SetActiveOptimized(HasClaimable);
            ContainerSubscriptionActivate.SetActiveOptimized(!HasClaimable);
        }).AddTo(LayoutDisposables).AddTo(this);
    }

    public void ManualHide()
    {
        ParentPopup.ManualHide();
    }
}
}
