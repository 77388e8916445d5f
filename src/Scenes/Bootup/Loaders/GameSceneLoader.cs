/*
 * Runs as the last boot step. It reports full progress at once, then either shows the force update
 * popup for an obsolete state, or, after an optional admin restore prompt, loads local state,
 * raises the bootup-completed event and loads the game scene. Its weight is zero, so its instant
 * progress sets the bar to CompletedWeight / MaxWeight, which equals 1 once all earlier loaders
 * are done.
 */
using Zenject;
using System;
using UnityEngine;
using MelleVel.GameTime;
using MelleVel.Persisting;
using MelleVel.Scenes;
using MelleVel.Server;
using MelleVel.Scenes.Bootup.Loaders.Base;
using MelleVel.State;


namespace MelleVel.Scenes.Bootup.Loaders {
	public class GameSceneLoader : BaseLoader
	{
		protected PlayerStateManager PlayerStateManager;
		protected GameEventManager GameEventManager;
		protected StageManager StageManager;

		[Inject]
		public void Construct(
			PlayerStateManager playerStateManager,
			GameEventManager gameEventManager,
			StageManager stageManager)
		{
			PlayerStateManager = playerStateManager;
			GameEventManager = gameEventManager;
			StageManager = stageManager;
		}
		
		public override bool InstantProgress {
			get {
				return true;
			}
		}

		public override float Weight {
			get {
				return 0f;
			}
		}


		public override void StartLoader() {
			this.TriggerProgress(1f);

			// An obsolete state completes the loader without loading the game scene, leaving the
			// force update popup up.
			if (PlayerStateManager.StateMeta.IsObsolete) {
				//Is Obsolete, Breakout
				if (StageManager.ActiveScene is BootupScene) {
					(this.StageManager.ActiveScene as BootupScene).ShowForceUpdatePopup(this.PlayerStateManager.StateMeta.MinVersion);
				}
				this.TriggerComplete();
			} else {
				var BootupScene = this.StageManager.ActiveScene as BootupScene;
				// ServerLoader stores this restore data on the popup from the session start
				// response.
				if (BootupScene.AdminRestoreProgressPopup.AdminRestoreProgress != null && BootupScene.AdminRestoreProgressPopup.AdminRestoreProgress.IsValid()) {
					// The popup passes true on cancel, so local state loads. It passes false after
					// loading the restore data, so local state does not replace it.
					BootupScene.AdminRestoreProgressPopup.ShowRestoreProgress((LoadLocalState) => {
						ContinueLoadProcess(LoadLocalState);
					});
				} else {
					ContinueLoadProcess(true);
				}

			}
		}

		protected void ContinueLoadProcess(bool LoadLocalState) {
			//Load State Local
			if (!PlayerStateManager.IsStateLoaded && LoadLocalState) {
				PlayerStateManager.PlayerStateSaveManager.LoadLocal();
			}
			GameEventManager.Trigger_BootupCompleted();
			BootupScene.DidTimeSyncOnBoot = TimeManager.HasSyncedThisSession;

			// Completion is reported only once the game scene has loaded, while the terms check
			// below runs right after the load is requested.
			this.StageManager.LoadGameScene(() =>
			{
				this.TriggerComplete();
			});

			CheckTermOfServicesUpdated();
		}

		public bool IsTermsOfServiceUpdated {
			// True when the stored accepted terms version is below the configured one, e.g. 2 < 3.
			get { return PlayerStateManager.State.TermsAcceptedVersion < GameSettingsManager.Setting.Defaults.TermsVersion; }
		}
		
		public void CheckTermOfServicesUpdated() {
			//Always check Latest
			if (IsTermsOfServiceUpdated) {
				//Terms are updated: not accepted until the prompt the game scene shows is accepted
				PlayerStateManager.State.TermsAcceptedVersion = this.GameSettingsManager.Setting.Defaults.TermsVersion;
				PlayerStateManager.TermsAccepted = false;
			}
		}
	}
}
