/*
 * Displays one native ad as a countdown popup. The adapter sets the callbacks and the ad, then
 * activates the object. OnEnable resets the view, starts a one-second repeating UpdateTimer and,
 * for FullScreen ads, loads the content image. When the counter reaches zero, TimerEnded unlocks
 * the banner button, shows the close button and swaps in the banner image. Hide deactivates the
 * popup and fires the close and success callbacks.
 */
using System;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Settings;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;

namespace MelleVel.Monetization.NativeAds
{
    public class NativeAdsPopup : MonoBehaviour
    {
        public Image Fill;
        public Image ImageContent;
        public Button CloseBtn;
        public Button BannerBtn;
        public TextMeshProUGUI Counter;
        public GameObject Timer;
        public GameObject Overlay;
        public TextMeshProUGUI MessageText;

        protected NativeAdTypes NativeAdType;
        protected NativeAdsItemSetting SelectedNativeAd;

        protected Action AdCloseCallBack;
        protected Action AdSuccessCallBack;
        protected Action AdStartedCallBack;

        /// <summary>
        /// Every write refreshes the Counter text, so the displayed number follows each decrement.
        /// </summary>
        protected float AdCounter
        {
            get
            {
                return mAdCounter;
            }
            set
            {
                mAdCounter = value;
                Counter.SetLocalText(mAdCounter.ToString());
            }
        }

        protected float mAdCounter = 0;
        protected GameSettingsManager GameSettingsManager;
        protected DownloadManager DownloadManager;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, DownloadManager downloadManager)
        {
            GameSettingsManager = gameSettingsManager;
            DownloadManager = downloadManager;
        }

        public void SetAdCloseCallBack(Action onAdClosed)
        {
            AdCloseCallBack = onAdClosed;
        }

        public void SetAdSuccessCallBack(Action onAdSuccess)
        {
            AdSuccessCallBack = onAdSuccess;
        }

        public void SetNativeAd(NativeAdsItemSetting pSelectedNativeAd)
        {
            SelectedNativeAd = pSelectedNativeAd;
        }

        public void OnEnable()
        {
            // The child canvas is pointed at the main camera on each activation.
            GetComponentInChildren<Canvas>().worldCamera = Camera.main;

            // SelectedNativeAd must be set before activation, because its Time seeds the countdown
            // here.
            AdCounter = SelectedNativeAd.Time;

            BannerBtn.interactable = false;
            Fill.fillAmount = 1;
            MessageText.SetLocalText("Loading Ad...");
            Timer.SetActive(true);
            CloseBtn.gameObject.SetActive(false);
            ImageContent.gameObject.SetActive(false);

            // The countdown starts before any image download finishes, so the content appears
            // whenever it arrives.
            StartTimer();

            if (SelectedNativeAd.Type == NativeAdTypes.FullScreen && !string.IsNullOrEmpty(SelectedNativeAd.ContentUrl))
            {
                DownloadManager.DownloadImage(SelectedNativeAd.ContentUrl, Content =>
                {
                    ImageContent.sprite = Content;
                    ImageContent.gameObject.SetActive(true);
                }, () =>
                {
                });
            }

            Show();
        }

        private void Show()
        {
            AdStartedCallBack?.Invoke();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            // The close callback fires before the success callback, so the adapter's OnAdClosed
            // draws the next ad before OnAdSuccess runs.
            AdCloseCallBack?.Invoke();
            AdSuccessCallBack?.Invoke();
        }

        public void OnClickBanner()
        {
            string redirectURL = string.Empty;
            // Only AndroidUrl is read, and nothing opens when it is empty.
            redirectURL = SelectedNativeAd.AndroidUrl;
            if (!string.IsNullOrEmpty(redirectURL))
            {
                GameSettingsManager.OpenURL(redirectURL);
            }
        }

        protected void TimerEnded()
        {
            // This guard makes the body run once per show, since OnEnable resets interactable to
            // false.
            if (!BannerBtn.interactable)
            {
                BannerBtn.interactable = true;

                Timer.SetActive(false);
                // Stops the repeating UpdateTimer calls started by StartTimer.
                CancelInvoke("UpdateTimer");
                CloseBtn.gameObject.SetActive(true);

                if (!string.IsNullOrEmpty(SelectedNativeAd.BannerUrl))
                {
                    DownloadManager.DownloadImage(SelectedNativeAd.BannerUrl, Content =>
                    {
                        ImageContent.sprite = Content;
                        ImageContent.gameObject.SetActive(true);
                    }, () =>
                    {
                    });
                }
            }
        }

        protected void StartTimer()
        {
            // The first call runs immediately, then one runs every second.
            InvokeRepeating("UpdateTimer", 0, 1);
        }

        protected void UpdateTimer()
        {
            // Example: with Time 5, calls at 0, 1, 2, 3 and 4 seconds give counters 4, 3, 2, 1 and
            // 0, and fill amounts 0.8 down to 0. TimerEnded then runs about four seconds after
            // activation.
            AdCounter--;
            Fill.fillAmount = AdCounter / SelectedNativeAd.Time;

            if (int.Parse(AdCounter.ToString()) == 0)
            {
                TimerEnded();
            }
        }
    }
}
