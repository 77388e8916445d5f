/*
 * Offers the friends boost in exchange for a rewarded video. On enable it follows the boost's
 * remaining time and shows it as readable text. Before showing, the popup chooses the ad or no-ad
 * container based on ad availability and connectivity. A successful video adds boost time, hides
 * the popup and grants a jar, while a failed one asks the popup manager to show a video error.
 */
using UnityEngine.UI;
using UnityEngine;
using MelleVel.Base;
using MelleVel.Monetization;
using MelleVel.Extensions;
using TMPro;
using UnityEngine.Events;
using MelleVel.State;
using MelleVel.State.Elements;
using UniRx;
using MelleVel.Persisting;
using Zenject;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Popups.UnpaidSalaries
{
    public class UnpaidSalariesPopup : BasePopup
    {
        public GameObject AdsAvailableContainer;
        public GameObject AdsNotAvailableContainer;
        public TextMeshProUGUI TimeLeft;

        protected PlayerStateManager PlayerStateManager;
        protected AdsManager AdsManager;
        protected GameScene GameScene;

        public AdPlacement AdPlacement { get { return AdPlacement.FriendsBoost; } }
        /// <summary>
        /// Looked up from the current location every time it is accessed, so it follows the
        /// player's current location.
        /// </summary>
        public BoostState BoostState { get { return CurrentLocationState.GetBoost(BoostTypes.Friends); } }

        public void OnEnable()
        {
            // The subscription stops when this component is disabled and is created again on the
            // next enable.
            BoostState.TimeLeftReactive.TakeUntilDisable(this).SampleAsTimer().Subscribe(OnTimeLeftChanged).AddTo(this);
        }

        protected void OnTimeLeftChanged(double Seconds)
        {
            // A time of zero or less clears the text instead of showing a zero duration.
            if(Seconds > 0)
            {
                TimeLeft.SetLocalText(System.TimeSpan.FromSeconds(Seconds).ToReadableString(true) );
            }
            else
            {
                TimeLeft.SetLocalText( string.Empty);
            }
        }

        protected bool CheckAdAvailableAndOnline()
        {
            // The ad container needs both an available ad and an internet connection. If either
            // one is missing, the no-ad container shows instead.
            bool IsAdAvailable = AdsManager.AdAvailable(AdPlacement, null, false);
            bool IsOnline = PlayerStateManager.IsConnectedToInternet;
            bool ShouldShowAdsContainers = IsAdAvailable && IsOnline;
            AdsAvailableContainer.gameObject.SetActive(ShouldShowAdsContainers);
            AdsNotAvailableContainer.gameObject.SetActive(!ShouldShowAdsContainers);
            return ShouldShowAdsContainers;
        }

        public void ShowIfAvailable()
        {
            // The result is ignored: the popup always opens and shows whichever container applies.
            CheckAdAvailableAndOnline();
            Show();
        }

        public void PaySalaries_Clicked()
        {
            AdsManager.ShowRewardedVideo(AdPlacement, AdSuccessCallBack, AdFailedCallBack);
        }

        /// <summary>
        /// Boost time is added before the popup hides and before the jar is granted.
        /// </summary>
        public void AdSuccessCallBack()
        {
            CurrentLocationState.AddBoostTime(BoostTypes.Friends);
            ManualHide();
            AdsManager.GiveJar();
        }

        public void AdFailedCallBack()
        {
            this.GameScene.ControllerSettings.PopupManager.ShowVideoError(true);
        }

        protected GrowLocationState CurrentLocationState => PlayerStateManager.CurrentLocationState;

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, AdsManager adsManager, GameScene gameScene)
        {
                PlayerStateManager = playerStateManager;
                AdsManager = adsManager;
                GameScene = gameScene;
        }
    }
}
