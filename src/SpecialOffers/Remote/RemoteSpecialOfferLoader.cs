/*
 * Downloads the special offer prefab for one skin ID and publishes progress, completion and the
 * loaded asset through lazily created reactive properties, which observers may subscribe to before
 * Initialize runs. Initialize stores the ID and starts the load. A failed load is handed to
 * SpecialOffersManager.Wait to run Load again, and a finished load stops further attempts.
 */
using MelleVel.Extensions;
using MelleVel.RemoteAssets;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.SpecialOffers.Remote
{
    /// <summary>
    /// Handles downloading  of remote special offer, and broadcast the progress via ReactiveProperty
    /// </summary>
    public class RemoteSpecialOfferLoader
    {
        public string SkinID { get; set; }

        protected ReactiveProperty<bool> mIsCompleted;
        public ReactiveProperty<bool> IsCompleted
        {
            get
            {
                if (mIsCompleted == null)
                {
                    mIsCompleted = new ReactiveProperty<bool>(false);
                }

                return mIsCompleted;
            }
        }

        protected ReactiveProperty<float> mProgress;
        public ReactiveProperty<float> Progress
        {
            get
            {
                if (mProgress == null)
                {
                    mProgress = new ReactiveProperty<float>(0f);
                }

                return mProgress;
            }
        }

        protected ReactiveProperty<RemoteSpecialOffer> mOfferComponent;
        public ReactiveProperty<RemoteSpecialOffer> OfferComponent
        {
            get
            {
                if (mOfferComponent == null)
                {
                    mOfferComponent = new ReactiveProperty<RemoteSpecialOffer>();
                }

                return mOfferComponent;
            }
        }

        public void Initialize(string SkinID)
        {
            this.SkinID = SkinID;
            Load();
        }

        protected void Load()
        {
            // Skips loading once a result is in, so repeated Load calls after success do not
            // download again.
            if (IsCompleted.Value) return;
            RemoteAssetsManager.LoadPrefab<RemoteSpecialOffer>(
                SkinID,
                40,
                OnLoadComplete,
                OnLoadFailed,
                OnLoadProgress);
        }

        protected void OnLoadProgress(float ProgressPassed)
        {
            Progress.Value = ProgressPassed;
        }

        protected void OnLoadFailed(string arg1, ErrorCode arg2, string arg3)
        {
            // Schedules another Load through the manager with 10f; the error details are not
            // inspected, and every failure schedules a further attempt.
            SpecialOffersManager.Wait(Load, 10f);
        }

        protected void OnLoadComplete(RemoteSpecialOffer Preset)
        {
            // The asset is published before IsCompleted turns true, so observers of IsCompleted
            // can already read OfferComponent.Value; Progress is forced to 1 in case the last
            // progress report was lower.
            OfferComponent.Value = Preset;
            Progress.Value = 1f;
            IsCompleted.Value = true;
        }

        [Inject]
        public void Construct(
            SpecialOffersManager specialOffersManager,
            RemoteAssetsManager remoteAssetsManager)
        {
            this.SpecialOffersManager = specialOffersManager;
            this.RemoteAssetsManager = remoteAssetsManager;
        }

        protected SpecialOffersManager SpecialOffersManager;
        protected RemoteAssetsManager RemoteAssetsManager;
    }
}
