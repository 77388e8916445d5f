/*
 * Caches the sprites, audio clips and prefabs found in asset bundles and hands them to callers,
 * either at once or when they arrive. Bundles loaded elsewhere pass through ProcessAssetBundle,
 * which loads each asset type in turn and stores the results in dictionaries keyed by name. When a
 * sprite or clip arrives, it fires any matching requests that GetAsset had parked. Prefab requests
 * go through LoadPrefab. It waits until the bundle manifest is set, asks AssetBundleLoadManager
 * for the bundle, and sends success, error and progress to every caller subscribed to that prefab
 * name. The Priorities values are compared in IsBundleAllowed against player and location state,
 * and changes to that state trigger RefreshQueue on the load manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Extensions;
using MelleVel.Location;
using MelleVel.Build;
using MelleVel.Persisting.Base;
using MelleVel.Scenes;
using MelleVel.Settings;
using MelleVel.State;
using UnityEngine;
using UniRx;
using Zenject;


namespace MelleVel.RemoteAssets
{
    public class RemoteAssetsManager : BasePersistingSubManager
    {
        public const int LOAD_BUNDLES_SIMULTANEOUSLY = 2;
        public override int EventExecutionOrder => 8;
        /// <summary>
        /// These are the priority values passed to LoadPrefab. IsBundleAllowed adds extra
        /// conditions only for Events, Boulder and Items; every other value is allowed.
        /// </summary>
        public static class Priorities
        {
            public const int Urgent = 1000;
            public const int Subscription = 60;
            public const int Album = 50;
            public const int Assets = 40;
            public const int Strains = 30;
            public const int Boulder = 25;
            public const int Events = 20;
            public const int Items = 10;
        }
        protected AssetBundleLoadManager _BundlesLoadManager;
        /// <summary>
        /// On first access, this lazily adds an AssetBundleLoadManager to this GameObject through
        /// the Zenject container, so the new component is injected. It needs Construct to have set
        /// DiContainer first.
        /// </summary>
        public AssetBundleLoadManager BundlesLoadManager
        {
            get
            {
                if (_BundlesLoadManager == null)
                {
                    _BundlesLoadManager = DiContainer.InstantiateComponent<AssetBundleLoadManager>( gameObject );
                }
                
                return _BundlesLoadManager;
            }
        }

        protected BundlesSchemaLoadManager _SchemaLoadManager;
        /// <summary>
        /// Created lazily in the same way as BundlesLoadManager, on this GameObject and through the
        /// container, so it also depends on Construct having run.
        /// </summary>
        public BundlesSchemaLoadManager SchemaLoadManager
        {
            get
            {
                if (_SchemaLoadManager == null)
                {
                    _SchemaLoadManager = DiContainer.InstantiateComponent<BundlesSchemaLoadManager>( gameObject );
                }
                
                return _SchemaLoadManager;
            }
        }

        /// <summary>
        /// Keys take the form "textureName@spriteName", so sprites with the same name in different
        /// textures stay apart. For example, sprite "coin" in texture "icons" is stored as
        /// "icons@coin".
        /// </summary>
        protected Dictionary<string, Sprite> SpritesCollection = new Dictionary<string, Sprite>();
        /// <summary>
        /// Clips are keyed by clip name alone, so a later bundle holding a clip with the same name
        /// replaces the earlier entry.
        /// </summary>
        protected Dictionary<string, AudioClip> AudioClipCollection = new Dictionary<string, AudioClip>();
        public bool UsingExternalAssetBundles => BuildConfigurationManager.BuildConfiguration.ExternalAssetBundles;

        protected Serializable.BundleManifestCollection mBundleManifestCollection;
        
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected LocationManager LocationManager;
        protected DiContainer DiContainer;
        
        protected Dictionary<string, GameObject> PrefabCollection = new Dictionary<string, GameObject>();
        /// <summary>
        /// Holds LoadPrefab calls made before the manifest existed. They run once, when
        /// BundleManifestCollection is next assigned.
        /// </summary>
        protected Queue<Action> BundleLoadCallBacks = new Queue<Action>();
        /// <summary>
        /// Holds sprite requests whose key was not cached when asked. Entries are never removed
        /// after firing, so each later arrival of the same key invokes them again.
        /// </summary>
        protected List<RemoteAssetsCachedLoad> EventsAsyncSprite = new List< RemoteAssetsCachedLoad>();
        protected List<RemoteAssetsCachedLoad> EventsAsyncAudioClip = new List<RemoteAssetsCachedLoad>();
        /// <summary>
        /// Holds the callbacks waiting on an in-flight prefab load, keyed by prefab name.
        /// LoadPrefab treats the presence of a key as meaning a load is already pending.
        /// </summary>
        protected Dictionary<string, List<PrefabLoadCallbacks>> PrefabLoadCallbacksLookup = new Dictionary<string, List<PrefabLoadCallbacks>>();
        public Serializable.BundleManifestCollection BundleManifestCollection
        {
            get
            {
                return mBundleManifestCollection;
            }
            // Assigning the manifest runs every call deferred so far. The loop count is captured
            // before draining, so if a call re-enqueues itself (for example when the value is
            // null), it waits for the next assignment instead of looping forever.
            set
            {
                mBundleManifestCollection = value;

                for ( int i = BundleLoadCallBacks.Count, index = 0; index < i; index++ )
                {
                    Action call_back = BundleLoadCallBacks.Dequeue();
                    
                    if ( call_back != null )
                    {
                        call_back.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// This coroutine loads all sprites, then clips, then prefabs from the bundle, yielding
        /// each frame until each request finishes, and indexes the results. CompleteCallBack
        /// receives the caller's Index even when Bundle is null, so a caller counting completions
        /// still advances.
        /// </summary>
        public IEnumerator ProcessAssetBundle( AssetBundle Bundle, Action<int> CompleteCallBack, int Index )
        {
            if ( Bundle != null )
            {
                AssetBundleRequest SpritesRequest = Bundle.LoadAllAssetsAsync<Sprite>();
                
                if ( SpritesRequest != null )
                {
                    while ( !SpritesRequest.isDone )
                    {
                        yield return true;
                    }
                    
                    PopulateAssets( SpritesRequest.allAssets );
                }
                
                AssetBundleRequest AudioRequest = Bundle.LoadAllAssetsAsync<AudioClip>();
                
                if ( AudioRequest != null )
                {
                    while ( !AudioRequest.isDone )
                    {
                        yield return true;
                    }

                    PopulateAssets( AudioRequest.allAssets );
                }
                
                AssetBundleRequest PrefabRequest = Bundle.LoadAllAssetsAsync<GameObject>();

                if ( PrefabRequest != null )
                {
                    while ( !PrefabRequest.isDone )
                    {
                        yield return true;
                    }

                    PopulateAssets( PrefabRequest.allAssets );
                }
            }

            if ( CompleteCallBack != null )
            {
                CompleteCallBack( Index );
            }

            yield break;
        }

        /// <summary>
        /// Stores each non-null asset by type, overwriting an existing key so the newest bundle
        /// wins. Sprites and clips then notify pending requests. Prefabs do not; their callbacks
        /// fire from LoadPrefab's completion handler, which reads PrefabCollection.
        /// </summary>
        private void PopulateAssets( UnityEngine.Object[] Assets )
        {
            if ( Assets == null )
            {
                return;
            }
            
            for ( int i = 0; i < Assets.Length; i++ )
            {
                if ( Assets[i] != null )
                {
                    if ( Assets[i] is Sprite)
                    {
                        Sprite asset = Assets[i] as Sprite;
                        string key = asset.texture.name + "@" + asset.name;
                        
                        if ( SpritesCollection.ContainsKey( key ) )
                        {
                            SpritesCollection[key] = asset;
                        }
                        else
                        {
                            SpritesCollection.Add( key, asset );
                        }
                        
                        ProcessCachedEvents( key, asset );
                    }
                    else if ( Assets[i] is AudioClip )
                    {
                        AudioClip asset = Assets[i] as AudioClip;
                        
                        if ( AudioClipCollection.ContainsKey( asset.name ) )
                        {
                            AudioClipCollection[asset.name] = asset;
                        }
                        else
                        {
                            AudioClipCollection.Add( asset.name, asset );
                        }
                        
                        ProcessCachedEvents( asset.name, asset );
                    }
                    else if (Assets[i] is GameObject)
                    {
                        GameObject asset = Assets[i] as GameObject;
                        if (PrefabCollection.ContainsKey(asset.name))
                        {
                            PrefabCollection[asset.name] = asset;
                        }
                        else
                        {
                            PrefabCollection.Add(asset.name,asset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invokes every parked request whose key matches and passes each request's own Data back.
        /// Empty keys and null elements return early, so a request parked under an empty key never
        /// fires.
        /// </summary>
        protected void ProcessCachedEvents<T>( string Key, T Element ) where T : UnityEngine.Object
        {
            if ( string.IsNullOrEmpty( Key ) )
            {
                return;
            }
            
            if ( Element == null )
            {
                return;
            }

            if ( Element is Sprite )
            {
                 // ToList takes a snapshot, so a callback that adds new requests does not disturb
                 // this enumeration.
                 List<RemoteAssetsCachedLoad> Subscribers = EventsAsyncSprite.Where( x => x.Key == Key ).ToList();

                 if ( Subscribers.Count > 0 )
                 {
                     Subscribers.Where( x => x != null && x.CallBack != null ).ToList().ForEach( x => x.CallBack( Element, x.Data ) );
                 }
            }
            else if ( Element is AudioClip )
            {
                List<RemoteAssetsCachedLoad> Subscribers = EventsAsyncAudioClip.Where( x => x.Key == Key ).ToList();

                if ( Subscribers.Count > 0 )
                {
                    Subscribers.Where( x => x != null && x.CallBack != null ).ToList().ForEach( x => x.CallBack( Element, x.Data ) );
                }
            }
        }

        /// <summary>
        /// This typed entry point handles only Sprite and AudioClip. For any other TObject, a null
        /// callback or an empty key, it returns without ever calling back. If the asset is cached,
        /// the callback runs synchronously; otherwise it waits until PopulateAssets sees the key.
        /// </summary>
        public void GetAsset<TObject>(string Key,Action<TObject> CompleteCallBack)
            where TObject : UnityEngine.Object
        {
            if ( CompleteCallBack == null )
            {
                return;
            }
            
            if ( string.IsNullOrEmpty( Key ) )
            {
                return;
            }

            if ( typeof(TObject) == typeof(Sprite) )
            {
                GetSpriteAsset( Key, ( x, e ) => { CompleteCallBack.Invoke( (TObject) (object) x ); }, null );
            }
            else if ( typeof(TObject) == typeof(AudioClip) )
            {
                GetAudioClipAsset( Key, ( x, e ) => { CompleteCallBack.Invoke( (TObject) (object) x ); }, null );
            }
        }

        /// <summary>
        /// Works like the one-argument overload, but Data travels as object through the pending
        /// request and is cast back to TData when the callback fires.
        /// </summary>
        public void GetAsset<TObject, TData>(string Key, Action<TObject, TData> CompleteCallBack, TData Data)
            where TObject : UnityEngine.Object
        {
            if ( CompleteCallBack == null )
            {
                return;
            }
            
            if ( string.IsNullOrEmpty( Key ) )
            {
                return;
            }

            if ( typeof(TObject) == typeof(Sprite) )
            {
                GetSpriteAsset( Key, ( x, e ) => { CompleteCallBack.Invoke( (TObject) (object) x, (TData) e ); }, Data );
            }
            else if ( typeof(TObject) == typeof(AudioClip) )
            {
                GetAudioClipAsset( Key, ( x, e ) => { CompleteCallBack.Invoke( (TObject) (object) x, (TData) e ); }, Data );
            }
        }
        
        
        /// <summary>
        /// A cached, non-null sprite is delivered immediately. Any other case, including a missing
        /// key or a null entry, parks the request in EventsAsyncSprite.
        /// </summary>
        protected void GetSpriteAsset(string Key, Action<UnityEngine.Object,object> CompleteCallBack,object Data)
        {
            if ( !string.IsNullOrEmpty( Key ) && SpritesCollection.ContainsKey( Key ) )
            {
                Sprite Sprite = SpritesCollection[Key];

                if ( Sprite != null )
                {
                    if ( CompleteCallBack != null )
                    {
                        CompleteCallBack( Sprite, Data );
                    }
                    
                    return;
                }
            }
            
            EventsAsyncSprite.Add( new RemoteAssetsCachedLoad
                                   {
                                       Key = Key, CallBack = CompleteCallBack, Data = Data
                                   } );
        }
        
        /// <summary>
        /// This is the AudioClip counterpart of GetSpriteAsset, using AudioClipCollection and
        /// EventsAsyncAudioClip with the same immediate-or-park rule.
        /// </summary>
        public void GetAudioClipAsset(string Key, Action<UnityEngine.Object,object> CompleteCallBack,object Data)
        {
            if ( !string.IsNullOrEmpty( Key ) && AudioClipCollection.ContainsKey( Key ) )
            {
                AudioClip AudioClip = AudioClipCollection[Key];

                if ( AudioClip != null )
                {
                    if ( CompleteCallBack != null )
                    {
                        CompleteCallBack( AudioClip, Data );
                    }

                    return;
                }
            }

            EventsAsyncAudioClip.Add( new RemoteAssetsCachedLoad
                                      {
                                          Key = Key, CallBack = CompleteCallBack,Data = Data
                                      } );
        }
        
        /// <summary>
        /// Holds one caller's callbacks for a prefab load. Any of them may be null; the Trigger
        /// methods skip null ones.
        /// </summary>
        public class PrefabLoadCallbacks
        {
            public Action<GameObject> SuccessCallback;
            public Action<string, ErrorCode, string> ErrorCallback;
            public Action<float> ProgressCallback;
        }
        
        /// <summary>
        /// Creates the list for a prefab name on its first subscriber. Duplicate subscriptions from
        /// the same caller are kept and fired separately.
        /// </summary>
        private void SubscribePrefabLoad(string prefabName, Action<GameObject> successCallBack, Action<string, ErrorCode, string> errorCallBack, Action<float> progressCallback = null)
        {
            if (!this.PrefabLoadCallbacksLookup.ContainsKey(prefabName))
            {
                this.PrefabLoadCallbacksLookup[prefabName] = new List<PrefabLoadCallbacks>();
            }
            
            PrefabLoadCallbacksLookup[prefabName].Add(new PrefabLoadCallbacks()
                                                      {
                                                               SuccessCallback = successCallBack,
                                                               ErrorCallback = errorCallBack,
                                                               ProgressCallback = progressCallback
                                                      });
        }
        
        private void TriggerPrefabLoadProgress(string prefabName, float progress)
        {
            if (this.PrefabLoadCallbacksLookup.ContainsKey(prefabName))
            {
                var callbacks = PrefabLoadCallbacksLookup[prefabName];
                foreach (var callback in callbacks)
                {
                    if (callback != null && callback.ProgressCallback != null)
                    {
                        callback.ProgressCallback(progress);
                    }
                }
            }
        }
        
        /// <summary>
        /// Looks up subscribers by the asset's own name, which matches the PrefabCollection key.
        /// Each subscriber receives progress 1 and then the prefab. The entry is then removed, so
        /// the next LoadPrefab for this name finds it cached instead of pending.
        /// </summary>
        private void TriggerPrefabLoadSuccess(GameObject PrefabAsset)
        {
            var prefabName = PrefabAsset.name;
            
            if (this.PrefabLoadCallbacksLookup.ContainsKey(prefabName))
            {
                var callbacks = PrefabLoadCallbacksLookup[prefabName];
                foreach (var callback in callbacks)
                {
                    if (callback != null && callback.ProgressCallback != null)
                    {
                        callback.ProgressCallback(1f);
                    }
                    
                    if (callback != null && callback.SuccessCallback != null)
                    {
                        callback.SuccessCallback(PrefabAsset);
                    }
                }

                PrefabLoadCallbacksLookup.Remove(prefabName);
            }
        }
        
        /// <summary>
        /// The entry is removed before the callbacks run, so an error handler that calls LoadPrefab
        /// again starts a fresh load instead of joining the failed one.
        /// </summary>
        private void TriggerPrefabLoadError(string prefabName, ErrorCode errCode, string errMessage)
        {
            if (this.PrefabLoadCallbacksLookup.ContainsKey(prefabName))
            {
                var callbacks = this.PrefabLoadCallbacksLookup[prefabName];
                PrefabLoadCallbacksLookup.Remove(prefabName);
                foreach (var callback in callbacks)
                {
                    if (callback != null && callback.ErrorCallback != null)
                    {
                        callback.ErrorCallback(prefabName, errCode, errMessage);
                    }
                }
            }
        }
        
        /// <summary>
        /// Before the manifest exists, the call is deferred. A cached prefab gets progress 1 and
        /// success synchronously. When ForceLoadLocal is set and the prefab is not cached, it
        /// reports AssetNotFound at once. Otherwise the caller subscribes; the first subscriber
        /// starts a load of the bundle named after the prefab, and later callers join it.
        /// </summary>
        public void LoadPrefab(string PrefabName,int Priority, Action<GameObject> SuccessCallBack, Action<string,ErrorCode,string> ErrorCallBack,Action<float> ProgressCallBack = null,Action<AssetBundleState> PendingCallBack = null)
        {
            if ( BundleManifestCollection == null )
            {
                BundleLoadCallBacks.Enqueue( () => { LoadPrefab( PrefabName, Priority, SuccessCallBack, ErrorCallBack, ProgressCallBack, PendingCallBack ); } );
                
                return;
            }

            if ( HasPrefab( PrefabName ) )
            {
                if (ProgressCallBack != null)
                {
                    ProgressCallBack(1);
                }
                
                SuccessCallBack( PrefabCollection[PrefabName] );
            }
            else if ( !GameSettingsManager.ForceLoadLocal )
            {
                // This must be read before SubscribePrefabLoad, because subscribing creates the
                // key and would make every call look pending.
                bool IsPending = PrefabLoadCallbacksLookup.ContainsKey(PrefabName);
                
                SubscribePrefabLoad(PrefabName, SuccessCallBack, ErrorCallBack, ProgressCallBack);

                if ( IsPending )
                {
                    // A caller joining an in-flight load receives the current state of that
                    // bundle's pending load, when the load manager has one.
                    AssetBundleState State = BundlesLoadManager.GetPendingBundleState( PrefabName );
                    
                    if ( State != null )
                    {
                        PendingCallBack.Trigger( State );
                    }
                }
                else if ( !IsPending )
                {
                    // On completion, success goes to all subscribers if PrefabCollection now holds
                    // an asset with this exact name. Otherwise every subscriber gets AssetNotFound
                    // with an empty message. Load progress is forwarded to all subscribers as it
                    // arrives.
                    BundlesLoadManager.Load( new string[] { PrefabName }, Priority,new Action( () =>
                    {
                        if (PrefabCollection.ContainsKey(PrefabName))
                        {
                            TriggerPrefabLoadSuccess(PrefabCollection[PrefabName]);
                        }
                        else
                        {
                            TriggerPrefabLoadError(PrefabName, ErrorCode.AssetNotFound, string.Empty);
                        }
                    } ),null,new Action<float>( ( float progress ) => { TriggerPrefabLoadProgress( PrefabName, progress ); } ), PendingCallBack,true);
                }
            }
            else
            {
                if (ErrorCallBack != null)
                {
                    ErrorCallBack(PrefabName, ErrorCode.AssetNotFound, string.Empty);
                }
            }
        }

        /// <summary>
        /// Wraps the untyped LoadPrefab and calls GetComponent&lt;T&gt; on the prefab's root.
        /// SuccessCallBack receives null if the root lacks T.
        /// </summary>
        public void LoadPrefab<T>(string PrefabName,int Priority,Action<T> SuccessCallBack,Action<string,ErrorCode,string> ErrorCallBack,Action<float> ProgressCallBack = null,Action<AssetBundleState> PendingCallBack = null) where T : Component
        {
            LoadPrefab( PrefabName, Priority, ( Object ) =>
                                           {
                                               T Component = Object.GetComponent<T>();
                                                    
                                               SuccessCallBack( Component );
                                           }, ErrorCallBack, ProgressCallBack, PendingCallBack );
        }

        /// <summary>
        /// Returns false for an empty name, a missing key or a null or destroyed entry. Unity's
        /// overloaded == treats a destroyed object as null.
        /// </summary>
        public bool HasPrefab(string prefabName)     => !string.IsNullOrEmpty(prefabName) && this.PrefabCollection != null && PrefabCollection.ContainsKey(prefabName) && PrefabCollection[prefabName] != null;
        /// <summary>
        /// Returns true only when the cached prefab's root carries component T.
        /// </summary>
        public bool HasPrefab<T>(string prefabName) where T : Component => this.GetPrefab<T>(prefabName) != null;
        public GameObject GetPrefab(string prefabName)
        {
            if ( HasPrefab( prefabName ) )
            {
                return PrefabCollection[prefabName];
            }
            
            return null;
        }

        public T GetPrefab<T>(string prefabName) where T : Component
        {
            GameObject Prefab = GetPrefab( prefabName );

            if ( Prefab != null )
            {
                T Component = Prefab.GetComponent<T>();
                
                if ( Component != null )
                {
                    return Component;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every T from every cached prefab and its children. GetComponentsInChildren
        /// skips inactive children by default. The order follows the dictionary's enumeration.
        /// </summary>
        public T[] GetPrefabs<T>(  ) where T : Component
        {
            List<T> Result = new List<T>();
            
            foreach ( KeyValuePair<string,GameObject> Elements in PrefabCollection )
            {
                if ( Elements.Value != null )
                {
                    T[] Components = Elements.Value.GetComponentsInChildren<T>();

                    if ( Components != null )
                    {
                        Result.AddRange( Components );
                    }
                }
            }

            return Result.ToArray();
        }

        /// <summary>
        /// Finds the manifest entry whose name equals the lowercased prefab name and builds its
        /// URL. It then asks Unity's Caching whether that hash version is stored locally. It
        /// returns false when no manifest is set or the name is not listed.
        /// </summary>
        public bool HasAssetBundleInCache( string prefabName )
        {
            if( BundleManifestCollection == null )
            {
                return false;
            }
            
            Serializable.BundleManifest Element = BundleManifestCollection.Contents.Where(  x => x.BundleName == prefabName.ToLower() ).FirstOrDefault( );

            if ( Element == null )
            {
                return false;
            }

            string URL = BundlesLoadManager.GetURL( Element.BundleName );

            return Caching.IsVersionCached( URL, Element.BundleHash128 );
        }
        /// <summary>
        /// An override always wins. Events and Boulder bundles need the player state loaded and
        /// locations unlocked; Items bundles need the state loaded and the gold bar HUD unlocked.
        /// For example, priority 20 before the player state loads gives false, while priority 40
        /// always gives true.
        /// </summary>
        public bool IsBundleAllowed(AssetBundleState Bundle)
        {
            if ( Bundle.HasOverrideAllowed )
            {
                return true;
            }
            
            if ( Bundle.Priority == Priorities.Events || Bundle.Priority == Priorities.Boulder )
            {
                return PlayerStateManager.IsStateLoaded && LocationManager.AreLocationUnlocked;
            }
            else if ( Bundle.Priority == Priorities.Items )
            {
                return PlayerStateManager.IsStateLoaded && PlayerStateManager.State.GoldBarHudUnlocked.Value;
            }

            return true;
        }

        /// <summary>
        /// These subscriptions re-run the load queue when conditions checked by IsBundleAllowed may
        /// have changed. AddTo(this) disposes them when this component is destroyed.
        /// </summary>
        public override void OnGameStateLoaded()
        {
            PlayerStateManager.State.GoldBarHudUnlocked.Subscribe( ( Result ) =>
                                                            {
                                                                if ( Result )
                                                                {
                                                                    BundlesLoadManager.RefreshQueue();
                                                                }
                                                            } ).AddTo( this );
            
            PlayerStateManager.State.SeasonReactive.Subscribe(  ( Result ) =>
                                                            {
                                                                if ( LocationManager.AreLocationUnlocked )
                                                                {
                                                                    BundlesLoadManager.RefreshQueue();
                                                                }
                                                            } ).AddTo( this );
        }

        /// <summary>
        /// Re-checks the queued bundles so that any newly allowed ones can start.
        /// </summary>
        public void OnPlotUnlocked()
        {
           BundlesLoadManager.RefreshQueue(); 
        }

        /// <summary>
        /// Zenject method injection. It must run before BundlesLoadManager or SchemaLoadManager is
        /// first read, because both use DiContainer.
        /// </summary>
        [Inject]
        public void Construct( GameSettingsManager gameSettingsManager,PlayerStateManager playerStateManager,LocationManager locationManager,DiContainer diContainer )
        {
            this.GameSettingsManager = gameSettingsManager;
            this.PlayerStateManager = playerStateManager;
            this.LocationManager = locationManager;
            this.DiContainer = diContainer;
        }
    }
}
