/*
 * Shows a location's money as formatted, localized text. The BaseLocationComponent base class
 * decides which location is shown and calls GetSubscriber to build the money subscription.
 * OnEnable fetches the label first, because every emitted value writes to it.
 */
using System;
using MelleVel.Common.Base;
using MelleVel.Common.Elements.UI.Inventory;
using MelleVel.DataTypes;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.State;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;
using MelleVel.Localization;

namespace MelleVel.Common.Elements.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class MoneyComponent : Scenes.Game.Elements.UI.BaseLocationComponent
    {
        private TextMeshProUGUI Label;
       
        public void OnEnable()
        {
            Label = GetComponent<TextMeshProUGUI>();
            // A null location is passed; the base class decides what location that means.
            ShowForLocation(null);
        }

        public void MoneyChanged(Currency Money)
        {           
            Label.SetLocalText(Money.ToString(true));
        }

        protected override IDisposable GetSubscriber(GrowLocationState LocationState)
        {
            // AddTo ties the subscription to this component, and it is also returned so the base
            // class can dispose it when it switches locations.
            return LocationState.Money.Subscribe(MoneyChanged).AddTo(this);
        }
    }
}
