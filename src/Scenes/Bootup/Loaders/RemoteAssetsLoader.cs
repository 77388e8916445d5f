/*
 * Loads the remote schema, then every bundle whose manifest entry is marked AutoLoad. It blends
 * the two progress streams into one value, with the schema counting for 0.25 and the bundles for
 * 0.75. Any error shows the scene's internet connection popup with a retry action that repeats the
 * stage that failed. With no auto-load bundles, it completes right after the schema.
 */
using Zenject;
using System;
using MelleVel.RemoteAssets;
using System.Linq;
using MelleVel.Scenes.Bootup.Loaders.Base;

namespace MelleVel.Scenes.Bootup.Loaders
{
	public class RemoteAssetsLoader : BaseLoader
	{
		protected const float DataFilesWeight = 0.25f;
		protected const float BundlesWeight = 0.75f;
		protected float SchemaProgress;
		protected float BundlesProgress;
		protected float CurrentProgress;
		protected RemoteAssetsManager RemoteAssetsManager;
		protected BootupScene BootupScene;

		[Inject]
		public void Construct(
			RemoteAssetsManager remoteAssetsManager,
			BootupScene bootupScene
		)
		{
			RemoteAssetsManager = remoteAssetsManager;
			BootupScene = bootupScene;
		}

		public override float Weight { 
			get {
				// The scene counts this loader as 0.25 toward its total weight.
				return DataFilesWeight;
			}
		}

		public override void StartLoader() {

			RemoteAssetsManager.SchemaLoadManager.Load(
				completeCallBack: SchemaCompleteCallBack,
				errorCallBack: (ErrorCode, Error) => {
					// A retry restarts the schema load from the beginning.
					ReportError(StartLoader);
				},
				progressCallBack: SchemaProgressCallBack
			);

		}

		public void SchemaCompleteCallBack() {
			var AutoLoadBundles = this.RemoteAssetsManager.BundleManifestCollection.Contents.Where(x => x.AutoLoad).Select(x => x.BundleName).ToArray();

			if (AutoLoadBundles.Length > 0) {
				this.RemoteAssetsManager.BundlesLoadManager.Load(
					new AssetBundleState() {
						Bundles = AutoLoadBundles,
						Priority = 40,
						CompleteCallBack = this.BundlesCompleteCallBack,
						ProgressCallBack = this.BundlesProgressCallBack,
						ErrorCallBack = (assetBundleNames, ErrorCode, Error) => {
							// A retry reruns only the bundle stage, rebuilding the auto-load list
							// from the manifest.
							ReportError(SchemaCompleteCallBack);
						}
                    }

                );
			} else {
				this.TriggerComplete();
			}


		}

		public void BundlesCompleteCallBack() {
			this.TriggerComplete();
		}

		public void SchemaProgressCallBack(float Progress) {
			// Each stage's progress is kept as a maximum, so a restarted stage never lowers it.
			if (Progress > SchemaProgress) {
				SchemaProgress = Progress;
			}
			SendProgress();
		}

		public void BundlesProgressCallBack(float Progress) {
			if (Progress > BundlesProgress) {
				BundlesProgress = Progress;
			}
			SendProgress();
		}

		public void ReportError(Action RetryCallBack) {
			this.BootupScene.ShowInternetConnectionRequired(RetryCallBack);
		}

		void SendProgress() {
			// Example: a finished schema (1) and bundles at 0.4 give 0.25 + 0.3 = 0.55.
			var Progress = SchemaProgress * DataFilesWeight + BundlesProgress * BundlesWeight;
			// Only rising values are sent, so the scene sees a steadily increasing series.
			if (CurrentProgress < Progress) {
				CurrentProgress = Progress;
				this.TriggerProgress(CurrentProgress);
			}
		}
	}
}
