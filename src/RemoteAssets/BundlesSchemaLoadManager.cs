/*
 * Fetches the bundle manifest collection through the ServerCachableStaticContent base, using fixed
 * cache and resource keys, PlayerPrefs caching and the build's manifest URL. Load stores three
 * callbacks and then either completes at once, when content is already held, or starts a download.
 * ProcessContent hands the content to RemoteAssetsManager.BundleManifestCollection, which the
 * asset bundle queue waits on before starting anything. The remaining overrides forward
 * completion, progress and failure to the stored callbacks.
 */
#region Imports 

using MelleVel.Build;
using MelleVel.Dependency;
using MelleVel.RemoteAssets.Serializable;
using MelleVel.Server;
using MelleVel.State;
using MelleVel.Utils;
using UnityEngine;
using Zenject;

#endregion

namespace MelleVel.RemoteAssets
{
	public class BundlesSchemaLoadManager : ServerCachableStaticContent<BundleManifestCollection>
	{
		public const string CACHE_KEY = "BundleManifestCollection";
		public const string RESOURCE_KEY = "Manifest";
		public const string RESOURCE_MODIFIED_KEY = "ManifestModified";

		protected RemoteAssetsManager RemoteAssetsManager;
		protected PlayerStateManager PlayerStateManager;
		protected DependencyManager DependencyManager;
		protected ServerManager ServerManager;

		protected override string CacheKey
		{
			get { return CACHE_KEY; }
		}

		protected override string ResourceKey
		{
			get { return RESOURCE_KEY; }
		}

		protected override string ResourceLastModifiedKey
		{
			get { return RESOURCE_MODIFIED_KEY; }
		}

		protected override bool UsePlayerPrefsCache
		{
			get { return true; }
		}

		protected System.Action CompleteCallBack
		{ get; set; }

		protected System.Action<ErrorCode, string> FailCallBack
		{ get; set; }

		protected System.Action<float> ProgressCallBack
		{ get; set; }

		protected override string ContentUrl
		{
			get
			{
				return BuildConfigurationManager.BuildConfiguration.ManifestURL;
			}
		}

		/// <summary>
		/// Each call replaces the stored callbacks, so during a download already running only the
		/// latest caller is notified.
		/// </summary>
		public void Load(System.Action completeCallBack, System.Action<ErrorCode, string> errorCallBack, System.Action<float> progressCallBack)
		{
			CompleteCallBack = completeCallBack;
			FailCallBack = errorCallBack;
			ProgressCallBack = progressCallBack;

			// When content is already held, no request is made and completion fires synchronously
			// inside this call.
			if (ContentObject != null)
			{
				ReportComplete();
			}
			else
			{
				DownloadContent(false);
			}
		}

		/// <summary>
		/// Setting the collection here unblocks AssetBundleLoadManager's queue; the content is
		/// returned unchanged.
		/// </summary>
		protected override BundleManifestCollection ProcessContent(BundleManifestCollection Content)
		{
			RemoteAssetsManager.BundleManifestCollection = Content;
			return Content;
		}

		protected override void DownloadCompleteCallBack()
		{
			ReportComplete();
		}

		protected override void DownloadProgressCallBack(float Progress)
		{
			ReportProgress(Progress);
		}

		protected override void DownloadFailCallBack()
		{
			ReportError();
		}

		#region Status callbacks

		/// <summary>
		/// Every failure is reported as NoInternetAndCache with an empty message, whatever the
		/// actual cause.
		/// </summary>
		protected void ReportError()
		{
			if (FailCallBack != null)
			{
				FailCallBack(ErrorCode.NoInternetAndCache, string.Empty);
			}
		}

		protected void ReportProgress(float Progress)
		{
			if (ProgressCallBack != null)
			{
				ProgressCallBack(Progress);
			}
		}

		protected void ReportComplete()
		{
			if (CompleteCallBack != null)
			{
				CompleteCallBack();
			}
		}
		#endregion

		/// <summary>
		/// Zenject calls this to supply the dependencies.
		/// </summary>
		[Inject]
		public void Construct(RemoteAssetsManager remoteAssetsManager, PlayerStateManager playerStateManager,
			DependencyManager dependencyManager, ServerManager serverManager)
		{
			RemoteAssetsManager = remoteAssetsManager;
			PlayerStateManager = playerStateManager;
			DependencyManager = dependencyManager;
			ServerManager = serverManager;
		}
	}
}
