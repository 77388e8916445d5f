/*
 * Drives subscription state over time and owns the skin loaders. OnGameSettingsLoaded starts
 * bundle downloads for every subscription in every location. OnAddSeconds advances reward and
 * trial clocks and turns elapsed time into claimable rewards. Purchased shows a toast with the
 * skin icon, but only in the game scene. GetSkinLoader keeps one loader component per SkinID on
 * this object.
 */
namespace MelleVel.Subscription {
using MelleVel.Persisting.Base;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.State;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;
using Extensions;
using MelleVel.Subscription.States;
using System;
using ModestTree;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using UnityEngine;

public class SubscriptionManager : BasePersistingSubManager
{
    protected GameSettingsManager GameSettingsManager;
    protected StageManager StageManager;
    protected DiContainer DiContainer;

    protected IAP.IAPManager IAPManager;

    protected Dictionary<string, SubscriptionSkinLoader> BundleLoaders = new Dictionary<string, SubscriptionSkinLoader>();

    public override int EventExecutionOrder => 13;

    public override void OnGameSettingsLoaded()
    {
        GameSettingsManager
            .Setting
            .LocationSettings
            .SelectMany(x => x.Value.SubscriptionSettings)
            .ForEach(Setting => Setting.SkinLoader.DownloadBundles());
    }

    /// <summary>
    /// Advances reward and trial clocks for one location. TimePassed grows even when not
    /// subscribed, up to one cooldown, so on subscribing the first reward may already be earned.
    /// </summary>
    public void OnAddSeconds(double Seconds, GrowLocationState LocationState)
    {
        LocationState.LocationSettings.SubscriptionSettings.ForEach(SubscriptionSetting =>
        {
            SubscriptionState State = SubscriptionSetting.SubscriptionState;

            // Time is added before the subscription check, so unsubscribed users also build up
            // time.
            State.TimePassed.Value += Seconds;

            if (State.IsSubscribed.Value == false)
            {
                // The cap allows at most one cooldown. With a 3600-second cooldown, 5000 seconds
                // offline becomes 3600. Because the check below uses strict greater-than, that
                // reward is granted only after more time passes once subscribed.
                State.TimePassed.Value = Math.Min(State.TimePassed.Value, SubscriptionSetting.RewardCooldownTimer);
                return;
            }

            if (State.IsTrial.Value)
            {
                double MaxTrialTime = SubscriptionSetting.TrialDuration;
                double TrialTimePassed = State.TrialTimePassed.Value;

                TrialTimePassed += Seconds;

                // Example: a duration of 100 with 90 passed, plus 20 more, gives 110. That is
                // capped at 100 and the trial is ended. Reward processing for this call still runs
                // afterwards.
                if (TrialTimePassed > MaxTrialTime)
                {
                    TrialTimePassed = MaxTrialTime;
                    State.SetTrialStatus(false);
                }

                if (State.TrialTimePassed.Value != TrialTimePassed)
                {
                    State.TrialTimePassed.Value = TrialTimePassed;
                }
            }

            // Whole cooldowns become claims and the fraction carries over. With a cooldown of 3600
            // and 9000 passed, the multiplier is 2.5, so 2 rewards are added and 1800 remains.
            if (State.TimePassed.Value > SubscriptionSetting.RewardCooldownTimer)
            {
                double Multiplier = State.TimePassed.Value / SubscriptionSetting.RewardCooldownTimer;
                int Repeats = (int)Math.Floor(Multiplier);
                double NewTimerValue = (Multiplier - Repeats) * SubscriptionSetting.RewardCooldownTimer;

                State.TimePassed.Value = NewTimerValue;
                State.ClaimableCount.Value += Repeats;
            }
        });
    }

    public void Purchased(SubscriptionCardSetting Setting, IAP.IReceiptValidationResponse Info)
    {
        if (StageManager.ActiveScene is GameScene)
        {
            GameScene GameScene = (GameScene)StageManager.ActiveScene;

            // This waits for the loader's first non-null skin before showing the toast, so a skin
            // that is still downloading delays it.
            Setting.SkinLoader.Skin.FirstOrDefault(x => x != null).Subscribe(Skin =>
            {
                GameScene.ShowLevelUpToast(Skin.Icon, IAPManager.GetDescription(Setting));
            });
        }
    }

    public SubscriptionSkinLoader GetSkinLoader(SubscriptionCardSetting Setting)
    {
        // Loaders are created on demand on this object. Settings with the same SkinID share one
        // loader.
        if (!BundleLoaders.ContainsKey(Setting.SkinID))
        {
            SubscriptionSkinLoader NewLoader = DiContainer.InstantiateComponent<SubscriptionSkinLoader>(gameObject);
            NewLoader.SkinID = Setting.SkinID;
            BundleLoaders.Add(Setting.SkinID, NewLoader);
        }

        return BundleLoaders[Setting.SkinID];
    }

    /// <summary>
    /// This covers only the current location, while OnGameSettingsLoaded covers every location.
    /// </summary>
    public List<SubscriptionCardSetting> SubscriptionSettingCollection => GameSettingsManager.CurrentLocationSettings.SubscriptionSettings;

    [Inject]
    public void Construct(GameSettingsManager GameSettingsManager, StageManager StageManager, DiContainer DiContainer, IAP.IAPManager IAPManager)
    {
        this.GameSettingsManager = GameSettingsManager;
        this.StageManager = StageManager;
        this.DiContainer = DiContainer;
        this.IAPManager = IAPManager;
    }
}
}
