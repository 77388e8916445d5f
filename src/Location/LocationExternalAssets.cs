/*
 * Builds icon and banner image URLs for a skinned location setting by inserting its SkinPrefabID
 * into fixed templates. It then passes each URL to the injected DownloadManager along with the
 * caller's success and failure callbacks.
 */
using MelleVel.Location.Setting;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Elements;
using System;
using UnityEngine;
using Zenject;

namespace MelleVel.Location
{
    public class LocationExternalAssets : MonoBehaviour
    {
        /// <summary>
        /// In both templates, {0} is replaced by the setting's SkinPrefabID; the icon is a PNG and
        /// the banner a JPG.
        /// </summary>
        const string const_LocationIconURL = "https://assets.example/{0}/Icon.png";
        const string const_LocationBannerURL = "https://assets.example/{0}/Banner.jpg";
        protected DownloadManager DownloadManager;

        [Inject]
        public void Construct(DownloadManager downloadManager)
        {
            DownloadManager = downloadManager;
        }
        public void DownloadIcon<TSkin>(BaseSkinnedLocationSetting<TSkin> Setting,
            Action<Sprite> SuccessCallBack, Action FailCallBack)
            where TSkin : GameSkin
        {
            // For an ID of Forest, the path segment becomes Forest followed by /Icon.png.
            string IconURL = string.Format(const_LocationIconURL, Setting.SkinPrefabID);
            DownloadManager.DownloadImage(IconURL, SuccessCallBack, FailCallBack);
        }

        public void DownloadBanner<TSkin>(BaseSkinnedLocationSetting<TSkin> Setting,
            Action<Sprite> SuccessCallBack, Action FailCallBack) where TSkin : GameSkin
        {
            // Same substitution as the icon, giving the ID followed by /Banner.jpg.
            string BannerURL = string.Format(const_LocationBannerURL, Setting.SkinPrefabID);
            DownloadManager.DownloadImage(BannerURL, SuccessCallBack, FailCallBack);
        }
    }
}
