using System;
using System.Collections;
using System.Collections.Generic;
using MelleVel.Persisting.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Persisting
{
    /// <summary>
    /// Downloads remote images (ad art, location icons and banners, profile pictures) into sprites.
    /// Each URL is fetched once per session: finished sprites are cached, and callers asking for a
    /// URL that is still downloading wait on the same request.
    /// </summary>
    public class DownloadManager : BasePersistingSubManager
    {
        /// <summary>
        /// {0} is the player's Facebook ID.
        /// </summary>
        const string const_AvatarURL = "https://graph.facebook.com/{0}/picture?type=square&width=128&height=128";

        protected Dictionary<string, Sprite> CachedSprites = new Dictionary<string, Sprite>();
        protected Dictionary<string, List<KeyValuePair<Action<Sprite>, Action>>> PendingCallBacks = new Dictionary<string, List<KeyValuePair<Action<Sprite>, Action>>>();

        /// <summary>
        /// The last avatar URL asked for each image, so a reused row only shows the picture it
        /// asked for last.
        /// </summary>
        protected Dictionary<Image, string> AvatarTargets = new Dictionary<Image, string>();

        /// <summary>
        /// Without callbacks this only warms the cache. A cached sprite is handed over at once;
        /// an empty URL or a failed download calls FailCallBack.
        /// </summary>
        public void DownloadImage(string URL, Action<Sprite> SuccessCallBack = null, Action FailCallBack = null)
        {
            if (string.IsNullOrEmpty(URL))
            {
                FailCallBack?.Invoke();
                return;
            }

            Sprite Cached;
            if (CachedSprites.TryGetValue(URL, out Cached) && Cached != null)
            {
                SuccessCallBack?.Invoke(Cached);
                return;
            }

            List<KeyValuePair<Action<Sprite>, Action>> CallBacks;
            bool IsDownloading = PendingCallBacks.TryGetValue(URL, out CallBacks);
            if (!IsDownloading)
            {
                CallBacks = new List<KeyValuePair<Action<Sprite>, Action>>();
                PendingCallBacks[URL] = CallBacks;
            }
            CallBacks.Add(new KeyValuePair<Action<Sprite>, Action>(SuccessCallBack, FailCallBack));

            if (!IsDownloading)
            {
                StartCoroutine(DownloadImageAsync(URL));
            }
        }

        /// <summary>
        /// Downloads the Facebook profile picture into Target. DefaultSprite, when given, is shown
        /// until the picture arrives; on failure the image keeps what it shows. LoadedCallBack runs
        /// only after the picture was set, and not when Target was destroyed or was given another
        /// avatar in the meantime.
        /// </summary>
        public void LoadAvatar(string FacebookID, Image Target, Sprite DefaultSprite = null, Action<Sprite> LoadedCallBack = null)
        {
            if (Target == null || string.IsNullOrEmpty(FacebookID))
            {
                return;
            }

            if (DefaultSprite != null)
            {
                Target.sprite = DefaultSprite;
            }

            string URL = string.Format(const_AvatarURL, FacebookID);
            AvatarTargets[Target] = URL;

            DownloadImage(URL, Avatar =>
            {
                string LastURL;
                if (!AvatarTargets.TryGetValue(Target, out LastURL) || LastURL != URL)
                {
                    return;
                }
                AvatarTargets.Remove(Target);
                if (Target == null)
                {
                    return;
                }

                Target.sprite = Avatar;
                LoadedCallBack?.Invoke(Avatar);
            }, () =>
            {
                string LastURL;
                if (AvatarTargets.TryGetValue(Target, out LastURL) && LastURL == URL)
                {
                    AvatarTargets.Remove(Target);
                }
            });
        }

        protected IEnumerator DownloadImageAsync(string URL)
        {
            Sprite Result = null;

            using (WWW Request = new WWW(URL))
            {
                while (!Request.isDone)
                {
                    yield return null;
                }

                if (string.IsNullOrEmpty(Request.error))
                {
                    Texture2D Texture = Request.texture;
                    if (Texture != null && Texture.width > 0 && Texture.height > 0)
                    {
                        Result = Sprite.Create(Texture, new Rect(0f, 0f, Texture.width, Texture.height), new Vector2(0.5f, 0.5f));
                    }
                }
                else
                {
                    Debug.LogWarning("DownloadManager: failed to download " + URL + ": " + Request.error);
                }
            }

            if (Result != null)
            {
                CachedSprites[URL] = Result;
            }

            // Removed before the callbacks run, so a callback asking for the same URL again
            // starts from the cache or a fresh download.
            List<KeyValuePair<Action<Sprite>, Action>> CallBacks;
            if (!PendingCallBacks.TryGetValue(URL, out CallBacks))
            {
                yield break;
            }
            PendingCallBacks.Remove(URL);

            foreach (var CallBack in CallBacks)
            {
                try
                {
                    if (Result != null)
                    {
                        CallBack.Key?.Invoke(Result);
                    }
                    else
                    {
                        CallBack.Value?.Invoke();
                    }
                }
                catch (Exception Exception)
                {
                    // One failing caller must not keep the others waiting.
                    Debug.LogException(Exception);
                }
            }
        }
    }
}
