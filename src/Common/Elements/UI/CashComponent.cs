/*
 * Shows the current location's cash on the attached TextMeshPro label and suspends updates while
 * the harvest UI lock is set. The last formatted value lives in a static string shared by every
 * instance, so a newly enabled label shows it at once.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.State;

namespace MelleVel.Common.Elements.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class CashComponent : BaseLocationComponent
    {
        public static string LastCash;
        TextMeshProUGUI Label;

        public void OnEnable()
        {
            // Label is fetched before ShowForLocation because the subscription that call makes can
            // invoke CashBalanceChanged, which writes to Label.
            Label = GetComponent<TextMeshProUGUI>();
            ShowForLocation();

            if (!string.IsNullOrEmpty(LastCash))
            {
                Label.SetLocalText(LastCash);
            }

            PlayerStateManager.HarvestUiLock
                .TakeUntilDisable(gameObject)
                .Subscribe(LockChanged)
                .AddTo(this);
        }

        public void LockChanged(bool Locked)
        {
            if(!Locked)
            {
                // On unlock the label catches up from the current Cash value, since changes during
                // the lock were dropped, not queued.
                this.CashBalanceChanged(CurrentLocationState.Cash.Value);
            }
        }

        public void CashBalanceChanged(Currency Money)
        {
            if (!PlayerStateManager.HarvestUiLock.Value)
            {
                LastCash = Money.ToString(true);
                Label.SetLocalText(LastCash);
            }
        }



        protected override IDisposable GetSubscriber(GrowLocationState LocationState)
        {
            return LocationState.Cash.Subscribe(CashBalanceChanged);
        }
    }
}
