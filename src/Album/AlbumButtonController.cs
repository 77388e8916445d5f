/*
 * Shows the main album button for the current active album. While enabled, it listens to the
 * active album and, if a tutorial was running at enable time, to the tutorial flag. Either change
 * calls Refresh, which drops the old subscriptions and, when no tutorial runs and an album exists,
 * subscribes to that album's skin. Each skin emission sets the icon and picks which countdown, if
 * any, feeds the time label.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;
using MelleVel.Album.Settings;
using System;
using MelleVel.Extensions;
using UniRx;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Scenes.Game;
using MelleVel.Localization;

namespace MelleVel.Album
{
    public class AlbumButtonController : MonoBehaviour
    {
        public GameObject Container;
        public Image AlbumIconImage;
        public TextMeshProUGUI TimeLeftText;
        protected IDisposable TimerText;
        protected IDisposable SkinSubscription;

        #region Core
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected DiContainer DiContainer;
        protected AlbumManager AlbumManager;
        protected GameScene GameScene;

        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AlbumManager albumManager, DiContainer diContainer, GameScene gameScene)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            AlbumManager = albumManager;
            DiContainer = diContainer;
            GameScene = gameScene;
        }

        protected bool IsTutorialActive
        {
            get
            {
                return PlayerStateManager.CurrentLocationState.IsTutorialActive;
            }
        }
        protected bool HasNoAlbum
        {
            get
            {
                return AlbumManager.ActiveAlbum.Value == null;
            }
        }
        protected bool IsReadyToShow
        {
            get
            {
                return IsTutorialActive == false && HasNoAlbum == false;
            }
        }
        #endregion

        #region Event
        public void OnEnable()
        {
            // The tutorial flag is watched only when the tutorial is running at enable time;
            // otherwise it is not observed until the next enable.
            if (IsTutorialActive)
            {
                PlayerStateManager.CurrentLocationState.IsTutorialActiveRx.TakeUntilDisable(gameObject).Subscribe(OnTutorialStatusChanged).AddTo(this);
            }
            // TakeUntilDisable ends both subscriptions on disable, so each OnEnable starts fresh
            // ones.
            AlbumManager.ActiveAlbum.TakeUntilDisable(gameObject).Subscribe(OnActiveAlbumChanged).AddTo(this);
        }

        protected void OnTutorialStatusChanged(bool Status)
        {
            Refresh();
        }

        protected void OnActiveAlbumChanged(AlbumSetting Album)
        {
            Refresh();
        }
        #endregion

        #region Album
        protected void Refresh()
        {
            if(TimerText != null)
            {
                TimerText.Dispose();
            }
            if (SkinSubscription != null)
            {
                SkinSubscription.Dispose();
            }
            // The button stays hidden during a tutorial or when AlbumManager has no active album;
            // the old subscriptions are already disposed at this point.
            if (!IsReadyToShow)
            {
                Container.SetActiveOptimized(false);
                return;
            }
            // The active album is passed as state so the skin callback receives the setting it was
            // subscribed for.
            SkinSubscription = AlbumManager.ActiveAlbum.Value.SkinBundle.Skin.SubscribeWithState(AlbumManager.ActiveAlbum.Value, OnBundleSkinChanged).AddTo(this);
        }

        protected void OnBundleSkinChanged(AlbumBundleSkin Bundle, AlbumSetting Setting)
        {
            if (!IsReadyToShow || Bundle == null)
            {
                Container.SetActiveOptimized(false);
                return;
            }
            // The label starts hidden and is shown only once a timer emits a positive value; when
            // no timer is chosen below, it stays hidden.
            TimeLeftText.SetActiveOptimized(false);
            // An unpurchased album counts down its remaining sale time. A purchased one shows its
            // purchase cooldown only when the setting asks for it and has one.
            if (!Setting.IsPurchased)
            {
                TimerText = Setting.TimeRemainingReactive.Subscribe(OnTimeLeftChanged).AddTo(this);
            }
            else if (Setting.ShowPurchaseCoolDownTimer && Setting.HasPurchaseCoolDownTimer)
            {
                TimerText = Setting.AlbumState.CoolDownTimeLeftReactive.Subscribe(OnTimeLeftChanged).AddTo(this);
            }
            Container.SetActiveOptimized(true);
            AlbumIconImage.sprite = Bundle.AlbumIcon;
        }

        protected void OnTimeLeftChanged(long TimeLeft)
        {
            // Example: 90 seconds becomes a TimeSpan of 1 minute 30 seconds, which
            // ToReadableString formats; zero or negative values hide the label.
            if (TimeLeft > 0)
            {
                TimeSpan timeLeft = TimeSpan.FromSeconds(TimeLeft);
                TimeLeftText.SetLocalText(timeLeft.ToReadableString());
                TimeLeftText.SetActiveOptimized(true);
            }
            else
            {
                TimeLeftText.SetActiveOptimized(false);
            }
        }
        public void OnClick()
        {
            // AlbumManager.OnClick returns early when the active album is null.
            AlbumManager.OnClick(AlbumManager.ActiveAlbum.Value);
        }
        #endregion
    }
}
