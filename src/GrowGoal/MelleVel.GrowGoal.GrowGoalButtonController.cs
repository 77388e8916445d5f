/*
 * Drives the grow goal HUD button. Its container is shown only while goals are unlocked, and the
 * badge and ready-crate image are refreshed every frame from GrowGoalManager counts. A click opens
 * the goal popup, unless the player has joined a running tournament while the clock is not online
 * and synced; then a must-be-online popup is shown instead.
 */
using System;
using MelleVel.Extensions;
using MelleVel.GoalTournament;
using MelleVel.Scenes.Game;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.GameTime;
using UniRx;

namespace MelleVel.GrowGoal {
	public class GrowGoalButtonController : MonoBehaviour 
	{
		// We need to hide/show the passed object
		public GameObject ParentContainer;
		
		public Image NotificationBadge;
		public Image ReadyToOpenCrateImage;
		
		protected GoalTournamentManager GoalTournamentManager;
		protected GrowGoalManager GrowGoalManager;
		protected TimeManager TimeManager;
		protected GameScene GameScene;

		[Inject]
		public void Construct(GoalTournamentManager goalTournamentManager, GrowGoalManager growGoalManager, TimeManager timeManager, GameScene gameScene)
		{
			this.GoalTournamentManager = goalTournamentManager;
			this.GrowGoalManager = growGoalManager;
			this.TimeManager = timeManager;
			this.GameScene = gameScene;
		}

		public void OnEnable()
		{
			// A UniRx ReactiveProperty pushes its current value on subscribe, so the container's
			// visibility is set at once and then follows later changes. AddTo ties the
			// subscription's disposal to this component.
			this.GrowGoalManager.AreGrowGoalsUnlockedReactive.Subscribe(OnGrowGoalsUnlockedChanged).AddTo(this);
		}

		protected void OnGrowGoalsUnlockedChanged(bool Unlocked)
		{
			ParentContainer.SetActiveOptimized(Unlocked);
		}
		
		public void Update () 
		{
			// These read the static Instance rather than the injected manager. The badge counts
			// completed goals plus unseen ones, while the crate image lights only for completed
			// goals.
			NotificationBadge.enabled = GrowGoalManager.Instance.PendingClaimOrUnseenCount > 0;
			ReadyToOpenCrateImage.enabled = GrowGoalManager.Instance.PendingClaimCount > 0;
		}

		public void OnButtonClicked()
		{
			// HasPlayerJoinedActiveEvent is false whenever no event is active, so the online check
			// applies only to joined players during a live event.
			if (GoalTournamentManager != null && GoalTournamentManager.HasPlayerJoinedActiveEvent && GoalTournamentManager.IsTournamentEventActive && !TimeManager.IsOnlineAndSynced)
			{
				GameScene.ControllerSettings.PopupManager.ShowMustBeOnline();
				return;
			}
			
			GameScene.ControllerSettings.PopupManager.ShowGrowGoalPopup();
		}
	}
}
