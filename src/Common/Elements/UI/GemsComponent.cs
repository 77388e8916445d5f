/*
 * Shows the player's gem count on the attached label, formatted with Currency.ToString(true).
 * Construct must inject PlayerStateManager before OnEnable subscribes, and the subscription ends
 * when the object is disabled.
 */
using TMPro;
using UniRx;
using MelleVel.Common.Base;
using MelleVel.Localization;
using MelleVel.State;
using UnityEngine;
using Zenject;

namespace MelleVel.Common.Elements.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class GemsComponent : BaseComponent
    {
        PlayerStateManager PlayerStateManager;
        
        [Inject]
        public void Construct(PlayerStateManager playerStateManager)
        {
            this.PlayerStateManager = playerStateManager;
        }

        public void OnEnable()
        {
            PlayerStateManager.State.Gems.TakeUntilDisable(gameObject).Subscribe(GemsChanged).AddTo(this);
        }

        public void GemsChanged(DataTypes.Currency Money)
        {
            GetComponent<TextMeshProUGUI>().SetLocalText(Money.ToString(true));
        }
    }
}
