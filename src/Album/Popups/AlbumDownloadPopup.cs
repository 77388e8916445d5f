/*
 * Popup for an album the player owns. It shows a loading view until a download URL exists, either
 * in the album setting or once the player's album state receives one, and then shows the content.
 * Its buttons open the download link or send a support email naming the album and transaction.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using MelleVel.Album.Settings;
using TMPro;
using System;
using MelleVel.Settings;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.RemoteAssets.Base;
using MelleVel.Scenes.Game;
using UniRx;

namespace MelleVel.Album.Popups
{
    public class AlbumDownloadPopup : BaseAlbumPopup
    {
        public GameObject LoadingContainer;
        public GameObject ContentContainer;

        #region Core
        protected GameSettingsManager GameSettingsManager;

        protected GameScene GameScene;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, GameScene gameScene)
        {
            GameSettingsManager = gameSettingsManager;
            GameScene = gameScene;
        }
        #endregion

        #region Interface
        public void OnEnable()
        {
            // A URL in the setting is enough to show the content at once. Otherwise the popup
            // waits on the state's reactive URL, and empty values keep the loading view.
            if (string.IsNullOrEmpty(AlbumSetting.DownloadURL) == false)
            {
                LoadingContainer.SetActiveOptimized(false);
                ContentContainer.SetActiveOptimized(true);
            }
            else
            {
                LoadingContainer.SetActiveOptimized(true);
                ContentContainer.SetActiveOptimized(false);
                AlbumState.DownloadURL.Subscribe(OnDownloadURLChanged).AddTo(this);
            }
        }

        protected void OnDownloadURLChanged(string URL)
        {
            if (string.IsNullOrEmpty(URL) == false)
            {
                LoadingContainer.SetActiveOptimized(false);
                ContentContainer.SetActiveOptimized(true);
            }
        }

        public void DownloadClicked()
        {
            string url = AlbumSetting.DownloadURL;
            // The state's URL, when set, takes precedence over the setting's URL.
            if (string.IsNullOrEmpty(AlbumState.DownloadURL.Value) == false)
            {
                url = AlbumState.DownloadURL.Value;
            }
            GameSettingsManager.OpenURL(url);
        }

        public void IssueClicked()
        {
            LocalizedTextParameters Params = new LocalizedTextParameters();
            Params.SetText("[#Albums.Text.EmailSupport]");
            // The album title and the stored transaction ID fill the parameters of the localized
            // support text.
            Params.SetParameters(new Dictionary<string, string> {
                { "album", AlbumSetting.Title },
                { "transactionID", AlbumSetting.AlbumState.TransactionID }
            });
            string EmailBody = LocalizationManager.Resolve(Params);
            GameSettingsManager.SendEmailSupport(EmailBody);
        }
        #endregion
    }
}
