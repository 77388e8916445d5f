/*
 * Draws one grow-goal slot as a card and handles its buttons. Init binds a GrowGoalSlotState, and
 * Refresh rebuilds the whole card from that slot on enable, every frame from Update, and after
 * each action. An assigned slot gets the active layout (icon, title, XP, progress, tournament
 * points, claim and skip). Otherwise the card shows the cooldown layout (countdown, gem cost,
 * video skip). Claiming pauses player-state saving, then claims the slot, and 0.2 s later opens
 * the crate popup and releases the save pause. A cooldown can be shortened with gems after a
 * confirmation popup, or with a rewarded video whose progress is shown through the ready, loading
 * and error roots.
 */
using MelleVel.Assets;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Facebook;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.Settings.Elements.GoalTournament;
using MelleVel.Sound;
using MelleVel.State;
using MelleVel.State.Elements;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Linq;
using System.Collections.Generic;
using MelleVel.Scenes.Game.Popups.CurrencyConfirmation;
using TMPro;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Popups.CrateOpen;
using MelleVel.Scenes.Game;
using MelleVel.Monetization;
using MelleVel.GrowGoal;
using MelleVel.GrowGoal.Processor;
using MelleVel.Scenes.Base;

namespace MelleVel.Scenes.Game.Popups.GrowGoal
{
    public class GrowGoalCard : MonoBehaviour
    {
        [Header("Goals")]
        public Image Background;
        public Color BgColorIfCooldown;
        public Color BgColorIfActive;
        public Color BgColorIfReadyToClaim;
        public GrowGoalSlotState GrowGoalSlot;
        public GameObject GoalActiveRoot;
        public Image GoalIcon;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI XPDropLabel;
        public GameObject TournamentPointDropRoot;
        public TextMeshProUGUI TournamentPointDropLabel;
        public Button ClaimButton;
        public Button SkipButton;
        public Image ProgressFill;
        public TextMeshProUGUI TextProgress;
        public SkinnedCrateIcon RewardIcon;
        protected bool ShowFirstSeenAnimationOnEnable;

        [Header("Cooldown")]
        public GameObject GoalCooldownRoot;
        public TextMeshProUGUI CountdownLabel;
        public TextMeshProUGUI SkipGemCostLabel;
        public TextMeshProUGUI VideoSkipCooldownLabel;
        public GameObject VideoReadyRoot;
        public GameObject VideoErrorRoot;
        public GameObject VideoLoadingRoot;

        [Header("Additional Goal State")]
        public GameObject FacebookConnectRoot;
        public GameObject ConfirmSkipRoot;

        /// <summary>
        /// Seconds the card takes to fade from transparent to opaque when a goal is first seen or a
        /// cooldown is skipped.
        /// </summary>
        protected static readonly float FadeTime = 0.6f;



        /// <summary>
        /// Backing field for CardCanvas; filled on first access.
        /// </summary>
        protected CanvasGroup mCardCanvasGroup;

        protected GameScene GameScene;
        protected AdsManager AdsManager;
        protected SoundManager SoundManager;
        protected FacebookManager FacebookManager;
        protected PlayerStateManager PlayerStateManager;
        protected LocalizationManager LocalizationManager;
        protected GameSettingsManager GameSettingsManager;
        protected GoalTournamentManager GoalTournamentManager;

        /// <summary>
        /// Called by GrowGoalPopup.RefreshGoals each time the popup refreshes, so a card can be
        /// rebound to a different slot. Rebinding also makes the card fully opaque and closes any
        /// open skip confirmation.
        /// </summary>
        public void Init(GrowGoalSlotState slot)
        {
            GrowGoalSlot = slot;

            Refresh_AdAvailable();

            CardAlpha = 1;
            ConfirmSkipRoot.SetActive(false);
        }

        /// <summary>
        /// Refreshes at once so the card is up to date on the first frame it shows, and closes a
        /// skip confirmation left open when the card was hidden.
        /// </summary>
        public void OnEnable()
        {
            Refresh();
            ConfirmSkipRoot.SetActive(false);
        }

        /// <summary>
        /// Runs every frame through Update, so every branch must stay cheap and must not repeat
        /// one-off effects. A null slot leaves the card untouched.
        /// </summary>
        public void Refresh()
        {
            if (GrowGoalSlot == null)
                return;

            if (GrowGoalSlot.IsAssigned)
            {
                GoalActiveRoot.SetActiveOptimized(true);
                GoalCooldownRoot.SetActiveOptimized(false);



                GrowGoalState GrowGoalState = GrowGoalSlot.GrowGoalState;

                // A goal id with no matching setting is logged and the goal is skipped. The card
                // keeps its current look this frame, and the next Refresh reads the slot's new
                // state.
                GrowGoalSetting GrowGoalSetting = GameSettingsManager.Setting.GrowGoals.FindById(GrowGoalState.GoalId);
                if (GrowGoalSetting == null)
                {
                    Debug.LogWarning("Grow goal invalid setting: " + GrowGoalState.GoalId);
                    GrowGoalSlot.SkipGoal();
                    return;
                }

                CrateSetting Crate = GrowGoalSetting.CrateSetting;


                BaseGrowGoalProcessor GoalProcessor = GrowGoalState.GoalProcessor;
                if (GoalProcessor.HasCustomIcon)
                {
                    GoalIcon.sprite = GoalProcessor.CustomIconSprite;
                }
                else
                {
                    GoalIcon.sprite = AssetResources.Instance.GetGoalIcon(GrowGoalSetting.IconName);
                }



                // The scale is applied only when IconScale is positive. A zero or negative value
                // leaves the transform at whatever an earlier goal on this reused card set.
                Vector3 desiredIconScale = new Vector3(1, 1, 1);
                if (GrowGoalSetting.IconScale > 0)
                {
                    desiredIconScale *= GrowGoalSetting.IconScale;
                    GoalIcon.transform.localScale = desiredIconScale;
                }

                RewardIcon.SkinType = GrowGoalSetting.CrateSetting.CrateSkinType;
                RewardIcon.Refresh();


                Title.SetLocalText(GrowGoalState.Description);
                XPDropLabel.SetLocalText(Currency.Create(GrowGoalState.XpDrop, 0L).ToString(true));
                ProgressFill.fillAmount = GrowGoalState.Progress;

                // The shown count is clamped to the target, so overshoot does not display. With
                // progress 12 and target 10, both sides of the text use 10.
                var currentlyFinishedValue = Math.Min(GrowGoalState.ProgressDeltaFromStart, GrowGoalState.TargetValueDeltaFromStart);
                var requiredToFinishValue = GrowGoalState.TargetValueDeltaFromStart;

                var currentProgressString = new Currency(currentlyFinishedValue).ToString(true);
                var totalTargetString = new Currency(requiredToFinishValue).ToString(true);
                TextProgress.SetLocalText(currentProgressString + " / " + totalTargetString);

                // The background colour is read from ClaimButton.interactable, so it must be set
                // after the line above. A claimable goal gets the ready colour and hides the skip
                // button.
                SkipButton.gameObject.SetActiveOptimized(!GrowGoalSlot.IsReadyToClaim);
                ClaimButton.interactable = GrowGoalSlot.IsReadyToClaim;
                Background.color = ClaimButton.interactable ?
                    BgColorIfReadyToClaim :
                    BgColorIfActive;


                // The connect overlay appears only for goals whose processor needs Facebook while
                // the player is not connected.
                FacebookConnectRoot.SetActiveOptimized(GoalProcessor.RequiresFacebook && !FacebookManager.IsConnected);

                // Tournament points show only when the Facebook overlay is inactive and the player
                // has joined the active event. The value is the event's score for this goal's
                // crate skin type.
                if(!FacebookConnectRoot.activeInHierarchy && GoalTournamentManager.HasPlayerJoinedActiveEvent)
                {
                    TournamentPointDropRoot.SetActiveOptimized(true);

                    GoalTournamentEvent activeGoalTournamentEvent = GoalTournamentManager.ActiveTournamentEvent;

                    TournamentPointDropLabel.SetLocalText(activeGoalTournamentEvent.GetScoreForCrateType(Crate.CrateSkinType) + string.Empty);
                } 
                else
                {
                    TournamentPointDropRoot.SetActiveOptimized(false);
                }


                // The HasSeen guard makes the fade-in start once per goal, even though Refresh
                // runs every frame.
                if (!GrowGoalSlot.HasSeen)
                {
                    GrowGoalSlot.MarkAsSeen();
                    StartCoroutine(Animate_CardAlpha(0, 1, FadeTime));
                }
            }
            else
            {
                // Cooldown layout: nothing can be claimed or skipped, and only the countdown and
                // skip costs show.
                FacebookConnectRoot.SetActiveOptimized(false);
                GoalActiveRoot.SetActiveOptimized(false);
                GoalCooldownRoot.SetActiveOptimized(true);


                SkipButton.gameObject.SetActiveOptimized(false);
                ClaimButton.interactable = false;

                // Remaining seconds are the cooldown minus the time passed, rounded. The gem cost
                // scales with the fraction left but is at least 1. With a default cost of 20 and
                // 30% passed, the cost is 14; with 99% passed, 0.2 rounds to 0 and becomes 1.
                int countdownSeconds = Mathf.RoundToInt(GrowGoalSlot.Cooldown - GrowGoalSlot.TimePassed);
                float percentRemaining = (1f - GrowGoalSlot.TimePassedPercent);
                int gemCost = Mathf.Max(1, Mathf.RoundToInt(percentRemaining * GameSettingsManager.Setting.Defaults.GrowGoalSlotCooldownGemCost));

                CountdownLabel.SetLocalText(TimeSpan.FromSeconds(countdownSeconds).ToReadableString(true));
                SkipGemCostLabel.SetLocalText(gemCost.ToString());

                Background.color = BgColorIfCooldown;
            }
        }


        /// <summary>
        /// Blocks a second claim during the 0.2 s delay before the crate opens; OpenCrate_Delayed
        /// clears it.
        /// </summary>
        private bool isClaiming;
        public void Claim_Clicked()
        {
            if (GrowGoalSlot.IsReadyToClaim && !isClaiming)
            {
                // Saving stays paused until OpenCrate_Delayed has handed the crate to the popup.
                IDisposable Lock = PlayerStateManager.PlayerStateSaveManager.Pause();

                Action LockCompleteCallBack = null;
                isClaiming = true;

                // The tournament hook receives the slot's goal state before Claim is called. It
                // returns a callback that is passed on to the crate popup.
                LockCompleteCallBack = GoalTournamentManager.OnGoalClaimed(GrowGoalSlot.GrowGoalState, this.ClaimButton.transform.position );

                CrateSetting Crate = GrowGoalSlot.Claim();
                GameScene.ControllerSettings.FlyingCoinController.DOAnimateStar(new DooperParameters { StartPosition = XPDropLabel.transform.position, Count = 3 });


                // Blocks popup input and fades the container out over 0.2 s, the same span
                // OpenCrate_Delayed waits before opening the crate.
                GameScene.ControllerSettings.PopupManager.GrowGoalPopup.BlockInput();
                GameScene.ControllerSettings.PopupManager.GrowGoalPopup.FadeOutContainer(0.2f);

                StartCoroutine(OpenCrate_Delayed(Crate, Lock, LockCompleteCallBack));
            }
        }

        /// <summary>
        /// Waits 0.2 s, re-enables claiming, and opens the crate for the current location with the
        /// tournament callback. Only then is the save pause disposed.
        /// </summary>
        protected IEnumerator OpenCrate_Delayed(CrateSetting Crate, IDisposable SaveLock, Action LockCompleteCallBack)
        {
            yield return new WaitForSeconds(.2f);
            isClaiming = false;
            GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(Crate, true, null, PlayerStateManager.CurrentLocationState, LockCompleteCallBack);
            SaveLock.SafeDispose();
        }

        /// <summary>
        /// A goal with any progress asks for confirmation first. A goal at zero progress is skipped
        /// at once. Unassigned slots ignore the button.
        /// </summary>
        public void Skip_Clicked()
        {
            if (GrowGoalSlot.IsAssigned)
            {
                if (GrowGoalSlot.GrowGoalState.Progress > 0)
                {
                    SoundManager.TriggerEvent("OnPopupOpen");
                    ConfirmSkipRoot.SetActive(true);
                }
                else
                {
                    SoundManager.TriggerEvent("OnPopupClose");
                    GrowGoalSlot.SkipGoal();
                }
            }
        }

        /// <summary>
        /// Confirms the skip that Skip_Clicked deferred and closes the prompt.
        /// </summary>
        public void Skip_Confirm_Clicked()
        {
            SoundManager.TriggerEvent("OnPopupClose");
            GrowGoalSlot.SkipGoal();
            ConfirmSkipRoot.SetActive(false);
        }
        /// <summary>
        /// Closes the prompt and keeps the goal.
        /// </summary>
        public void Skip_ChangeMind_Clicked()
        {
            SoundManager.TriggerEvent("OnPopupClose");
            ConfirmSkipRoot.SetActive(false);
        }

        /// <summary>
        /// Shows crate info for the goal's reward crate; nothing happens when the slot is
        /// unassigned or the setting is missing.
        /// </summary>
        public void Crate_Clicked()
        {
            if (GrowGoalSlot.IsAssigned)
            {
                var setting = GameSettingsManager.Setting.GrowGoals.FindById(GrowGoalSlot.GrowGoalState.GoalId);

                if (setting != null)
                    GameScene.ControllerSettings.PopupManager.CrateInfoPopup.ShowForCrate(setting.CrateSetting, PlayerStateManager.CurrentLocationState, true);
            }
        }

        /// <summary>
        /// A successful login refreshes this card, which hides the connect overlay once
        /// FacebookManager reports a connection. A failed login does nothing.
        /// </summary>
        public void Facebook_Connect_Clicked()
        {
            FacebookManager.AddLoginSuccess(() => Refresh(), true);
            FacebookManager.AddLoginFailed(() => { });
            FacebookManager.Login(false);
        }

        /// <summary>
        /// Zero when the slot holds a goal or its cooldown has fully passed. Otherwise it uses the
        /// same scaled, minimum-1 formula as the cooldown label.
        /// </summary>
        public int GemCostToSkipCooldown
        {
            get
            {
                if (!GrowGoalSlot.IsAssigned && GrowGoalSlot.TimePassedPercent < 1)
                {
                    float percentRemaining = (1f - GrowGoalSlot.TimePassedPercent);
                    return Mathf.Max(1, Mathf.RoundToInt(percentRemaining * GameSettingsManager.Setting.Defaults.GrowGoalSlotCooldownGemCost));
                }
                else
                    return 0;
            }
        }
        /// <summary>
        /// The cost is read once at click time and is not recomputed on accept. The early HasGems
        /// check only decides between the confirmation and the need-more-gems prompt. The actual
        /// skip happens only if DeductGems succeeds inside the accept callback.
        /// </summary>
        public void SkipCooldown_WithGems()
        {
            int gemCost = GemCostToSkipCooldown;

            if (PlayerStateManager.HasGems(gemCost))
            {
                GameScene.ControllerSettings.PopupManager.GetDynamicPopup<CurrencyConfirmationPopup>()
                .SetAcceptCallBack(() =>
                {
                    if (PlayerStateManager.DeductGems(gemCost))
                    {
                        SoundManager.TriggerEvent("OnGrowGoalRushed");
                        GrowGoalSlot.SkipCooldown();
                        AnalyticsManager.Instance.SendEvent("Grow Goal Skip Cooldown", new Dictionary<string, object> {
                            { "Currency", "Gems"},
                            { "GemCost", gemCost}
                        });
                        // The card is redrawn from the skipped slot, then marked seen and faded in
                        // from transparent.
                        Refresh();
                        GrowGoalSlot.MarkAsSeen();
                        StartCoroutine(Animate_CardAlpha(0, 1, FadeTime));
                    }
                })
                .Show("Grow Goal Skip Cooldown", gemCost, CurrencyTypes.Gem);
            }
            else
            {
                GameScene.ControllerSettings.PopupManager.GrowGoalPopup.ShowNeedMoreGems();
            }
        }


        /// <summary>
        /// Cooldown seconds removed by one watched video, read from the default settings.
        /// </summary>
        public int CooldownSkipSecondsFromVideo
        {
            get
            {
                return GameSettingsManager.Setting.Defaults.GrowGoalCooldownVideoSeconds;
            }
        }
        /// <summary>
        /// While the error state shows, a tap only re-checks ad availability. Otherwise a video
        /// starts when one is available and none is already loading.
        /// </summary>
        public void AdButtonClicked()
        {
            if (VideoErrorRoot.activeInHierarchy)
            {
                Refresh_AdAvailable();
            }
            else if (AdsManager.AdAvailable(AdPlacement.GrowGoalSkipCooldown) && !VideoLoadingRoot.activeInHierarchy)
            {
                SkipCooldown_WithVideo();
            }
        }
        /// <summary>
        /// The loading state stays until a callback fires. On failure, Show_AdError switches to the
        /// error state.
        /// </summary>
        protected void SkipCooldown_WithVideo()
        {
            Show_AdLoading();
            AdsManager.ShowRewardedVideo(AdPlacement.GrowGoalSkipCooldown, AdSuccessCallBack, Show_AdError);
        }


        /// <summary>
        /// Advances the cooldown by the video's seconds and asks the manager to assign goals, so a
        /// finished cooldown can receive a goal before the card is redrawn.
        /// </summary>
        protected void AdSuccessCallBack()
        {
            GrowGoalSlot.TimePassed += CooldownSkipSecondsFromVideo;
            GrowGoalManager.Instance.AssignAvailableGoals();
            if (GrowGoalManager.Instance != null)
                GrowGoalManager.Instance.AssignAvailableGoals();

            Refresh();
            Refresh_AdAvailable();

            // The fade runs only when the skip produced a goal not yet seen.
            if (GrowGoalSlot.IsAssigned && !GrowGoalSlot.HasSeen)
            {
                GrowGoalSlot.MarkAsSeen();
                StartCoroutine(Animate_CardAlpha(0, 1, FadeTime));
            }

            AdsManager.GiveJar();
        }

        /// <summary>
        /// Also called from Init, so each rebind re-checks ad availability. The localized text's
        /// {time} placeholder is replaced with the skip duration in readable form.
        /// </summary>
        protected void Refresh_AdAvailable()
        {
            if (AdsManager.AdAvailable(AdPlacement.GrowGoalSkipCooldown))
            {
                var skipTimeString = TimeSpan.FromSeconds(CooldownSkipSecondsFromVideo).ToReadableString(true);
                VideoSkipCooldownLabel.SetLocalText(
                    LocalizationManager.Resolve("[#GrowGoal.VideoSkipCooldown]")
                    .Replace("{time}", skipTimeString));
                Show_AdReady();
            }
            else
            {
                Show_AdNotAvailable();
            }
        }
        /// <summary>
        /// The ready, loading and error roots act as one exclusive state; each Show_ method sets
        /// all three.
        /// </summary>
        protected void Show_AdReady()
        {
            VideoErrorRoot.SetActive(false);
            VideoLoadingRoot.SetActive(false);
            VideoReadyRoot.SetActive(true);
        }
        /// <summary>
        /// No ad: all three roots are hidden.
        /// </summary>
        protected void Show_AdNotAvailable()
        {
            VideoErrorRoot.SetActive(false);
            VideoLoadingRoot.SetActive(false);
            VideoReadyRoot.SetActive(false);
        }
        protected void Show_AdError()
        {
            VideoErrorRoot.SetActive(true);
            VideoLoadingRoot.SetActive(false);
            VideoReadyRoot.SetActive(false);
        }
        protected void Show_AdLoading()
        {
            VideoErrorRoot.SetActive(false);
            VideoLoadingRoot.SetActive(true);
            VideoReadyRoot.SetActive(false);
        }


        /// <summary>
        /// Alpha is interpolated by elapsed smoothDeltaTime and always ends exactly on the target.
        /// For 0 to 1 over 0.6 s, alpha is 0.5 at 0.3 s. A zero or negative duration jumps straight
        /// to the target.
        /// </summary>
        protected IEnumerator Animate_CardAlpha(float startAlpha, float targetAlpha, float fadeDuration)
        {
            float t = 0;
            while (t <= fadeDuration && fadeDuration > 0)
            {
                CardAlpha = Mathf.Lerp(startAlpha, targetAlpha, t / fadeDuration);

                yield return new WaitForEndOfFrame();
                t += Time.smoothDeltaTime;
            }
            CardAlpha = targetAlpha;
        }

        /// <summary>
        /// Looks up the CanvasGroup on this card's own object on first use and caches it.
        /// </summary>
        protected CanvasGroup CardCanvas
        {
            get
            {
                if (mCardCanvasGroup == null)
                {
                    mCardCanvasGroup = GetComponent<CanvasGroup>();
                }
                return mCardCanvasGroup;
            }
        }
        protected float CardAlpha
        {
            get { return CardCanvas.alpha; }
            set { CardCanvas.alpha = value; }
        }

        /// <summary>
        /// Per-frame refresh keeps the countdown, gem cost and progress current while a slot is
        /// bound.
        /// </summary>
        public void Update()
        {
            if (GrowGoalSlot != null)
                Refresh();
        }

        /// <summary>
        /// Zenject injection of the managers used by Refresh and the button handlers.
        /// </summary>
        [Inject]
        public void Construct(GameScene gameScene, AdsManager adsManager, SoundManager soundManager, FacebookManager facebookManager,
            PlayerStateManager playerStateManager, LocalizationManager localizationManager, GameSettingsManager gameSettingsManager, GoalTournamentManager goalTournamentManager)
        {
            GameScene = gameScene;
            AdsManager = adsManager;
            SoundManager = soundManager;
            FacebookManager = facebookManager;
            PlayerStateManager = playerStateManager;
            LocalizationManager = localizationManager;
            GameSettingsManager = gameSettingsManager;
            GoalTournamentManager = goalTournamentManager;
        }
    }
}
