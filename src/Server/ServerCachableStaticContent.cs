/*
 * Base MonoBehaviour for content fetched from a server URL and deserialized into TObject. The
 * downloaded text is cached either in the binary file cache or in PlayerPrefs, chosen by
 * UsePlayerPrefsCache. A copy shipped in Resources serves as the fallback. DownloadContent passes
 * the cached last-modified time to the threaded deserializer, and passes the cached text too while
 * nothing is loaded yet. On completion, ProcessContent turns the result into ContentObject. Only
 * results from the network are written back to the cache. Subclasses supply ContentUrl and
 * ProcessContent, and may override the keys and the callbacks.
 */
using System;
using MelleVel.Utils;
using MelleVel.State;
using UnityEngine;
using Zenject;
using MelleVel.Build;
using Newtonsoft.Json;

namespace MelleVel.Server
{
    public abstract class ServerCachableStaticContent<TObject> : MonoBehaviour
    {
        /// <summary>
        /// Null until FileCacheProvider loads it or something is assigned to it.
        /// </summary>
        private StaticCacheProvider mFileCacheProvider;
        /// <summary>
        /// Built only from a non-empty PlayerPrefs string. Otherwise it stays null.
        /// </summary>
        private StaticCacheProvider mPrefCacheProvider;
        /// <summary>
        /// The copy shipped in Resources, built once on first successful access.
        /// </summary>
        protected StaticCacheProvider mBuildContentProvider;

        /// <summary>
        /// Passed to DeserializeThreadedParameters.Create when a download starts.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected DiContainer DiContainer;

        protected abstract string ContentUrl { get; }

        /// <summary>
        /// The runtime type name, so each subclass gets its own keys. A subclass named X uses "X".
        /// </summary>
        protected string Tag
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Defaults to Tag. It serves as the file cache key, the PlayerPrefs key and the
        /// last-modified key in PlayerStateMeta.
        /// </summary>
        protected virtual string CacheKey
        {
            get
            {
                return Tag;
            }
        }

        protected virtual string ResourceKey
        {
            get
            {
                return CacheKey;
            }
        }

        /// <summary>
        /// With CacheKey "X", this gives "XModified".
        /// </summary>
        protected virtual string ResourceLastModifiedKey
        {
            get
            {
                return CacheKey + "Modified";
            }
        }

        /// <summary>
        /// False by default, so the binary file cache is used unless a subclass opts into
        /// PlayerPrefs.
        /// </summary>
        protected virtual bool UsePlayerPrefsCache
        {
            get
            {
                return false;
            }
        }

        protected StaticCacheProvider FileCacheProvider
        {
            get
            {
                // While the field is null, each access reads the cache again, so a missing entry
                // is looked up every time.
                if (mFileCacheProvider == null)
                {
                    mFileCacheProvider = CacheUtil.LoadFromCache<StaticCacheProvider>(CacheKey, CacheFormat.Binary);
                }
                return mFileCacheProvider;
            }
            set
            {
                // The value is kept in memory and written to disk in the same step.
                mFileCacheProvider = value;
                CacheUtil.SaveToCache(CacheKey, value, CacheFormat.Binary);
            }
        }

        protected StaticCacheProvider PrefCacheProvider
        {
            get
            {
                if (mPrefCacheProvider == null)
                {
                    // A missing key returns null, and an empty string is treated the same. Either
                    // way the provider stays null and the built-in copy is used.
                    var contentString = PlayerPrefs.GetString(CacheKey, null);
                    var lastMondified = PlayerStateMeta.GetCachedLastModified(CacheKey);
                    if (!string.IsNullOrEmpty(contentString))
                    {
                        mPrefCacheProvider = new StaticCacheProvider
                        {
                            LastModified = lastMondified,
                            Content = contentString
                        };
                    }
                }
                return mPrefCacheProvider;
            }
            // Writes the content to PlayerPrefs and its time to PlayerStateMeta. The getter
            // rebuilds from these stores only while mPrefCacheProvider is null.
            set
            {
                PlayerPrefs.SetString(CacheKey, value.Content);
                PlayerStateMeta.SetCacheLastModified(CacheKey, value.LastModified);
            }
        }

        /// <summary>
        /// Clears both stores, whatever UsePlayerPrefsCache says. Providers already held in the
        /// fields are not reset here.
        /// </summary>
        public void ClearCache()
        {
            PlayerPrefs.DeleteKey(CacheKey);
            PlayerStateMeta.RemoveCacheLastModified(CacheKey);
            CacheUtil.ClearCacheAt(CacheKey);
        }

        protected StaticCacheProvider BuildContentProvider
        {
            get
            {
                if (mBuildContentProvider == null)
                {
                    // A missing resource returns null without storing anything, so later accesses
                    // try again.
                    var buildContentJSON = Resources.Load<TextAsset>(ResourceKey);
                    if (buildContentJSON == null)
                    {
                        return null;
                    }
                    // The build date is the default time. A companion "Modified" asset replaces it
                    // when its text parses as a DateTime, and a parse failure keeps the build
                    // date.
                    var lastModified = BuildConfigurationManager.BuildConfiguration.BuildDateTime;
                    var hasModifiedAsset = Resources.Load<TextAsset>(ResourceLastModifiedKey);
                    if (hasModifiedAsset != null)
                    {
                        try
                        {
                            lastModified = JsonConvert.DeserializeObject<DateTime>(hasModifiedAsset.text);
                        }
                        catch
                        {
                            // Do nothing;
                        }
                    }
                    mBuildContentProvider = new StaticCacheProvider
                    {
                        Content = buildContentJSON.text,
                        LastModified = lastModified
                    };
                }
                return mBuildContentProvider;
            }
        }

        protected StaticCacheProvider CacheProvider
        {
            get
            {
                // Takes the selected store first and falls back to the built-in copy when that
                // store is empty. This can still return null if no resource exists.
                StaticCacheProvider provider = null;
                if (UsePlayerPrefsCache)
                {
                    provider = PrefCacheProvider;
                }
                else
                {
                    provider = FileCacheProvider;
                }
                if (provider == null)
                {
                    return BuildContentProvider;
                }
                return provider;
            }
            // Writes only to the selected store and never touches the built-in copy.
            set
            {
                if (UsePlayerPrefsCache)
                {
                    PrefCacheProvider = value;
                }
                else
                {
                    FileCacheProvider = value;
                }
            }
        }

        public virtual TObject ContentObject { get; set; }


        /// <summary>
        /// Receives the freshly deserialized object. Its return value becomes ContentObject.
        /// </summary>
        protected abstract TObject ProcessContent(TObject Content);

        /// <summary>
        /// ForceUseCache is passed through to the deserializer unchanged.
        /// </summary>
        protected void DownloadContent(bool ForceUseCache = false)
        {
            // The URL goes through CreateNonCacheURL, and the completion, progress and failure
            // handlers are wired in here.
            var parameters = new DeserializeThreadedParameters<TObject>
            {
                Url = ServerManager.CreateNonCacheURL(ContentUrl),
                Tag = Tag,
                CompleteCallBack = ContentDownloadCompleted,
                ProgressCallBack = DownloadProgressCallBack,
                FailCallBack = DownloadFailCallBack,
                ForceUseCache = ForceUseCache
            };
            var cacheProvider = CacheProvider;
            if (cacheProvider != null)
            {
                // The stored last-modified time goes to the downloader even when the cached text
                // is not offered.
                parameters.SavedModifiedTime = cacheProvider.LastModified;
                // Cached text is offered only while ContentObject is null and the text is
                // non-empty. Once an object is loaded, only the timestamp is sent.
                if(ContentObject == null && !string.IsNullOrEmpty(cacheProvider.Content))
                {
                    parameters.CacheProviderCallBack = () => { return cacheProvider.Content; };
                }
            }
            parameters.Create(DiContainer);
        }

        /// <summary>
        /// A null result returns early. ProcessContent, the cache write and
        /// DownloadCompleteCallBack are then all skipped.
        /// </summary>
        private void ContentDownloadCompleted(ServerWebObjectResponse<TObject> WebResponse, bool LoadedFromCache)
        {
            if (WebResponse.ContentObject == null)
            {
                return;
            }
            ContentObject = ProcessContent(WebResponse.ContentObject);
            // Content that came from the cache is not saved again. Only a network result replaces
            // the stored copy and its time.
            if (!LoadedFromCache)
            {
                CacheProvider = new StaticCacheProvider
                {
                    LastModified = WebResponse.LastModified,
                    Content = WebResponse.Content
                };
            }

            // Runs after ContentObject is set and any cache write is done.
            DownloadCompleteCallBack();
        }

        protected virtual void DownloadCompleteCallBack()
        {
        }

        protected virtual void DownloadProgressCallBack(float Progress)
        {
        }

        /// <summary>
        /// An empty hook that subclasses override to react to a failed download.
        /// </summary>
        protected virtual void DownloadFailCallBack()
        {
        }
    }
}
