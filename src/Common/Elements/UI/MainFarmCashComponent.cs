/*
 * Shows the cash of the player's root state as formatted, localized text and updates it on every
 * change while the object is enabled. The label is fetched before subscribing because the handler
 * writes to it. The subscription ends on disable and is created again on enable.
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
    public class MainFarmCashComponent : BaseComponent
    {
        private TextMeshProUGUI Label;
        private PlayerStateManager PlayerStateManager;

        [Inject]
        public void Construct(PlayerStateManager playerStateManager)
        {
            PlayerStateManager = playerStateManager;
        }

        public void OnEnable()
        {
            Label = GetComponent<TextMeshProUGUI>();
            ((GrowLocationState)PlayerStateManager.State).Cash.TakeUntilDisable(gameObject).Subscribe(CashBalanceChanged).AddTo(this);
        }

        public void CashBalanceChanged(Currency Cash)
        {
            Label.SetLocalText(Cash.ToString(true));
        }
    }
}
