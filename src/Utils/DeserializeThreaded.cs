/*
 * Fetches remote text and deserializes it inside a job that the constructor starts. It falls back
 * to cached content when there is no URL, when ForceUseCache is set and a cache exists, when the
 * device is offline, when the server copy is no newer than the saved one, or when a request or
 * deserialization throws. The web requests run synchronously inside the job. The connectivity
 * check, the cache provider and every callback are run through JobManager.ExecuteOnMainThread.
 * DeserializeThreadedParameters carries the inputs and callbacks, and its Create starts the work
 * immediately.
 */
using System;
using System.Collections;
using Zenject;
using UnityEngine;
using MelleVel.Dependency;
using MelleVel.JobSystem;
using MelleVel.Server;
using MelleVel.State;

namespace MelleVel.Utils
{
    public class DeserializeThreaded<T>
    {
        protected DeserializeThreadedParameters<T> Parameters;
        protected Func<string, T> DeserializeCallBack;
        protected string mCachedContent;

        public DeserializeThreaded(DiContainer DiContainer, DeserializeThreadedParameters<T> Parameters)
        {
            this.Parameters = Parameters;

            // The deserializer delegate is resolved once here, from the DependencyManager in the
            // container.
            DeserializeCallBack = DiContainer.Resolve<DependencyManager>().DeserializeThreaded<T>;

            // The job begins as soon as the object is constructed, so every field of Parameters
            // must be filled before Create is called.
            JobManager.StartJob("Deserialize-" + Parameters.Tag, RunInternal());
        }

        //cached content must be collected on main thread...
        protected string CachedContent
        {
            get
            {
                // The content is kept only once it is non-empty. A null or empty result is
                // requested again on the next read, so the provider can run more than once.
                if (string.IsNullOrEmpty(mCachedContent))
                    if (Parameters.CacheProviderCallBack != null)
                        mCachedContent = JobManager.ExecuteOnMainThread(Parameters.CacheProviderCallBack);
                return mCachedContent;
            }
        }

        protected IEnumerator RunInternal()
		{
            if (string.IsNullOrEmpty(Parameters.Url))
            {
                TriggerLoadFromCacheCallBack();
                yield break;
            }

            // ForceUseCache only short-circuits when the cache actually returns content. Otherwise
            // the method goes on to the network as usual.
            if (Parameters.ForceUseCache && !string.IsNullOrEmpty(CachedContent))
            {
                TriggerLoadFromCacheCallBack();
                yield break;
            }

            bool Connected = JobManager.ExecuteOnMainThread(() =>
            {
                return PlayerStateManager.IsConnectedToInternet;
            });

            if (!Connected)
            {
                TriggerLoadFromCacheCallBack();
                yield break;
            }

            // DateTime.MinValue means there is no saved copy to compare against, so the HEAD
            // request is skipped and the GET always runs.
            if (Parameters.SavedModifiedTime != DateTime.MinValue)
            {
                try
				{
                    ServerWebResponse OwnerHead = ServerManager.CreateWebRequestSync(Parameters.Tag, Parameters.Url, "HEAD");

                    // If the server's LastModified is equal to or older than the saved time, the
                    // cached copy is treated as current and no GET is made.
                    if (OwnerHead.LastModified <= Parameters.SavedModifiedTime)
                    {
                        TriggerLoadFromCacheCallBack();
                        yield break;
                    }
				}
                catch (Exception ex)
				{
                    TriggerLoadFromCacheCallBack();
                    yield break;
				}
            }
			
			try
			{
				ServerWebResponse OwnerGet = ServerManager.CreateWebRequestSync(Parameters.Tag, Parameters.Url, "GET");

                // An exception from the request or from deserialization lands in the catch below
                // and falls back to the cache. On success, the server's LastModified is reported
                // with LoadedFromCache set to false.
                T DeserializedContent = TriggerDeserialize(OwnerGet.Content);
                TriggerCompleteCallBack(OwnerGet.Content, DeserializedContent, OwnerGet.LastModified, false);
            }
			catch (Exception ex)
			{
                TriggerLoadFromCacheCallBack();
            }
		}

        protected void TriggerLoadFromCacheCallBack()
        {
            // With a cache provider but empty content, the fail callback fires.
            if (Parameters.CacheProviderCallBack != null)
            {
                if (!string.IsNullOrEmpty(CachedContent))
                {
                    T DeserializedContent = TriggerDeserialize(CachedContent);
                    // A cache hit is stamped with SavedModifiedTime and flagged as loaded from
                    // cache.
                    TriggerCompleteCallBack(CachedContent, DeserializedContent, Parameters.SavedModifiedTime, true);
                }
                else
                    TriggerFailCallBack();
            }
            else
                TriggerFailCallBack();
        }

        /// <summary>
        /// ContentLength is the character count of the text, not a byte count.
        /// </summary>
        protected void TriggerCompleteCallBack(string Content, T ContentObject, DateTime LastModifiedDate, bool LoadedFromCache)
        {
            if (Parameters.CompleteCallBack != null)
                JobManager.ExecuteOnMainThread(() =>
                {
                    Parameters.CompleteCallBack(new ServerWebObjectResponse<T>()
                    {
                        Content = Content,
                        ContentLength = Content.Length,
                        ContentObject = ContentObject,
                        Url = Parameters.Url,
                        LastModified = LastModifiedDate
                    }, LoadedFromCache);
                });
        }

        protected void TriggerFailCallBack()
        {
            if (Parameters.FailCallBack != null)
                JobManager.ExecuteOnMainThread(() =>
                {
                    Parameters.FailCallBack();
                });
        }

        protected T TriggerDeserialize(string Content)
        {
            return DeserializeCallBack(Content);
        }
    }

    public class DeserializeThreadedParameters<T>
    {
        public string Tag { get; set; }
        public string Url { get; set; }

        public bool ForceUseCache { get; set; }

        public DateTime SavedModifiedTime { get; set; }

        public Func<string> CacheProviderCallBack { get; set; }

        public Action<ServerWebObjectResponse<T>, bool> CompleteCallBack { get; set; }
        public Action FailCallBack { get; set; }

        public Action<float> ProgressCallBack { get; set; }

        /// <summary>
        /// Creating the object starts the job, so this is the point at which loading begins.
        /// </summary>
        public DeserializeThreaded<T> Create(DiContainer DiContainer)
        {
            return new DeserializeThreaded<T>(DiContainer, this);
        }
    }
}
