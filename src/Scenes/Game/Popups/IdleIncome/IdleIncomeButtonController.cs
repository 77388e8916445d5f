/*
 * Watches the location's IdleTime. When a value of at least 1 arrives, it resets IdleTime to zero
 * and queues the idle income popup with that amount, but only if at least one plot is automated.
 * Dependencies come from Zenject through Construct. IdleIncomeDouble holds a current and a doubled
 * currency amount.
 */
using System;
using UnityEngine;
using MelleVel.Scenes.Prestige;
using MelleVel.Settings;
using MelleVel.DataTypes;
using MelleVel.ItemDecoration;
using MelleVel.Monetization;
using MelleVel.Persisting;
using MelleVel.State;
using MelleVel.Base;
using MelleVel.Scenes.Game.Elements;
using UniRx;

namespace MelleVel.Scenes.Game.Popups.IdleIncome
{
    public class IdleIncomeButtonController : MonoBehaviour
    {
        public GameInterfaceBasedVisibility GameInterfaceComponent;
        
        protected PlayerStateManager PlayerStateManager;
        protected GameScene GameScene;

        public void OnEnable()
        {
            PlayerStateManager.CurrentLocationState.IdleTime.TakeUntilDisable(this.gameObject).Subscribe(ShowIdleIncomePopup).AddTo(this);
        }

        public void ShowIdleIncomePopup(double IdleTime)
        {
	        var playerState = PlayerStateManager.CurrentLocationState;

            if (IdleTime < 1)
                return;

            // The reset happens before the plot check, so idle time is consumed even when no popup
            // is shown; any zero value it produces is dropped by the guard above.
            playerState.IdleTime.Value = 0;
            
            if (playerState.PlotsAutomated < 1)
            {
	            return;
            }

            // Queued with delayed execution at idle-income priority, hiding any popup already
            // shown; the idle time is passed through as the popup's argument.
            GameScene.ControllerSettings.PopupManager.IdleIncome
	            .ReleaseCallBack<Game.Popups.IdleIncome.IdleIncomePopup>()
	            .SetGeneralHideCallBack<Game.Popups.IdleIncome.IdleIncomePopup>(Popup =>
	            {
	            })
	            .Show(new PopupTrigger
	            {
		            Priority = PopupTrigger.Priorities.IdleIncome,
		            DelayedExecution = true,
		            HidePreviousPopupOnShow = true
	            }, IdleTime);
        }
        
        [Zenject.Inject]
        public void Construct(PlayerStateManager PlayerStateManager, GameScene GameScene)
        {
            this.PlayerStateManager = PlayerStateManager;
            this.GameScene = GameScene;
        }
    }
    
    public class IdleIncomeDouble
    {
        public Currency CurrentAmount;
        public Currency DoubleAmount;
    }
}
