/*
 * Queues and downloads groups of asset bundles, each group described by an AssetBundleState,
 * starting new downloads only while fewer than two states are downloading. Load builds or accepts
 * a state and adds it to PendingBundles. RefreshQueue, which Start also calls every 60 seconds,
 * moves the highest-priority allowed pending states into LoadAssetBundles coroutines. Each
 * coroutine fetches its manifest entries from cache or network and passes each bundle to
 * RemoteAssetsManager.ProcessAssetBundle, then reports completion once every bundle has called
 * back. Errors and completion remove the state from both lists and refresh the queue; with
 * AutoRetry a failure instead waits for connectivity and queues the state again.
 */
#region Imports

using System.Collections.Generic;
using System.Linq;
using MelleVel.Build;
using MelleVel.Extensions;
using MelleVel.RemoteAssets.Serializable;
using MelleVel.Server;
using MelleVel.State;
using MelleVel.Utils;
using UnityEngine;
using Zenject;

#endregion

namespace MelleVel.RemoteAssets
{
	public class AssetBundleLoadManager : MonoBehaviour
	{
		/// <summary>
		/// Set by Construct; every queue decision reads its BundleManifestCollection and
		/// IsBundleAllowed, so it must be injected before any load call.
		/// </summary>
		protected RemoteAssetsManager RemoteAssetsManager;

		/// <summary>
		/// States whose coroutine is running or waiting to retry; RefreshQueueAsync starts new ones
		/// only while this holds fewer than two.
		/// </summary>
		public List<AssetBundleState> DownloadingBundles = new List<AssetBundleState>();
		public List<AssetBundleState> PendingBundles = new List<AssetBundleState>();

		/// <summary>
		/// Matches the name exactly against each pending state's Bundles array and returns the
		/// first hit, or null when none matches.
		/// </summary>
		public AssetBundleState GetPendingBundleState(string prefabName)
		{
			return PendingBundles.FirstOrDefault(x => x.Bundles.Contains(prefabName));
		}

		/// <summary>
		/// Adding the same instance twice is ignored; a state the manager does not allow yet stays
		/// queued until a later refresh, such as the 60-second tick in Start.
		/// </summary>
		public void AddPendingBundles(AssetBundleState BundleState)
		{
			if (!PendingBundles.Contains(BundleState))
			{
				PendingBundles.Add(BundleState);

				if (RemoteAssetsManager.IsBundleAllowed(BundleState))
				{
					RefreshQueue();
				}
			}
		}

		public void Load(string[] Bundles, int Priority, System.Action CompleteCallBack = null, System.Action<string, ErrorCode, string> ErrorCallBack = null, System.Action<float> ProgressCallBack = null, System.Action<AssetBundleState> BundleStateCallBack = null, bool AutoRetry = false)
		{
			AssetBundleState mBundleState = new AssetBundleState
			{
				Bundles = Bundles,
				BundlesNames = string.Join(", ", Bundles),
				Priority = Priority,

				CompleteCallBack = CompleteCallBack,
				ErrorCallBack = ErrorCallBack,
				ProgressCallBack = ProgressCallBack,

				AutoRetry = AutoRetry
			};
			// The caller sees the new state before it is queued, so any change it makes is in
			// place when AddPendingBundles checks the allowance.
			BundleStateCallBack.Trigger(mBundleState);

			Load(mBundleState);
		}

		public void Load(AssetBundleState BundleState)
		{
			// An empty name list is not queued; it completes at once, firing CompleteCallBack and
			// refreshing the queue.
			if (BundleState.Bundles.Length > 0)
			{
				AddPendingBundles(BundleState);
			}
			else
			{
				ReportComplete(BundleState, "No Bundles Found In Manifest");
			}
		}

		protected System.Collections.IEnumerator LoadAssetBundles(AssetBundleState BundleState)
		{
			if (PendingBundles.Contains(BundleState))
			{
				PendingBundles.Remove(BundleState);
			}

			// If every named bundle is already loaded or missing from the manifest, the coroutine
			// reports completion here without downloading anything.
			BundleManifest[] Bundles = BundleState.GetBundles(RemoteAssetsManager.BundleManifestCollection);
			// For example, if both requested bundles are already Loaded, GetBundles returns an
			// empty array and this branch completes the request.
			if (Bundles.Length < 1)
			{
				ReportComplete(BundleState);
				yield break;
			}

			if (!DownloadingBundles.Contains(BundleState))
			{
				DownloadingBundles.Add(BundleState);
			}

			// Holds one flag per bundle, set by ProcessAssetBundle's callback through the index
			// passed to it; the final wait needs every flag set.
			bool[] LoadCompleted = new bool[Bundles.Length];

			for (int iBundleIndex = 0; iBundleIndex < Bundles.Length; iBundleIndex++)
			{
				BundleManifest BundleManifest = Bundles[iBundleIndex];

				// Download and cache it: 
				string AssetBundleURL = GetURL(BundleManifest.BundleName);

				Diagnostics.LogCrashlytics("AssetBundle Url", AssetBundleURL);

				// Offline, a bundle counts as available only if this exact hash is in Unity's
				// cache; online, it is always tried.
				bool Available = false;
				if (!PlayerStateManager.IsConnectedToInternet)
				{
					if (Caching.IsVersionCached(AssetBundleURL, BundleManifest.BundleHash128))
					{
						Available = true;
					}
				}
				else
				{
					Available = true;
				}

				// Ends the whole request at the first unavailable bundle, while bundles before it
				// in the loop have already been handed off for processing.
				if (!Available)
				{
					if (!BundleState.AutoRetry)
					{
						ReportError(BundleState, ErrorCode.NoInternetAndCache);
					}
					else
					{
						RetryLoadAssetBundles(BundleState);
					}

					yield break;
				}

				Diagnostics.LogCrashlytics("AssetBundle Hash", BundleManifest.BundleHash128.ToString());

				WWW Request = WWW.LoadFromCacheOrDownload(AssetBundleURL, BundleManifest.BundleHash128);
				float previousProgress = 0f;
				float timePassedOnProgress = 0f;
				while (!Request.isDone)
				{
					ReportProgress(BundleState.ProgressCallBack, Request.progress, iBundleIndex, Bundles.Length);
					yield return new WaitForEndOfFrame();
					
					// Stall detection: the timer grows while progress repeats across frames and
					// resets on any change, so 25 seconds with no change in progress ends the
					// attempt.
					if(previousProgress == Request.progress)
						timePassedOnProgress += Time.deltaTime;
					else
					{
						previousProgress = Request.progress;
						timePassedOnProgress = 0;
					}
					if (timePassedOnProgress > 25f)
					{
						if (!BundleState.AutoRetry)
						{
							ReportError(BundleState, ErrorCode.Timeout);
						}
						else
						{
							RetryLoadAssetBundles(BundleState);
						}

						yield break;
					}
				}

				// An exception from reading assetBundle is swallowed and leaves null, so the
				// ServerError branch below reports Request.error instead.
				AssetBundle AssetBundle = null;
				try
				{
					AssetBundle = Request.assetBundle;
				}
				catch
				{
				}

				if (AssetBundle != null)
				{
					ReportProgress(BundleState.ProgressCallBack, 1f, iBundleIndex, Bundles.Length);

					BundleManifest.SetAssetBundle(AssetBundle);

					// Processing runs as its own coroutine, so the loop goes on to the next
					// download without waiting; the lambda marks this bundle's index as done.
					StartCoroutine(RemoteAssetsManager.ProcessAssetBundle(AssetBundle, 
						((CallBackIndex) => { LoadCompleted[CallBackIndex] = true; }),
						iBundleIndex));
				}
				else
				{
					ReportError(BundleState, ErrorCode.ServerError, Request.error);
					yield break;
				}
			}

			// Checks every frame until all flags are true, then completes.
			while (LoadCompleted.Length != LoadCompleted.Where(x => x).Count())
			{
				yield return true;
			}
			ReportComplete(BundleState);
		}

		protected void RetryLoadAssetBundles(AssetBundleState BundleState)
		{
			StartCoroutine(RetryLoadAssetBundlesAsync(BundleState));
		}

		/// <summary>
		/// Waits frame by frame until the device is online, then six more seconds, then frees the
		/// download slot and queues the same state instance again.
		/// </summary>
		protected System.Collections.IEnumerator RetryLoadAssetBundlesAsync(AssetBundleState BundleState)
		{
			while (!PlayerStateManager.IsConnectedToInternet)
			{
				yield return true;
			}

			yield return new WaitForSeconds(6);
			if (DownloadingBundles.Contains(BundleState))
			{
				DownloadingBundles.Remove(BundleState);
			}

			AddPendingBundles(BundleState);
		}

		/// <summary>
		/// Clears the state from both lists before calling ErrorCallBack with the names joined by
		/// commas, then refreshes the queue even when the state is null, so the freed slot gets
		/// filled.
		/// </summary>
		protected void ReportError(AssetBundleState BundleState, ErrorCode errorCode, string error = "")
		{
			if (BundleState != null)
			{
				if (DownloadingBundles.Contains(BundleState))
				{
					DownloadingBundles.Remove(BundleState);
				}
				if (PendingBundles.Contains(BundleState))
				{
					PendingBundles.Remove(BundleState);
				}

				if (BundleState.ErrorCallBack != null)
				{
					BundleState.ErrorCallBack(string.Join(",", BundleState.Bundles), errorCode, error);
				}
			}

			RefreshQueue();
		}

		/// <summary>
		/// Maps one bundle's progress onto the whole group: index 1 of 4 at 0.5 gives 1/4 + 0.5/4 =
		/// 0.375. BundleCount comes from a non-empty array, so it is never zero.
		/// </summary>
		protected void ReportProgress(System.Action<float> ProgressCallBack, float progress, int BundleIndex, int BundleCount)
		{
			float first = ((float) BundleIndex) / ((float) BundleCount);
			float second = first + (progress/BundleCount);
			if (ProgressCallBack != null)
			{
				ProgressCallBack(second);
			}
		}

		protected void ReportComplete(AssetBundleState BundleState, string reason = "")
		{
			if (BundleState != null)
			{
				if (DownloadingBundles.Contains(BundleState))
				{
					DownloadingBundles.Remove(BundleState);
				}
				if (PendingBundles.Contains(BundleState))
				{
					PendingBundles.Remove(BundleState);
				}

				if (BundleState.CompleteCallBack != null)
				{
					BundleState.CompleteCallBack();
				}
			}

			RefreshQueue();
		}

		/// <summary>
		/// For a bundle named "ui", the result is the configured AssetBundleURL followed by
		/// "/Bundles/ui".
		/// </summary>
		public string GetURL(string bundleName)
		{
			return (BuildConfigurationManager.BuildConfiguration.AssetBundleURL + "/Bundles/" + bundleName);
		}

		/// <summary>
		/// Unity runs this as a coroutine for the component's lifetime, so pending states whose
		/// allowance changes are picked up within 60 seconds.
		/// </summary>
		public System.Collections.IEnumerator Start()
		{
			while (true)
			{
				RefreshQueue();
				yield return new WaitForSeconds(60);
			}
		}

		public void RefreshQueue()
		{
			StartCoroutine(RefreshQueueAsync());
		}

		/// <summary>
		/// Does nothing until the manifest collection is set. Example: with one download running
		/// and allowed pending priorities 1, 5 and 3, Take(1) starts only the priority-5 state.
		/// </summary>
		protected System.Collections.IEnumerator RefreshQueueAsync()
		{
			yield return new WaitForEndOfFrame();
			if (RemoteAssetsManager.BundleManifestCollection != null)
			{

				if (DownloadingBundles.Count < 2)
				{
					if (PendingBundles.Count > 0)
					{
						List<AssetBundleState> FilteredList = PendingBundles
							.Where(x => RemoteAssetsManager.IsBundleAllowed(x))
							.OrderByDescending(x => x.Priority)
							.Take(2 - DownloadingBundles.Count)
							.ToList();

						if (FilteredList.Count > 0)
						{
							for (int i = 0; i < FilteredList.Count; i++)
							{
								AssetBundleState BundleState = FilteredList[i];
								PendingBundles.Remove(BundleState);
								if (BundleState != null)
								{
									StartCoroutine(LoadAssetBundles(BundleState));
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Zenject calls this to supply the manager after construction.
		/// </summary>
		[Inject]
		public void Construct(RemoteAssetsManager remoteAssetsManager)
		{
			RemoteAssetsManager = remoteAssetsManager;
		}

	}
}
