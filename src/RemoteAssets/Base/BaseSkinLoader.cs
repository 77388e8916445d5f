/*
 * Loads a skin prefab by SkinID through RemoteAssetsManager and exposes it, together with its
 * download progress, as reactive properties. The first read of Skin either takes a prefab that is
 * already available or starts a download. That download's callbacks push the progress and then the
 * prefab into the properties.
 */
using Mellevel.Assets;
using UniRx;
using UnityEngine;
using Zenject;
namespace MelleVel.RemoteAssets.Base
{
	public abstract class BaseSkinLoader : MonoBehaviour
	{
		protected RemoteAssetsManager RemoteAssetsManager;

		[Inject]
		public void Construct(RemoteAssetsManager RemoteAssetsManager)
		{
			this.RemoteAssetsManager = RemoteAssetsManager;
		}
	}

	public abstract class SkinLoader<TSkin> : BaseSkinLoader where TSkin : AssetContainer
	{
		public string SkinID
		{ get; set; }

		public abstract int Priority { get; }

		public virtual bool HasOverrideAllowed
		{ get; set; }

		#region Values
		protected ReactiveProperty<float> mProgress;
		public ReactiveProperty<float> Progress
		{
			get
			{
				if (mProgress == null)
				{
					mProgress = new ReactiveProperty<float>();
				}

				return mProgress;
			}
		}

		protected ReactiveProperty<TSkin> mSkin;
		public ReactiveProperty<TSkin> Skin
		{
			get
			{
				// SkinID must be set and Construct injected before the first read; mSkin is
				// assigned before DownloadBundles runs, so only this first read of Skin can start
				// a download.
				if (mSkin == null)
				{
					mSkin = new ReactiveProperty<TSkin>();

					TSkin mSkinID = RemoteAssetsManager.GetPrefab<TSkin>(SkinID);
					if (mSkinID != null)
					{
						mSkin.Value = mSkinID;
					}
					else
					{
						DownloadBundles();
					}
				}
				return mSkin;
			}
		}

		public void DownloadBundles()
		{
			// The state callback copies HasOverrideAllowed onto the request before
			// AssetBundleLoadManager queues it.
			RemoteAssetsManager.LoadPrefab<TSkin>(SkinID, Priority, OnPrefabLoadCallBack, OnPrefabErrorCallBack, OnPrefabProgressCallBack, (BundleState) =>
			{
				if (BundleState != null)
				{
					BundleState.HasOverrideAllowed = HasOverrideAllowed;
				}
			});
		}

		#endregion

		#region Events

		void OnPrefabLoadCallBack(TSkin Bundle)
		{
			// Progress is set to 1 before the prefab is published, so Skin subscribers already see
			// full progress.
			Progress.Value = 1;
			Skin.Value = Bundle;
		}

		void OnPrefabProgressCallBack(float DownloadProgress)
		{
			Progress.Value = DownloadProgress;
		}

		void OnPrefabErrorCallBack(string arg1, ErrorCode arg2, string arg3)
		{

		}

		#endregion
	}
}
