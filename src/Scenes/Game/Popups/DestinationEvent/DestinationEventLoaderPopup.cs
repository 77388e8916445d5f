/*
 * Shows a loading popup while a destination event's skin bundle downloads. Show(setting) stores
 * the event setting and must run before the object is enabled, because OnEnable reads it. On
 * enable the popup sets a localized banner message, or hides the text if the key does not resolve.
 * It then asks the location's external assets for the banner sprite, with a loader object visible
 * until it arrives. It also mirrors the bundle's download progress into a fill bar and auto-hides
 * once the bundle reports a successful download.
 */
using MelleVel.Base;
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Scenes.Game.Popups;
using MelleVel.Settings.Elements.DestinationEvent;
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
namespace MelleVel.Scenes.Game.Popups.DestinationEvent
{

    public class DestinationEventLoaderPopup : BasePopup
    {

        public TextMeshProUGUI BannerText;

        public GameObject BannerImageLoader;

        public Image BannerImage;

        public Image ProgressBar;


        protected DestinationEventSetting EventSetting;

        protected IDisposable ProgressSubscriber;

        protected IDisposable CompleteSubscriber;

        protected LocationManager LocationManager;

        protected DestinationEventManager DestinationEventManager;


        public void Show(DestinationEventSetting pEventSetting)
        {
            EventSetting = pEventSetting;
            Show();
        }

        public void OnEnable()
        {
            // The key embeds the event's location ID, so a location with ID "X" looks up
            // "[#X.Loader.Message]". When that key cannot be resolved, the text is hidden instead
            // of showing the raw key.
            string BannerTextID = "[#" + EventSetting.LocationID + ".Loader.Message]";
            if (LocalizationManager.Resolvable(BannerTextID).Resolvable)
            {
                LocalizedTextExtension.SetLocalText(BannerText, LocalizationManager.Resolve((LocalizedTextParameters)BannerTextID));
                BannerText.SetActiveOptimized(true);
            }
            else
            {
                BannerText.SetActiveOptimized(false);
            }
            // The banner stays hidden and the loader shown until the download callback delivers a
            // sprite. The failure callback only hides the loader, so a failed download leaves no
            // banner at all.
            BannerImage.SetActiveOptimized(false);
            BannerImageLoader.SetActiveOptimized(true);
            LocationManager.ExternalAssets.DownloadBanner<DestinationEventSkin>(EventSetting, delegate (Sprite Banner)
            {
                // If the image was destroyed before the callback runs, or no sprite came back,
                // nothing is assigned and the loader stays visible.
                if (BannerImage != null && BannerImage.gameObject != null && Banner != null)
                {
                    BannerImage.sprite = Banner;
                    BannerImage.SetActiveOptimized(true);
                    BannerImageLoader.SetActiveOptimized(false);
                }
            }, delegate
            {
                BannerImageLoader.SetActiveOptimized(false);
            });
            // The progress subscription is disposed before resubscribing and the complete one ends
            // on disable; both are also tied to this object's lifetime by AddTo.
            if (ProgressSubscriber != null)
            {
                ProgressSubscriber.Dispose();
            }
            ProgressSubscriber = EventSetting.SkinBundle.DownloadProgress.Subscribe(OnDownloadProgressChanged).AddTo(this);
            // TakeUntilDisable ends the completion stream when this object is disabled, so a later
            // success does not hide a popup that is already closed.
            CompleteSubscriber = EventSetting.SkinBundle.HasDownloaded.TakeUntilDisable(gameObject).Subscribe(OnDownloadComplete).AddTo(this);
        }

        protected void OnDownloadProgressChanged(float Progress)
        {
            // Unity clamps fillAmount to 0..1, so progress outside that range shows as an empty or
            // full bar.
            ProgressBar.fillAmount = Progress;
        }

        protected void OnDownloadComplete(bool Status)
        {
            // A false status leaves the popup open and keeps showing progress.
            if (Status)
            {
                AutoHide();
            }
        }

        /// <summary>
        /// Zenject calls this on injection, which has to happen before OnEnable uses
        /// LocationManager.
        /// </summary>
        [Inject]
        public void Construct(LocationManager locationManager, DestinationEventManager destinationEventManager)
        {
            LocationManager = locationManager;
            DestinationEventManager = destinationEventManager;
        }

    }

}
