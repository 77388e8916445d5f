/*
 * Shows the player's metacurrency as formatted, localized text and refreshes it on each change
 * while the object is enabled. OnEnable fetches the label before subscribing, since the handler
 * needs it. TakeUntilDisable closes the subscription on disable, and the next enable opens a new
 * one.
 */
using MelleVel.Common.Base;
using MelleVel.DataTypes;
using MelleVel.State;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;
using MelleVel.Localization;

namespace MelleVel.Common.Elements.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class MetacurrencyComponent : BaseComponent
    {
        protected TextMeshProUGUI Label;
        protected PlayerStateManager PlayerStateManager;

        [Inject]
        public void Construct(PlayerStateManager playerStateManager)
        {
            PlayerStateManager = playerStateManager;
        }

        public void OnEnable()
        {
            Label = GetComponent<TextMeshProUGUI>();
            PlayerStateManager.State.Metacurrency.TakeUntilDisable(gameObject).Subscribe(MetacurrencyChanged).AddTo(this);
        }

        public void MetacurrencyChanged(Currency Metacurrency)
        {
            Label.SetLocalText(Metacurrency.ToString(true));
        }
    }
}
