/*
 * Shows the offer for one subscription and keeps it in step with that subscription's state. Setup
 * fills the reward rows, the buy-button text with trial length and price, the trial-availability
 * panels and the bundled decoration cards. OnEnable then watches the state and swaps the buy and
 * leave panels, and it runs a trial countdown. Setup must run before the object is enabled,
 * because OnEnable reads SubscriptionSetting. The three nested reactive chains are tagged with
 * levels 0, 1 and 2 in Disposables. An inner chain can then be cleared on its own while the outer
 * ones keep running.
 */
namespace MelleVel.Subscription {
using MelleVel.Assets;
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.ItemDecoration.Settings;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.Subscription.Elements;
using ModestTree;
using System;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

public class SubscriptionActivateComponent : MonoBehaviour
{
    public SubscriptionDecorationCard PresetDecorationCard;
    public RectTransform ContainerDecorations;

    public GameObject ContainerGoldJars;
    public GameObject ContainerGems;
    public GameObject ContainerProfitMultiplier;
    public GameObject ContainerIdleIncomeMultiplier;

    public LocalizedText[] TextBuyButton;
    public LocalizedText TextGoldJarsDesc;
    public LocalizedText TextGemsDesc;
    public LocalizedText TextProfitMultiplierTitle;
    public LocalizedText TextIdleIncomeMultiplierTitle;

    public GameObject ContainerBuy;
    public GameObject ContainerLeave;

    public GameObject[] ContainerHasTrial;
    public GameObject[] ContainerHasNoTrial;

    public GameObject[] ContainerWouldHaveTrial;
    public GameObject[] ContainerWouldNotHaveTrial;

    public TextMeshProUGUI TextTrialTimer;

    protected ComponentPooler mItemsPooler;

    protected GameSettingsManager GameSettingsManager;
    protected DiContainer DiContainer;

    protected IAP.IAPManager IAPManager;

    protected GameScene GameScene;

    protected CompositeDisposableTree Disposables = new CompositeDisposableTree();

    /// <summary>
    /// The pooler is built on first access and needs DiContainer from Construct. Reading it before
    /// injection passes a null container.
    /// </summary>
    public ComponentPooler ItemsPooler
    {
        get
        {
            if (mItemsPooler == null)
            {
                mItemsPooler = ComponentPooler.Create<SubscriptionDecorationCard>(DiContainer, ContainerDecorations, PresetDecorationCard, 1);
            }

            return mItemsPooler;
        }
    }

    /// <summary>
    /// Each reward flag is true only for a strictly positive amount. A zero or negative amount
    /// hides that reward's container in Setup.
    /// </summary>
    protected bool HasGemsReward => SubscriptionSetting.Gems > 0;
    protected bool HasProfitMultiplier => SubscriptionSetting.ProfitMultiplier > 0;
    protected bool HasIdleIncomeMultiplier => SubscriptionSetting.IdleIncomeMultiplier > 0;
    protected bool HasGoldJars => SubscriptionSetting.GoldJars > 0;

    protected SubscriptionCardSetting SubscriptionSetting { get; set; }
    protected SubscriptionComponent ParentComponent { get; set; }

    public void Setup(SubscriptionComponent ParentComponent, SubscriptionCardSetting SubscriptionSetting)
    {
        this.ParentComponent = ParentComponent;
        this.SubscriptionSetting = SubscriptionSetting;

        ContainerGems.SetActiveOptimized(HasGemsReward);
        ContainerGoldJars.SetActiveOptimized(HasGoldJars);
        ContainerProfitMultiplier.SetActiveOptimized(HasProfitMultiplier);
        ContainerIdleIncomeMultiplier.SetActiveOptimized(HasIdleIncomeMultiplier);

        if (HasGoldJars)
            TextGoldJarsDesc.SetParameter("count", SubscriptionSetting.GoldJars.ToString());

        if (HasGemsReward)
            TextGemsDesc.SetParameter("gems", SubscriptionSetting.Gems.ToString());

        if (HasProfitMultiplier)
            TextProfitMultiplierTitle.SetParameter("multiplier", SubscriptionSetting.ProfitMultiplier.ToString());

        if (HasIdleIncomeMultiplier)
            TextIdleIncomeMultiplierTitle.SetParameter("multiplier", SubscriptionSetting.IdleIncomeMultiplier.ToString());

        // Every buy label gets the same two parameters. TrialDuration is read as seconds and
        // turned into readable text, and the price comes from IAPManager for this setting.
        TextBuyButton.ForEach((Button) =>
        {
            Button.SetParameters(new System.Collections.Generic.Dictionary<string, string>()
            {
                { "days", TimeSpan.FromSeconds(SubscriptionSetting.TrialDuration).ToReadableString(true) },
                { "price", IAPManager.GetPrice(SubscriptionSetting) }
            });
        });

        // When HadUsedTrial is set, a new purchase would get no trial, so the would-not-have-trial
        // containers show and the would-have-trial ones hide.
        bool hasTrial = SubscriptionSetting.SubscriptionState.HadUsedTrial;

        ContainerWouldHaveTrial.SetActiveOptimized(!hasTrial);
        ContainerWouldNotHaveTrial.SetActiveOptimized(hasTrial);

        // The decorations container is hidden first and shown again only inside the loop. With no
        // bundled decorations it stays hidden.
        ItemsPooler.Sweep();
        ContainerDecorations.SetActiveOptimized(false);

        SubscriptionSetting.BundledDecorations.ForEach((Item) =>
        {
            ItemsPooler.CreateObject<SubscriptionDecorationCard, ItemDecorationSetting>((Card, Setting) =>
            {
                Card.Setup(Setting);
            }, Item);

            ContainerDecorations.SetActiveOptimized(true);
        });
    }

    public void OnEnable()
    {
        // Clearing here stops chains left over from an earlier enable from running next to the new
        // ones.
        Disposables.Clear();

        // The outer chain toggles buy and leave. When the user is not subscribed, it clears level
        // 1 so that trial tracking stops.
        SubscriptionSetting.SubscriptionState.IsSubscribed.TakeUntilDisable(gameObject).Subscribe(IsSubscribed =>
        {
            ContainerBuy.SetActiveOptimized(!IsSubscribed);
            ContainerLeave.SetActiveOptimized(IsSubscribed);

            if (IsSubscribed == false)
            {
                Disposables.Clear(1);
                return;
            }

            SubscriptionSetting.SubscriptionState.IsTrial.TakeUntilDisable(gameObject).Subscribe(IsTrial =>
            {
                // The pushed value is replaced by HasValidTrial, so the stream only acts as a
                // trigger. An IsTrial of true with no valid trial is shown as no trial.
                IsTrial = SubscriptionSetting.SubscriptionState.HasValidTrial;

                ContainerHasTrial.SetActiveOptimized(IsTrial);
                ContainerHasNoTrial.SetActiveOptimized(!IsTrial);

                if (IsTrial == false)
                {
                    Disposables.Clear(2);
                    return;
                }

                // On each timer sample the countdown text is refreshed from TrialTimeLeft. At zero
                // or below, level 2 is cleared and the text keeps its last value.
                SubscriptionSetting.SubscriptionState.TrialTimePassed.SampleAsTimer().TakeUntilDisable(gameObject).Subscribe(TimePassed =>
                {
                    double SecondsRemaining = SubscriptionSetting.SubscriptionState.TrialTimeLeft;

                    if (SecondsRemaining <= 0)
                    {
                        Disposables.Clear(2);
                        return;
                    }

                    TextTrialTimer.SetLocalText(TimeSpan.FromSeconds(SecondsRemaining).ToReadableString(true));
                }).AddTo(Disposables, 2).AddTo(this);
            }).AddTo(Disposables, 1).AddTo(this);
        }).AddTo(Disposables, 0).AddTo(this);
    }

    /// <summary>
    /// Buttons are disabled, and RestoreButtons is scheduled through Wait with 1 whatever the
    /// purchase outcome, so repeat clicks are blocked only for that delay.
    /// </summary>
    public void OnBuyClicked()
    {
        ParentComponent.ParentPopup.DisableButtons();
        this.Wait(ParentComponent.ParentPopup.RestoreButtons, 1);

        IAPManager.BuyProductID(SubscriptionSetting, null);
    }

    public void OnLeaveClicked()
    {
        GameSettingsManager.OpenURL(GameSettingsManager.CurrentLocationDefaults.SubscriptionStoreURL);
    }

    /// <summary>
    /// These injected references are read later by ItemsPooler, Setup and the click handlers, so
    /// injection has to happen before any of them is used.
    /// </summary>
    [Inject]
    public void Construct(GameSettingsManager GameSettingsManager, DiContainer DiContainer, IAP.IAPManager IAPManager, GameScene GameScene)
    {
        this.GameSettingsManager = GameSettingsManager;
        this.DiContainer = DiContainer;
        this.IAPManager = IAPManager;
        this.GameScene = GameScene;
    }
}
}
