/*
 * Popup describing an album that is still on sale. On enable, it shows the price from IAPManager
 * and follows the album's remaining time, closing itself when time runs out. The purchase button
 * buys through the store when the album is a valid in-app product; otherwise it opens the album's
 * purchase URL.
 */
using System;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using MelleVel.Album.Settings;
using TMPro;
using UniRx;
using MelleVel.Settings;
using MelleVel.Extensions;
using MelleVel.IAP;
using MelleVel.Localization;
using MelleVel.State;

namespace MelleVel.Album.Popups
{
    public class AlbumDescriptionPopup : BaseAlbumPopup
    {
        public TextMeshProUGUI TimeLeftText;
        public TextMeshProUGUI PriceText;
        protected IDisposable Timer;

        #region Core
        protected GameSettingsManager GameSettingsManager;
        protected IAPManager IAPManager;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, IAPManager iAPManager)
        {
            GameSettingsManager = gameSettingsManager;
            IAPManager = iAPManager;
        }
        #endregion

        #region Event
        public void OnEnable()
        {
            // Disposes the previous countdown so that re-enabling the popup does not leave two
            // subscriptions updating the label.
            if (Timer != null)
            {
                Timer.Dispose();
            }
            Timer = AlbumSetting.TimeRemainingReactive.Subscribe(OnTimeLeftChanged).AddTo(this);
            if (PriceText != null)
            {
                PriceText.SetLocalText(IAPManager.GetPrice(AlbumSetting));
            }
        }

        protected void OnTimeLeftChanged(long SecondsLeft)
        {
            // Any value below one second, including zero, closes the popup instead of showing a
            // time.
            if (SecondsLeft < 1)
            {
                AutoHide();
                return;
            }
            TimeSpan timeLeft = TimeSpan.FromSeconds(SecondsLeft);
            if (TimeLeftText != null)
            {
                TimeLeftText.SetLocalText(timeLeft.ToReadableString());
            }
        }
        #endregion

        #region Purchase
        public void PurchaseClicked()
        {
            bool IsIAP = IAPManager.IsValidIAP(AlbumSetting);
            if (IsIAP)
            {
                IAPManager.BuyProductID(AlbumSetting);
            }
            else if (string.IsNullOrEmpty(AlbumSetting.PurchaseURL) == false)
            {
                GameSettingsManager.OpenURL(AlbumSetting.PurchaseURL);
            }
            // The popup closes after every click, even when no store product or URL exists and
            // nothing was opened.
            AutoHide();
        }
        #endregion
    }
}
