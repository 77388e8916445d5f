/*
 * Starts a player session on the server. The loader completes when the call succeeds, fails, or a
 * 15 second timer runs out, and the timer also drives the bar. A successful response carrying
 * valid admin restore data stores it on the bootup scene's popup, where GameSceneLoader picks it
 * up.
 */
using Zenject;
using System;
using System.Collections;
using UnityEngine;
using MelleVel.Scenes.Bootup.Loaders.Base;
using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;

namespace MelleVel.Scenes.Bootup.Loaders {
	public class ServerLoader : BaseLoader
	{
		ServerManager ServerManager;
		StageManager StageManager;

		[Inject]
		public void Construct(ServerManager serverManager, StageManager stageManager)
		{
			ServerManager = serverManager;
			StageManager = stageManager;
		}

		public override float Weight { get { return 0.125f; } }

		public override void StartLoader() {
			ServerManager.Create<SessionStart, SessionStartResponse>().Call(
				StartSession_Complete, StartSession_Failed
			);
			StartCoroutine(ReportProgress());
		}

		void StartSession_Failed(ServerError Error)
		{
			//Not a failure, move along with the loader
			RequestCompleted();
		}

		void StartSession_Complete(SessionStart Request, SessionStartResponse Response) {
			//Admin Restore Progress
			if (Response.AdminRestoreProgress != null && Response.AdminRestoreProgress.IsValid() && StageManager.ActiveScene is BootupScene) {
				(StageManager.ActiveScene as BootupScene).AdminRestoreProgressPopup.AdminRestoreProgress = Response.AdminRestoreProgress;
			}
			RequestCompleted();
		}

		/// <summary>
		/// Tracking Starts and Data Get runs side by side, the Progress Uses only 1 Track
		/// </summary>
		protected IEnumerator ReportProgress() {
			// After 3 seconds the loader reports 3 / 15 = 0.2, and at 15 seconds it completes on
			// its own.
			var TimeAssumed = 15f;
			var TimePassed = 0f;

			while (true) {
				yield return new WaitForEndOfFrame();
				TimePassed += Time.deltaTime;
				this.TriggerProgress(Mathf.Clamp(TimePassed / TimeAssumed, 0f, 1f));

				if (TimePassed >= TimeAssumed) {
					RequestCompleted();
					break;
				}
			}
		}

		public void RequestCompleted() {
			this.TriggerComplete();
			// Clearing the callback means later calls, from the timer or a late response, still
			// raise progress but no longer reach the scene, so the next loader is started once.
			OnCompleteCallBack = null;
		}
	}
}
