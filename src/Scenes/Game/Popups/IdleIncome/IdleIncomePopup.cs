/*
 * Shows what the player earned while away and offers to multiply it, either by watching a rewarded
 * ad or by paying gems. Show computes the base income and both multiplied amounts; enabling the
 * popup runs a coroutine that decides which offer containers to display, polling the ad system for
 * up to about eleven seconds. Either offer ends in DoDouble, which credits only the extra amount,
 * sets DidDouble and counts the displayed total up. When the popup hides after a payout, DOHide
 * sends coins flying to each auto-producing plot.
 */
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.DestinationEvent;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.Monetization;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.State.Elements;
using DG.Tweening;
using MelleVel.Monetization.NativeAds;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.IdleIncome
{
    public class IdleIncomePopup : BasePopup
    {
        public TextMeshProUGUI TimeAwayText;
        public TextMeshProUGUI IncomeText;
        public TextMeshProUGUI AdsIncomeText;
        public TextMeshProUGUI GemsIncomeText;
        public TextMeshProUGUI FinalIncomeText;
        
        public GameObject ContainerAdAvailable;
        public GameObject ContainerGemAvailable;
        public GameObject ContainerContinue;
        public GameObject ContainerLoader;

        public SkinnedGameSprite BannerSprite;

        /// <summary>
        /// Base and multiplied amounts for each offer, filled by Show; RefreshLayoutAsync and
        /// DoDouble read them.
        /// </summary>
        protected IdleIncomeDouble DoubleAmountViaAds;
        protected IdleIncomeDouble DoubleAmountViaGems;
        /// <summary>
        /// Seconds the player was away, as passed to Show.
        /// </summary>
        protected double TimeAway;
        protected Currency TimeAwayIncome;
        /// <summary>
        /// Set once an offer has been paid out. OnEnable resets it; it keeps the ad offer hidden
        /// and triggers the coin flight in DOHide.
        /// </summary>
        protected bool DidDouble;

        protected DestinationEventManager DestinationEventManager;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected LocationManager LocationManager;
        protected TimeManager TimeManager;
        protected AdsManager AdsManager;
        protected GameScene GameScene;

        public override bool IsAutoHideTriggerAllowed
        {
            get
            {
                return false;
            }
        }

        public override InventoryFlag HasInventory
        {
            get
            {
                return InventoryFlag.Basic;
            }
        }

        public AdPlacement AdPlacement
        {
            get
            {
                return AdPlacement.DailyDouble;
            }
        }

        public double GemMultiplier
        {
            get
            {
                return GameSettingsManager.CurrentLocationDefaults.ReturnGemBonusMultiplier;
            }
        }

        public long GemPrice
        {
            get
            {
                return GameSettingsManager.CurrentLocationDefaults.ReturnGemBonusPrice;
            }
        }

        /// <summary>
        /// The gem offer exists only when both the price and the multiplier are positive; a zero in
        /// either setting turns it off, and with no ad ready the Continue button becomes the
        /// fallback.
        /// </summary>
        public bool HasGemSink
        {
            get
            {
                return GemPrice > 0 && GemMultiplier > 0;
            }
        }

        /// <summary>
        /// Subscribes to banner image changes while the popup is enabled, and clears DidDouble so
        /// each showing starts with the offers available.
        /// </summary>
        public void OnEnable()
        {
            if(BannerSprite != null)
            {
                BannerSprite.OnImageChanged += SetBannerSize;
            }

            DidDouble = false;
            RefreshLayout();
        }

        public override void OnDisable()
        {
            base.OnDisable();

            if (BannerSprite != null)
            {
                BannerSprite.OnImageChanged -= SetBannerSize;
            }
        }

        /// <summary>
        /// Resizes the banner to its sprite's native size whenever the skinned sprite swaps the
        /// image; a null image is ignored.
        /// </summary>
        public void SetBannerSize(Image BannerImage)
        {
            if(BannerImage != null)
            {
                BannerImage.SetNativeSize();
            }
        }

        /// <summary>
        /// The base income is predicted from the away seconds, converted to float, for the current
        /// location. Both offers go through CalculateIncomeAd, so with an income of 500 and an ad
        /// multiplier of 2 the ad text shows 1000. These values are set before the base Show
        /// because RefreshLayoutAsync reads DoubleAmountViaAds.
        /// </summary>
        public void Show(PopupTrigger Trigger, double TimeAway)
        {
            this.TimeAway = TimeAway;
            TimeAwayIncome = PlayerStateManager.PredictIncomeBySeconds(
                PlayerStateManager.CurrentLocationState, 
                Convert.ToSingle(this.TimeAway)
                );

            TimeAwayText.SetLocalText(
                    TimeSpan.FromSeconds(TimeAway).ToReadableString().Trim());
            DoubleAmountViaAds = CalculateIncomeAd(TimeAwayIncome, GameSettingsManager.CurrentLocationDefaults.ReturnAdBonusMultiplier);
            DoubleAmountViaGems = CalculateIncomeAd(TimeAwayIncome, GemMultiplier);
            
            IncomeText.SetLocalText(
                    TimeAwayIncome.ToString(true));

            // FinalIncomeText starts at the base amount; DoDoubleAsync later counts it up.
            FinalIncomeText.SetLocalText(
                    TimeAwayIncome.ToString(true));

            AdsIncomeText.SetLocalText(
                    DoubleAmountViaAds.DoubleAmount.ToString(true));

            GemsIncomeText.SetLocalText(
                    DoubleAmountViaGems.DoubleAmount.ToString(true));

            Show(Trigger);
        }

        /// <summary>
        /// Resets the containers to the waiting state, then restarts the layout coroutine by name.
        /// The string form lets StopCoroutine cancel a run started the same way earlier, so only
        /// one polling loop runs at a time.
        /// </summary>
        protected void RefreshLayout()
        {
            ContainerLoader.SetActiveOptimized(false);
            ContainerContinue.SetActiveOptimized(false);
            ContainerGemAvailable.SetActiveOptimized(HasGemSink);

            StopCoroutine("RefreshLayoutAsync");
            StartCoroutine("RefreshLayoutAsync");
        }

        protected IEnumerator RefreshLayoutAsync()
        {
            // The loader spins only when the ad is the sole possible offer; with a gem sink the
            // gem container is already visible while the ad is checked.
            if (!HasGemSink && !DidDouble)
            {
                ContainerLoader.SetActiveOptimized(true);
            }

            ContainerAdAvailable.SetActiveOptimized(false);

            // The ad offer needs a connection, the location setting switched on, and a positive
            // multiplied amount.
            bool IsAvailableToUser = PlayerStateManager.IsConnectedToInternet && GameSettingsManager.CurrentLocationDefaults.ShowReturnAdBonus;

            if(IsAvailableToUser && DoubleAmountViaAds.DoubleAmount <= 0)
            {
                IsAvailableToUser = false;
            }

            if(IsAvailableToUser && !PlayerStateManager.IsConnectedToInternet)
            {
                IsAvailableToUser = false;
            }

            if (IsAvailableToUser)
            {
                // Cooldown: if a last use is recorded and TimeManager.TimeSince reports more than
                // zero but less than DailyDoubleAvailableAfter, the offer is withheld. The
                // minimum-coins check also runs only when a last use is recorded, so a first offer
                // ignores MinCoinsForIdleIncomeDoubleOffer.
                if (PlayerStateManager.CurrentLocationState.DailyDoubleLastUsed != null)
                {
                    long TimeSinceLastUse = TimeManager.TimeSince((long)PlayerStateManager.CurrentLocationState.DailyDoubleLastUsed);

                    if (TimeSinceLastUse > 0 && TimeSinceLastUse < GameSettingsManager.CurrentLocationDefaults.DailyDoubleAvailableAfter)
                    {
                        IsAvailableToUser = false;
                    }

                    if (IsAvailableToUser && DoubleAmountViaAds.CurrentAmount < GameSettingsManager.CurrentLocationDefaults.MinCoinsForIdleIncomeDoubleOffer)
                    {
                        IsAvailableToUser = false;
                    }
                }
            }

            bool IsAdLoaded = false;

            if (IsAvailableToUser)
            {
                // These checks pass an adapter type list holding NativeAdsAdapter and true; the
                // fallback below passes null and false.
                IsAdLoaded = AdsManager.AdAvailable(AdPlacement, new Type[] { typeof(NativeAdsAdapter) }, true);

                if (!IsAdLoaded)
                {
                    // Try to fetch it
                    int AdCheckAttempt = 0;

                    // Polls once per second, at most ten times, so the loader can stay up for
                    // about ten seconds before moving on.
                    while (!IsAdLoaded && AdCheckAttempt < 10)
                    {
                        yield return new WaitForSeconds(1);

                        IsAdLoaded = AdsManager.AdAvailable(AdPlacement, new Type[] { typeof(NativeAdsAdapter) }, true);

                        if (IsAdLoaded)
                        {
                            break;
                        }

                        AdCheckAttempt++;
                    }
                }

                // After one more second, a last check with no adapter list; this is the same query
                // DoDoubleClicked makes before playing the video.
                if (!IsAdLoaded)
                {
                    yield return new WaitForSeconds(1);

                    // Try to fetch it again, but with a regular ad
                    IsAdLoaded = AdsManager.AdAvailable(AdPlacement, null, false);
                }
            }

            // DidDouble is checked last so a run that finishes after a payout cannot bring the ad
            // offer back.
            bool ReadyToShow = IsAdLoaded && IsAvailableToUser && !DidDouble;

            ContainerAdAvailable.SetActiveOptimized(ReadyToShow);

            // Continue appears only when the ad is not ready and there is no gem sink; with a gem
            // sink it stays hidden here and the gem container remains the visible choice.
            if(!ReadyToShow && !HasGemSink)
            {
                ContainerContinue.SetActiveOptimized(true);
            }

            ContainerLoader.SetActiveOptimized(false);
        }

        /// <summary>
        /// Packs the base income and the income times the multiplier; with income 500 and
        /// multiplier 3 the pair is 500 and 1500, and DoDouble later pays the 1000 difference.
        /// </summary>
        protected IdleIncomeDouble CalculateIncomeAd(Currency TotalIncome, double Multiplier)
        {
            IdleIncomeDouble Double = new IdleIncomeDouble
            {
                CurrentAmount = TotalIncome,
                DoubleAmount = TotalIncome * Multiplier
            };

            return Double;
        }

        /// <summary>
        /// Rechecks with the broad ad query right before playing, since the result from the layout
        /// coroutine may be stale. While the video runs every offer is hidden behind the loader;
        /// with no ad available the click does nothing.
        /// </summary>
        public void DoDoubleClicked()
        {
            if (AdsManager.AdAvailable(AdPlacement, null, false))
            {
                ContainerAdAvailable.SetActiveOptimized(false);
                ContainerGemAvailable.SetActiveOptimized(false);
                ContainerContinue.SetActiveOptimized(false);
                ContainerLoader.SetActiveOptimized(true);

                AdsManager.ShowRewardedVideo(AdPlacement, AdSuccessCallBack, AdFailedCallBack);
            }
        }

        /// <summary>
        /// Stamps the use time, which starts the cooldown checked in RefreshLayoutAsync, before
        /// paying out.
        /// </summary>
        public void AdSuccessCallBack()
        {
            PlayerStateManager.CurrentLocationState.DailyDoubleLastUsed = TimeManager.Time;
            DoDouble(DoubleAmountViaAds);
        }

        /// <summary>
        /// Pays for the gem offer; DeductGems reports whether the price was covered, and the
        /// analytics event is sent only after a successful payout.
        /// </summary>
        public void DoTripleClicked()
        {
            if (PlayerStateManager.DeductGems(GemPrice))
            {
                DoDouble(DoubleAmountViaGems);

                AnalyticsManager.SendEvent("Idle Income Gem Sink", new Dictionary<string, object>()
                {
                    {"GemCost", GemPrice},
                    {"Multiplier", GemMultiplier }
                });
            }
            else
            {
                // On a shortfall this popup hides and hands off to NeedMoreGemsPopup, whose
                // ReleaseCallBack clears callbacks left from earlier uses. Closing that popup
                // re-shows this one; accepting it opens the IAP menu and re-shows this popup when
                // that menu closes. NeedMoreGemsPopup skips its hide callbacks after an accept, so
                // only one of the two paths runs.
                AutoHide();
                this.GameScene.ControllerSettings.PopupManager.NeedMoreGemsPopup
                    .ReleaseCallBack<NeedMoreGemsPopup>()
                    .SetGeneralHideCallBack<NeedMoreGemsPopup>((b) =>
                    {
                        Show();
                    })
                    .SetAcceptCallBack<NeedMoreGemsPopup>((b) =>
                    {
                        this.GameScene.ToggleIAPMenu(() =>
                        {
                            this.GameScene.ControllerSettings.PopupManager.IdleIncome.Show();
                        });
                    })
                    .Show(true);
            }
        }

        /// <summary>
        /// Restores the offers so the player can retry, then shows the video error popup.
        /// </summary>
        public void AdFailedCallBack()
        {
            RefreshLayout();
            this.GameScene.ControllerSettings.PopupManager.ShowVideoError(true);
        }

        /// <summary>
        /// Credits only DoubleAmount minus CurrentAmount, so 500 doubled to 1000 adds 500 here.
        /// DidDouble is set before the animation starts so the layout coroutine and DOHide see it.
        /// </summary>
        public void DoDouble(IdleIncomeDouble Parameters)
        {
            Currency AmountToAdd = Parameters.DoubleAmount - Parameters.CurrentAmount;
            PlayerStateManager.AddMoney(AmountToAdd);
            DidDouble = true;
            StartCoroutine(DoDoubleAsync(Parameters));
        }

        /// <summary>
        /// Leaves only Continue visible, so no second offer can be taken.
        /// </summary>
        protected IEnumerator DoDoubleAsync(IdleIncomeDouble Parameters)
        {
            ContainerLoader.SetActiveOptimized(false);
            ContainerAdAvailable.SetActiveOptimized(false);
            ContainerGemAvailable.SetActiveOptimized(false);
            ContainerContinue.SetActiveOptimized(true);

            SoundManager.TriggerEvent("OnCoinsDoubleStarted");

            Currency DifferenceAnim = Parameters.DoubleAmount - Parameters.CurrentAmount;

            // Counts the displayed amount up from the base over 50 frames in steps of 2 percent,
            // from 0 to 98 percent, then sets the exact final value. With 500 doubling to 1000,
            // the step where iIndex is 50 shows 500 + 500 × 0.5, passed through Round(200).
            for (int iIndex = 0; iIndex < 100; iIndex += 2)
            {
                float PercAnim = ((float)iIndex / 100f);

                FinalIncomeText.SetLocalText(
                    (Parameters.CurrentAmount + (DifferenceAnim * (Currency)PercAnim)).Round(200).ToString(true));

                yield return new WaitForEndOfFrame();
            }

            SoundManager.TriggerEvent("OnCoinsDoubleFinished");

            FinalIncomeText.SetLocalText(Parameters.DoubleAmount.ToString(true));
        }

        /// <summary>
        /// After the base hide, a payout gives the jar and plays the coin effect; without DidDouble
        /// only the base hide runs.
        /// </summary>
        protected override void DOHide()
        {
            float DelayTime = 0.05f;
            float FullDuration = 0.1f;

            base.DOHide();

            if (DidDouble)
            {
                AdsManager.GiveJar();

                // Coins start one world unit above the top centre of the main camera's view.
                Vector3 StartPos = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 1f));
                StartPos = new Vector3(StartPos.x, StartPos.y + 1f, StartPos.z);

                // One destination per plot marked AutoProduce, looked up in GameScene.Plots by the
                // plot's Index.
                Vector3[] Destinations = PlayerStateManager.CurrentLocationState.Plots
                                            .Where(x => x.AutoProduce == true)
                                            .Select(x => x.Index)
                                            .Select(x => GameScene.Plots[x].transform.position)
                                            .ToArray();

                float Offset = 0.3f;
                float PerlinOffset = 0.2f;

                foreach (Vector3 Destination in Destinations)
                {
                    // Each coin starts straight above its plot and lands within 0.3 horizontally
                    // and 0.2 vertically of the plot's position; the Vector2 casts set z to 0.
                    Vector3 DestinationStart = new Vector2(Destination.x, StartPos.y);
                    Vector3 DestinationEnd = Destination;

                    DestinationEnd = ((Vector2)new Vector2(
                                        UnityEngine.Random.Range(DestinationEnd.x - Offset, DestinationEnd.x + Offset),
                                        UnityEngine.Random.Range(DestinationEnd.y - PerlinOffset, DestinationEnd.y + PerlinOffset)));

                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(new DooperParameters()
                    {
                        StartPosition = DestinationStart,
                        EndPosition = DestinationEnd,
                        Count = 1,
                        Delay = DelayTime,
                        Easing = Ease.OutBack,
                        Speed = 0.2f,
                        ProcessCompiledAnimation = (AnimationSequence, Element) =>
                        {
                            AnimationSequence.Append(Element.DOScale(0, 0.2f));
                        }
                    });

                    // Staggers the coins 0.1 apart, so the delays run 0.05, 0.15, 0.25 and so on.
                    DelayTime += FullDuration;
                }

                // A burst of three coins from the screen centre follows the per-plot coins.
                GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(new DooperParameters()
                {
                    StartPosition = GameScene.LayoutReferences.CenterScreenPosition,
                    Count = 3
                });
            }
        }

        #region Injection

        /// <summary>
        /// Zenject injects the services here; every member that reads them depends on this having
        /// run.
        /// </summary>
        [Inject]
        void Construct(DestinationEventManager destinationEventManager, 
            GameSettingsManager gameSettingsManager,
            PlayerStateManager playerStateManager,
            AnalyticsManager analyticsManager,
            LocationManager locationManager,
            TimeManager timeManager,
            AdsManager adsManager,
            GameScene gameScene)
        {
            DestinationEventManager = destinationEventManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            AnalyticsManager = analyticsManager;
            LocationManager = locationManager;
            TimeManager = timeManager;
            AdsManager = adsManager;
            GameScene = gameScene;
        }

        #endregion Injection
    }
}
