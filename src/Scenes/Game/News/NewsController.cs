                using System.Collections;
                using System.Collections.Generic;
                using System.Linq;
                using MelleVel.Crypto;
                using MelleVel.DataTypes;
                using MelleVel.Localization;
                using MelleVel.Server;
                using MelleVel.State;
                using TMPro;
                using UnityEngine;
                using UnityEngine.SocialPlatforms;
                using UniRx;
                using UnityEngine.UI;
                using Newtonsoft.Json;
                using Newtonsoft.Json.Bson;
                using MelleVel.Extensions;
                using Zenject;
                using UnityEngine.Analytics;

                namespace MelleVel.Scenes.Game.News
                {
                    /// <summary>
                    /// Fetches the news feed through the cached-content base, marks unread news,
                    /// and drives the news button, its unread badge, and banner downloads.
                    /// </summary>
                    public class NewsController : ServerCachableStaticContent<List<NewsItem>>
                    {
                        public const string LIVE_URL = "https://news.example/files/news.json";
                        public const string DEV_URL = "https://news-dev.example/dev-news2.json";

                        public const string CACHE_KEY = "News";
                        public const string RESOURCE_KEY = "News";
                        public const string RESOURCE_MODIFIED_KEY = "NewsModified";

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
                        
                        protected override string ContentUrl
                        {
                            get { return LIVE_URL; }
                        }
                        
                        public            ReactiveBool _IsNewsReady;
                        protected         ReactiveBool _IsUnread;
                        protected         Dictionary<string, NewsBannerParameters> _BannersLoader;
                        protected         bool         IsNewsSetup = false;

                        public            ReactiveBool       IsNewsReady
                        {
                            get
                            {
                                if (_IsNewsReady == null)
                                {
                                    _IsNewsReady = new ReactiveBool(false);
                                }
                                return _IsNewsReady;
                            }
                        }
                        
                        public            ReactiveBool  IsUnread
                        {
                            get
                            {
                                if (_IsUnread == null)
                                {
                                    _IsUnread = new ReactiveBool(false);
                                }
                                return _IsUnread;
                            }
                        }
                        
                        protected Dictionary<string, NewsBannerParameters> BannersLoader
                        {
                            get
                            {
                                if (_BannersLoader == null)
                                {
                                    _BannersLoader = new Dictionary<string, NewsBannerParameters>();
                                }
                                return _BannersLoader;
                            }
                        }

                        public            GameObject   Button;
                        public            GameObject   NotificationIcon;
                        protected         PlayerStateManager PlayerStateManager;
                        protected         GameScene    GameScene;
                        protected         ServerManager      ServerManager;
                        protected         Dependency.DependencyManager DependencyManager;

                        [Inject]
                        public void Construct(PlayerStateManager playerStateManager, GameScene gameScene, ServerManager serverManager, Dependency.DependencyManager dependencyManager)
                        {
                            PlayerStateManager = playerStateManager;
                            GameScene          = gameScene;
                            ServerManager      = serverManager;
                            DependencyManager  = dependencyManager;
                        }

                        public void OnEnable()
                        {
                            // Both subscriptions end on disable, so each enable subscribes again
                            // without doubling up.
                            this.IsNewsReady.TakeUntilDisable(this.gameObject).Subscribe(OnIsNewsReadyChanged).AddTo(this);
                            this.IsUnread.TakeUntilDisable(this.gameObject).Subscribe(OnIsUnreadChanged).AddTo(this);
                            
                            // Tutorial changes are only watched if the tutorial is active at
                            // enable time; once it has ended, the button depends only on news
                            // readiness.
                            if (PlayerStateManager.CurrentLocationState.IsTutorialActive)
                            {
                                PlayerStateManager.CurrentLocationState.IsTutorialActiveRx.TakeUntilDisable(this.gameObject).Subscribe(OnTutorialActiveChanged).AddTo(this);
                            }
                            // Starts false; after the first finished download the static flag
                            // makes later enables in this session read from the cache.
                            DownloadContent(ForceUseCache);
                        }

            protected void OnIsNewsReadyChanged(bool v)
            {
                CheckToShowNewsButton();
            }

                        protected void OnTutorialActiveChanged(bool Active)
                        {
                            CheckToShowNewsButton();
                        }

            protected void OnIsUnreadChanged(bool v)
            {
                if (NotificationIcon != null)
                {
                    NotificationIcon.gameObject.SetActive(v);
                } 
            }

            /// <summary>
            /// The button shows only when news has loaded and the tutorial is not running.
            /// </summary>
            protected void CheckToShowNewsButton()
            {
                if (IsNewsReady.Value && !PlayerStateManager.CurrentLocationState.IsTutorialActive)
                {
                    Button.SetActiveOptimized(true);
                }
                else
                {
                    Button.SetActiveOptimized(false);
                }
                
            }


                        protected override List<NewsItem> ProcessContent(List<NewsItem> Content)
                        {
                            // Takes the newest timestamp that is not in the future. With no past
                            // items it gives DateTime.MinValue, so nothing counts as unread.
                            var LastRecent = ((Content).Where(x => x.DateTime <= System.DateTime.UtcNow).Select(x => x.DateTime).OrderByDescending(x => x)).FirstOrDefault();
                            // Unread is decided from every past item, before the platform filter
                            // below is applied.
                            IsUnread.Value = PlayerStateManager.State.LastSeenNews < LastRecent;
                            IsNewsReady.Value = true;
			    // New content means the popup must be set up again on the next click.
			    IsNewsSetup = false;
                            // Keeps items for any platform or the current one that are already
                            // due, newest first, at most five.
                            return (((((Content).Where(x => x.Platform == NewsPlatform.All || x.Platform == NewsPlatformInstance.CurrentPlatform).Where(x => x.DateTime <= System.DateTime.UtcNow))).OrderByDescending(x => x.DateTime)).Take(5)).ToList();
                        }

            /// <summary>
            /// Opening the news marks it read at the current UTC time, even when the list is empty
            /// and no popup opens.
            /// </summary>
            public void OnNewsButtonClicked()
            {
                IsUnread.Value = false;
                PlayerStateManager.State.LastSeenNews = System.DateTime.UtcNow;

                if (ContentObject != null && ContentObject.Count > 0)
                {
                    // The popup is built once per processed content set and reused on later
                    // clicks.
                    if (!IsNewsSetup)
                    {
                        GameScene.ControllerSettings.PopupManager.NewsPopup.Setup(ContentObject);
                        IsNewsSetup = true;
                    }

                    GameScene.ControllerSettings.PopupManager.NewsPopup.Show();
                }
            }

                        /// <summary>
                        /// Starts one download per URL and keeps it in the dictionary, so repeat
                        /// requests share the same request and sprite.
                        /// </summary>
                        public void LoadBanner(string imageURL, System.Action<Sprite> CallBack)
                        {
                            if (!BannersLoader.ContainsKey(imageURL))
                            {
                                BannersLoader.Add(imageURL, new NewsBannerParameters()
                                {
                                    Client = new WWW(imageURL)
                                });

                                StartCoroutine(MonitorBannerAsync(imageURL));
                            }

                            // A sprite that is already built is returned at once; otherwise the
                            // callback waits for the download.
                            if (BannersLoader.ContainsKey(imageURL) && BannersLoader[imageURL].Sprite != null)
                            {
                                CallBack(BannersLoader[imageURL].Sprite);
                            }
                            else
                            {
                                StartCoroutine(LoadBannerAsync(imageURL, CallBack));   
                            }
                        }
                        
                        protected IEnumerator MonitorBannerAsync(string imageURL)
                        {
                            if (BannersLoader.ContainsKey(imageURL))
                            {
                                var Request = BannersLoader[imageURL].Client;
                                while (!Request.isDone)
                                    yield return true;

                                // A failed download leaves Sprite null, and waiting callbacks then
                                // receive null.
                                if (Request.isDone && Request.texture != null)
                                {
                                    // Builds a sprite from the whole texture with its pivot at the
                                    // center.
                                    var Sprite = BannersLoader[imageURL].Client.texture.CreateSprite(new Rect(0f, 0f, BannersLoader[imageURL].Client.texture.width, Request.texture.height), new Vector2(0.5f,0.5f));
                                    BannersLoader[imageURL].Sprite = Sprite;
                                }
                            }
                        }

                        /// <summary>
                        /// Waits for the shared request, then waits a short delay and the end of a
                        /// frame so the monitor coroutine has time to build the sprite.
                        /// </summary>
                        protected IEnumerator LoadBannerAsync(string imageURL, System.Action<Sprite> CallBack)
                        {
                            if (BannersLoader.ContainsKey(imageURL))
                            {
                                var Request = BannersLoader[imageURL].Client;
                                while (!Request.isDone)
                                    yield return true;

                                yield return new WaitForSeconds(0.1f);
                                yield return new WaitForEndOfFrame();
                                CallBack(BannersLoader[imageURL].Sprite);
                            }
                        }


                        /// <summary>
                        /// Static, so the flag is shared by every instance for the whole session.
                        /// </summary>
                        public static bool ForceUseCache = false;

                        protected override void DownloadCompleteCallBack()
                        {
                            ForceUseCache = true;
                        }
                    }
                }
