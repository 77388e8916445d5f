/*
 * Starts two seconds after enable, then calls DoopersController.Refresh once per second and shows
 * the Facebook promotional popup once if a reward is pending. Every subscription ends when the
 * object is disabled and is cleared on re-enable, so timers never stack.
 */
using MelleVel.Scenes.Game.Popups.FacebookConnect;
using System;
using UnityEngine;
using UniRx;
using Zenject;


namespace MelleVel.Scenes.Game.Controllers
{
	public class DoopersTrigger : MonoBehaviour
	{
		public DoopersController DoopersController;

		protected CompositeDisposable Disposables = new CompositeDisposable();

		public void OnEnable()
		{
			// When not yet initialized, no timer starts until the next enable.
			if (!DoopersController.IsInitialized)
			{
				return;
			}

			// Drops subscriptions left from an earlier enable before new ones are made.
			Disposables.Clear();
			Observable.Timer(TimeSpan.FromSeconds(2))
				.TakeUntilDisable(gameObject)
				.Subscribe(_ =>
				{
					// The one-second timer emits once and completes. RepeatSafe resubscribes it,
					// which gives one tick per second.
					Observable.Timer(TimeSpan.FromSeconds(1))
						.TakeUntilDisable(gameObject)
						.RepeatSafe()
						.Subscribe(__ =>
						{
							//refresh controller in short intervals while in scene
							//to ensure drones are shown on their right time
							DoopersController.Refresh();
						})
						.AddTo(this)
						.AddTo(Disposables);

					//startup initial
					ShowIncentivePopup();
				}).AddTo(this)
				.AddTo(Disposables);
		}

		/// <summary>
		/// The popup opens only when it reports a pending reward.
		/// </summary>
		protected void ShowIncentivePopup()
		{
			FacebookPromotionalDronePopup FacebookPromotionalDronePopup = GameScene.ControllerSettings.PopupManager.FacebookPromotionalDronePopup;

			if (FacebookPromotionalDronePopup.IsRewardPending)
			{
				FacebookPromotionalDronePopup.Show(false, null);
			}
		}

		#region Injections

		protected GameScene GameScene;

		[Inject]
		public void Construct(
			GameScene GameScene
		)
		{
			this.GameScene = GameScene;
		}
		#endregion
	}
}
