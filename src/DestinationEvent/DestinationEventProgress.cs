/*
 * Shows the progress widget for the event the player is currently visiting, reading that event
 * through the inherited LocationManager lookup. On enable it subscribes to the event's lifetime
 * cash, remaining time and the location's music boost. From these it redraws the reward dots, fill
 * bar, progress label and timer, and hides some UI while the boost is active. The leaderboard
 * button does one of three things: it opens the tournament popup, sends an EventJoin request to
 * the server, or asks for a nickname first. IsRequestDone blocks a second join while one is in
 * flight. The services used here arrive through the injected Construct method.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.DataTypes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.State;
using MelleVel.State.Elements;
using MelleVel.Server;
using MelleVel.DestinationEvent.Elements;
using MelleVel.Utils;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using TMPro;
using MelleVel.Localization;
using MelleVel.GameTime;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;
using MelleVel.Extensions;
using MelleVel.Persisting;

namespace MelleVel.DestinationEvent
{
    public class DestinationEventProgress : BaseDestinationEventElement
    {
        public GameObject ContentRoot;

        public TextMeshProUGUI TimerLabel;

        public Image ProgressFill;

        public TextMeshProUGUI TitleLabel;

        public TextMeshProUGUI ProgressLabel;

        public Transform ProgressDotsRoot;

        public DestinationProgressDot ProgressDotPreset;

        public GameObject RootLeaderboard;

        /// <summary>
        /// Objects hidden while the music boost is active; they are added to
        /// VisibilityContainerHiddenInDJ together with VisibilityInterfaceUI.
        /// </summary>
        public GameObject[] ContainerHiddenInDJ;

        public GameInterfaceBasedVisibility[] VisibilityInterfaceUI;

        /// <summary>
        /// Backing field for EventProgressDots; stays null until that property is first read.
        /// </summary>
        protected ComponentPooler mEventProgressDots;

        protected DiContainer DiContainer;

        protected DestinationEventManager DestinationEventManager;

        protected GameScene GameScene;

        protected GameSettingsManager GameSettingsManager;

        protected PlayerStateManager PlayerStateManager;

        protected ServerManager ServerManager;

        protected AnalyticsManager AnalyticsManager;

        public ComponentPooler EventProgressDots
        {
            get
            {
                if (mEventProgressDots == null)
                {
                    // The pool is built on first access, parents its dots under ProgressDotsRoot
                    // and clones ProgressDotPreset.
                    mEventProgressDots = ComponentPooler.Create<DestinationProgressDot>(this.DiContainer, ProgressDotsRoot, ProgressDotPreset, 10);
                }
                return mEventProgressDots;
            }
        }

        protected Currency CashLastProgressUpdate = Currency.ZERO;

        /// <summary>
        /// Holds whatever OnMusicBoostStatusChange hid, so that Release can restore all of it at
        /// once when the boost ends.
        /// </summary>
        protected ComponentVisibilityContainer VisibilityContainerHiddenInDJ = new ComponentVisibilityContainer();

        /// <summary>
        /// False from the moment a join request is sent until either of its callbacks runs. While
        /// it is false, leaderboard clicks that would join or prompt do nothing.
        /// </summary>
        protected bool IsRequestDone = true;

        public void OnEnable()
        {
            // With no visiting event the whole widget switches itself off before any subscription
            // is made, so nothing below runs against a null setting.
            if (this.EventSetting == null)
            {
                gameObject.SetActiveOptimized(false);
                return;
            }
            TitleLabel.SetLocalText(EventSetting.Title);

            // Once extra time has been bought, the daily reward button is hidden while this widget
            // is enabled.
            if (EventSetting.EventState.HasBoughtExtraTime)
            {
                GameScene.LayoutReferences.DailyRewardButton.gameObject.SetActiveOptimized(false);
            }
            
            RootLeaderboard.SetActiveOptimized(EventSetting.EventState.IsEventLeaderboardActive);

            // Every subscription ends when this object is disabled, so each OnEnable subscribes
            // afresh without stacking duplicates. AddTo also ties them to this component's
            // lifetime.
            PlayerStateManager.CurrentLocationState.GetBoost(BoostTypes.Music).IsActiveReactive.TakeUntilDisable(this.gameObject).Subscribe(OnMusicBoostStatusChange).AddTo(this);

            EventSetting.EventState.LifeTimeCashEarningReactive.TakeUntilDisable(this.gameObject).Subscribe(OnLifeTimeCashChanged).AddTo(this);
           
            EventSetting.TimeRemainingReactive.TakeUntilDisable(this.gameObject).Subscribe(this.OnTimeLeftChanged).AddTo(this);

            // Content is revealed only after the bindings above have pushed their first values.
            ContentRoot.SetActiveOptimized(true);
        }

        protected void OnMusicBoostStatusChange(bool status)
        {
            // True hides both groups through the container. False releases the container, which
            // brings back everything it hid.
            if (status)
            {
                VisibilityContainerHiddenInDJ.Add(this.VisibilityInterfaceUI);
                VisibilityContainerHiddenInDJ.Add(this.ContainerHiddenInDJ);
            }
            else
            {
                VisibilityContainerHiddenInDJ.Release();
            }
        }

        protected void OnTimeLeftChanged(long TimeLeft)
        {
            // The pushed value is ignored and EventSetting.TimeRemaining is read directly, as
            // seconds, for the readable countdown.
            TimerLabel.text = TimeSpan.FromSeconds(EventSetting.TimeRemaining).ToReadableString(true);
        }

        protected void OnLifeTimeCashChanged(Currency LifeTimeCashEarning)
        {
            var EventRewards = EventSetting.Rewards;

            // One flag per reward, in reward order, set true where the earnings meet or pass that
            // reward's requirement.
            var EventRewardsAchieved = EventRewards.Select(x => x.CashRequirement <= LifeTimeCashEarning).ToList();

            // Dots are rebuilt inside a pooler batch on every cash change, one per reward, each
            // filled or empty according to its flag.
            using ( EventProgressDots.Batch())
            {
                for (int iIndex = 0; iIndex < EventRewards.Count; iIndex++)
                {
                    EventProgressDots.CreateObject<DestinationProgressDot>(Item => Item.Setup(EventRewardsAchieved[iIndex]));
                }
            }

            // The target is the first reward, in list order, not yet reached. For example, with
            // requirements 100, 500 and 1000 and earnings of 300, the target is 500, the fill is
            // 0.6 and the label reads "300 / 500".
            var EventProgress = EventRewards.Where(x => x.CashRequirement > LifeTimeCashEarning).FirstOrDefault();

            if (EventProgress != null)
            {
                ProgressFill.fillAmount = (float) (EventState.LifeTimeCashEarning.ToDouble() / EventProgress.CashRequirement.ToDouble());
                ProgressLabel.SetLocalText(EventState.LifeTimeCashEarning.ToString(true) + " / " + EventProgress.CashRequirement.ToString(true));
            } 
            else
            {
                // Every reward has been reached, so the bar is full and the label compares the
                // earnings with the last reward's requirement.
                var LastReward = EventRewards[EventRewards.Count - 1];

                var LifetCashEarning = LastReward.CashRequirement;

                ProgressFill.fillAmount = 1;
                ProgressLabel.SetLocalText(EventState.LifeTimeCashEarning.ToString(true) + " / " + LifetCashEarning.ToString(true));
            }
        }

        public void OnClicked()
        { 
            // The progress popup opens only while the game interface is in Gameplay mode.
            if (GameScene.GameInterface.HasValue
                && GameScene.GameInterface.Value == GameInterfaceType.Gameplay)
            {
                DestinationEventManager.ShowEventProgressPopup(EventSetting);
            }
        }
        
        /// <summary>
        /// Sends the EventJoin request. On success it marks the tournament as joined, shows the
        /// leaderboard and logs an analytics event. On error it clears the nickname and shows the
        /// nickname popup with the error message, whose confirm calls this method again.
        /// </summary>
        protected void RequestServerCallBack()
        {
            // The setting is captured at call time, so the callbacks update the event the request
            // was sent for.
            var EventSetting = this.EventSetting;
            
            // Both callbacks set this back to true, so a click can start a new request only after
            // the current one has answered.
            IsRequestDone = false;
            
            ServerManager.Create<EventJoin, EventJoinResponse>()
                .SetEventSetting(EventSetting)
                .Call((Request, Response) =>
                {
                    EventSetting.EventState.HasJoinedEventTournament = true;

                    ShowLeaderboardPopup();

                    IsRequestDone = true;

                    AnalyticsManager.SendEvent("Event Leaderboard Join", new Dictionary<string, object>
                    {
                        {"EventId", EventSetting.EventID},
                        {"Nickname", PlayerStateManager.State.Nickname},
                        {"Event Time Left", (EventSetting.EndTime - TimeManager.Time).ToString()}
                    });
                }, Error =>
                {
                    // Clearing the nickname makes the player supply it again through the popup
                    // shown below.
                    PlayerStateManager.State.Nickname = string.Empty;
                    
                    // Fallback text used when the error, or its message, is null or empty.
                    var iError = "Unexpected Error Occurred";

                    if (Error != null && !string.IsNullOrEmpty(Error.ErrorMessage))
                    {
                        iError = Error.ErrorMessage;
                    }
                    
                    ShowNicknamePopup(iError);
                    
                    IsRequestDone = true;
                });
        }

        protected void ShowNicknamePopup(string error = "")
        {
            // The Unity null check covers a server callback arriving after this component was
            // destroyed. The popup also appears only while an event is being visited.
            if (this == null || !LocationManager.IsVisitingEvent) return;
            
            var NicknamePopup = GameScene.ControllerSettings.PopupManager.NicknamePromptPopup;

            if (string.IsNullOrEmpty(error))
            {
                // Confirming retries the join; cancelling does nothing.
                NicknamePopup.ShowPrompt(RequestServerCallBack, () => {});
            }
            else
            {
                NicknamePopup.ShowError(error, RequestServerCallBack, () => {});
            }
        }
        
        protected void ShowLeaderboardPopup()
        {
            if (GameScene.GameInterface.HasValue
                && GameScene.GameInterface.Value == GameInterfaceType.Gameplay)
            {
                DestinationEventManager.ShowEventTournamentPopup(EventSetting);
            }
        }

        public void OnEventLeaderBoardClicked()
        {
            // A joined player goes straight to the leaderboard. Otherwise, when no request is
            // pending, a saved nickname allows a join at once; without one the player is prompted
            // first.
            if (EventSetting.EventState.HasJoinedEventTournament)
            {
                ShowLeaderboardPopup();
            }
            else if (IsRequestDone && PlayerStateManager.State.HasNickname)
            {
                RequestServerCallBack();
            }
            else if (IsRequestDone)
            {
                this.ShowNicknamePopup();
            }
        }

        /// <summary>
        /// Zenject injection method that stores the services used by the handlers above.
        /// </summary>
        [Inject]
        public void Construct(DiContainer diContainer,
            DestinationEventManager destinationEventManager,
            GameScene gameScene,
            GameSettingsManager gameSettingsManager,
            ServerManager serverManager,
            PlayerStateManager playerStateManager,
            AnalyticsManager analyticsManager)
        {
            DiContainer = diContainer;
            this.DestinationEventManager = destinationEventManager;
            GameScene = gameScene;
            GameSettingsManager = gameSettingsManager;
            ServerManager = serverManager;
            PlayerStateManager = playerStateManager;
            AnalyticsManager = analyticsManager;
        }
    }
}
