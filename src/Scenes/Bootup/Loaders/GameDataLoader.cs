/*
 * Downloads the game config through GameSettingsManager and races it against a 15 second timer
 * that also drives the bar. Whichever finishes first completes the loader, and a failed download
 * completes it as well. With ForceLoadLocal set it completes at once without downloading.
 */
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.State;
using System.Collections;
using Zenject;
using UnityEngine;
using MelleVel.Scenes.Bootup.Loaders.Base;
using MelleVel.Server;

namespace MelleVel.Scenes.Bootup.Loaders {
	public class GameDataLoader : BaseLoader {
		protected PlayerStateManager PlayerStateManager;
		protected ServerManager ServerManager;
		protected Coroutine MonitorCoroutine;

		[Inject]
		public void Construct(
			PlayerStateManager playerStateManager,
			ServerManager serverManager
		) {
			PlayerStateManager = playerStateManager;
			ServerManager = serverManager;
		}


		public override float Weight { get { return 0.125f; } }

		public override void StartLoader() {

			if (GameSettingsManager.ForceLoadLocal) {
				DownloadFailCallBack();
				return;
			}
			else {
				MonitorCoroutine = StartCoroutine(MonitorRequestClient());
				GameSettingsManager.DownloadConfig(
					nameof(GameDataLoader),
					DownloadCompleteCallBack,
					DownloadFailCallBack,
					null
				);
			}

		}

		void DownloadCompleteCallBack(ServerCombinedData obj) {
			this.TriggerComplete();
		}

		void DownloadFailCallBack() {
			this.TriggerComplete();
		}

		protected IEnumerator MonitorRequestClient() {
			// Progress here is time-based: after 6 seconds the loader reports 6 / 15 = 0.4.
			var TimeAssumed = 15f;
			var TimePassed = 0f;

			while (true) {
				yield return new WaitForEndOfFrame();
				TimePassed += Time.deltaTime;
				this.TriggerProgress(Mathf.Clamp(TimePassed / TimeAssumed, 0f, 1f));

				if (TimePassed >= TimeAssumed) {
					this.TriggerComplete();
					break;
				}
			}
		}

		public override void TriggerComplete()
		{
			// Guards the race: the first of download success, failure or timeout completes the
			// loader, and later calls return. The this == null check catches a destroyed component
			// under Unity's object comparison.
			if (this == null || IsCompleted)
			{
				return;
			}
			
			if (MonitorCoroutine != null)
			{
				// Stopping the timer keeps it from reporting progress after completion.
				StopCoroutine(MonitorCoroutine);
				MonitorCoroutine = null;
			}
			base.TriggerComplete();
		}
	}
}
