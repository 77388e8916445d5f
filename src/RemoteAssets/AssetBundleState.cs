/*
 * Describes one load request, with the bundle names, priority, callbacks and retry flag that
 * AssetBundleLoadManager queues and reports against.
 */
using System.Linq;
using MelleVel.RemoteAssets.Serializable;
using System;

namespace MelleVel.RemoteAssets
{
	[Serializable]
	public class AssetBundleState
	{
		public int Priority
		{ get; set; }

		public string[] Bundles
		{ get; set; }
		public string BundlesNames;

		public System.Action CompleteCallBack
		{ get; set; }

		public System.Action<string, ErrorCode, string> ErrorCallBack
		{ get; set; }

		public System.Action<float> ProgressCallBack
		{ get; set; }

		public bool AutoRetry
		{ get; set; }

		protected BundleManifest[] mBundles
		{ get; set; }

		public bool HasOverrideAllowed
		{ get; set; }

		/// <summary>
		/// Names are lowercased before matching, and entries already Loaded are dropped. The result
		/// is cached on the first call, so later calls, including retries, return the same array
		/// even if the collection changes.
		/// </summary>
		public BundleManifest[] GetBundles(BundleManifestCollection BundleManifestCollection)
		{
			if (mBundles == null)
			{
				var BundlesLowerCase = Bundles.Select(p => p.ToLower()).ToList();

				mBundles = BundleManifestCollection
					.Contents
					.Where(x => BundlesLowerCase.Contains(x.BundleName))
					.Where(x => !x.Loaded)
					.ToArray();
			}
			return mBundles;
		}
	}
}
