/*
 * Shows one achievement as a row in the achievements popup and drives claiming its reward. Refresh
 * picks what the row shows from the player's achievement state. It shows the earliest achieved but
 * unclaimed tier if there is one, otherwise the next unachieved tier with live progress, otherwise
 * the last tier with reward and progress hidden. SetReward caches the chosen reward type and
 * amount, which the claim flow reads later. OnClaimButtonClicked pauses saving and starts the
 * completion animation, OnDooper grants non-crate rewards, and OnAnimationComplete records the
 * claim, reorders the achievement, refreshes the whole list and releases the save pause.
 */
using MelleVel.Achievement.Animations.Complete;
using MelleVel.Achievement.Settings;
using MelleVel.Achievement.States;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;
using MelleVel.Sound;
using MelleVel.State;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Achievement.Popups
{
    public class AchievementItem : MonoBehaviour
    {
        /// <summary>
        /// Set by AchievementsPopup when the row is created; used to rebuild and re-sort the whole
        /// list after a claim.
        /// </summary>
        public AchievementsPopup ParentPopup { get; set; }
        /// <summary>
        /// Must be set before Refresh, which reads its tiers, goal type and icon scale.
        /// </summary>
        public AchievementSetting AchievementSetting { get; set; }

        public Image Icon;
        public TextMeshProUGUI Title;
        public Image StarsFilled;
        public Image StarsEmpty;

        public GameObject ClaimContainer;
        /// <summary>
        /// Shown instead of the count text when the reward is a crate.
        /// </summary>
        public SkinnedCrateIcon NextReward_Crate;
        public RectTransform NextReward_Placeholder;
        public GameObject NextReward_Container;
        public Image NextReward_Coins;
        public Image NextReward_Cash;
        public Image NextReward_Gems;
        public Image NextReward_Jars;
        public Image NextReward_GoldJars;
        public TextMeshProUGUI NextReward_Count;

        public GameObject ProgressContainer;
        public Image ProgressHandle;
        public TextMeshProUGUI ProgressText;

        /// <summary>
        /// Width each star takes; SetMaxStars and SetFillStars multiply it by a tier count, e.g. 4
        /// tiers give a strip width of 120.
        /// </summary>
        public const float StarWidth = 30;

        /// <summary>
        /// A positive scale is applied uniformly, e.g. 1.5 gives (1.5, 1.5, 1.5); zero or a
        /// negative value leaves the icon's current scale untouched.
        /// </summary>
        public void SetIcon(Sprite sprite, float iconScale)
        {
            Icon.sprite = sprite;

            Vector3 FinalScale = new Vector3(1, 1, 1);

            if (iconScale > 0)
            {
                FinalScale *= iconScale;
                Icon.transform.localScale = FinalScale;
            }
        }

        public void SetText(string v)
        {
            Title.SetLocalText(v);
        }

        /// <summary>
        /// Changes only the width of the empty star strip, keeping its height.
        /// </summary>
        public void SetMaxStars(int count)
        {
            (StarsEmpty.transform as RectTransform).sizeDelta = new Vector2(StarWidth * count, (StarsEmpty.transform as RectTransform).sizeDelta.y);
        }

        /// <summary>
        /// Earliest achieved-but-unclaimed tier found by the last Refresh, or null; the claim flow
        /// records this tier.
        /// </summary>
        public AchievementTierSetting UnclaimedTierSetting;
        /// <summary>
        /// Rebuilds the row's visuals and moves it to sibling position OrderIndex, which the popup
        /// supplies in its sorted order.
        /// </summary>
        public void Refresh(int OrderIndex)
        {
            // Hidden first, and only SetReward turns it back on, so the fully claimed case ends
            // with no reward shown.
            NextReward_Container.gameObject.SetActive(false);

            var TierSetting = PlayerStateManager.State.AchievementsState.GetActiveTier(AchievementSetting);
            UnclaimedTierSetting = PlayerStateManager.State.AchievementsState.GetAchievedUnclaimedTiers(AchievementSetting).FirstOrDefault();
            // A pending reward is offered before any further progress is shown.
            if (UnclaimedTierSetting != null)
            {
                SetReward(UnclaimedTierSetting, true);
                SetText(AchievementManager.GetAchievementText(AchievementSetting, UnclaimedTierSetting));
                // Passing the tier's own target as progress fills the bar completely.
                SetProgress(UnclaimedTierSetting.Target, UnclaimedTierSetting);
                // Stars count up to and including the unclaimed tier: if it is the second tier
                // (index 1), two stars fill even when later tiers are also achieved.
                SetFillStars(AchievementSetting.Tiers.IndexOf(UnclaimedTierSetting) + 1);
            }
            else if (TierSetting != null)
            {
                var Progress = AchievementManager.Processor.GetCurrentValue(AchievementSetting);

                SetReward(TierSetting, false);
                SetText(AchievementManager.GetAchievementText(AchievementSetting, TierSetting));
                SetProgress(Progress, TierSetting);
                SetFillStars(PlayerStateManager.State.AchievementsState.GetAchievedTiersCount(AchievementSetting));
            }
            else
            {
                // No active tier and no unclaimed tier means every tier is achieved and claimed,
                // so the last tier's text is shown.
                var LastTierSetting = AchievementSetting.Tiers[AchievementSetting.Tiers.Count - 1];

                RemoveReward();
                RemoveProgress();
                SetText(AchievementManager.GetAchievementText(AchievementSetting, LastTierSetting));
                SetFillStars(PlayerStateManager.State.AchievementsState.GetAchievedTiersCount(AchievementSetting));
            }
            transform.SetSiblingIndex(OrderIndex);

            SetIcon(AchievementManager.GetAchievementIcon(AchievementSetting), AchievementSetting.IconScale);
            SetMaxStars(AchievementSetting.Tiers.Count);
        }

        /// <summary>
        /// Fills the bar with current progress over the tier target and writes "current / target",
        /// e.g. 50 of 200 gives a fill of 0.25.
        /// </summary>
        protected void SetProgress(double CurrentProgress, AchievementTierSetting CurrentTierSetting)
        {
            var Percent = CurrentProgress / CurrentTierSetting.Target;

            ProgressHandle.fillAmount = ((Currency)Percent).ToFloat();

            var ProgressCurrency = ((Currency)CurrentProgress).ToString(true);
            var TargetCurrency = ((Currency)CurrentTierSetting.Target).ToString(true);
            // Play-game goals use plain two-decimal number formatting with group separators
            // instead of Currency formatting, e.g. 1234.5 becomes 1,234.50 under an English
            // culture.
            if (AchievementSetting.GoalType == AchievementGoalType.PlayGame)
            {
                ProgressCurrency = CurrentProgress.ToString("n2");
                TargetCurrency = CurrentTierSetting.Target.ToString("n2");

            }

            ProgressText.SetLocalText(ProgressCurrency + " / " + TargetCurrency);

            // Re-shown because RemoveProgress may have hidden it during an earlier refresh of this
            // row.
            ProgressContainer.gameObject.SetActive(true);
        }

        protected void RemoveProgress()
        {
            ProgressContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// The filled strip is StarWidth per achieved star, e.g. 2 stars give 60, laid against the
        /// empty strip sized by SetMaxStars.
        /// </summary>
        public void SetFillStars(int achievedStars)
        {
            (StarsFilled.transform as RectTransform).sizeDelta = new Vector2(StarWidth * achievedStars, (StarsFilled.transform as RectTransform).sizeDelta.y);
        }

        /// <summary>
        /// Base count, scaled by current profit per second for coins or by current cash for cash,
        /// then raised to the tier minimum.
        /// </summary>
        public Currency GetRewardCount(AchievementTierSetting TierSetting)
        {
            Currency RewardCount = (Currency)TierSetting.RewardCount;
            var RewardType = TierSetting.RewardType;
            // A null Currency falls back to a base of 1.
            if (RewardCount == null)
            {
                RewardCount = (Currency)1;
            }

            if (RewardType == AchievementRewardType.Coins)
            {
                RewardCount *= CurrentLocationState.ProfitPerSecond;
            }
            else if (RewardType == AchievementRewardType.Cash)
            {
                RewardCount *= CurrentLocationState.Cash.Value;
            }
            // For coins, a base of 60 with profit per second of 10 gives 600, and a minimum of
            // 1000 then lifts it to 1000.
            if (RewardCount < (Currency)TierSetting.RewardCountMinimum)
            {
                RewardCount = (Currency)TierSetting.RewardCountMinimum;
            }
            return RewardCount;
        }

        /// <summary>
        /// Reward type of the tier last passed to SetReward; the claim, grant and crate methods
        /// branch on it.
        /// </summary>
        public AchievementRewardType SelectedRewardType;
        /// <summary>
        /// OnDooper grants this stored value, so it reflects location profit and cash as they were
        /// when the row was last refreshed.
        /// </summary>
        public Currency SelectedRewardCount;
        /// <summary>
        /// IsClaimable only controls whether the claim controls are visible; the reward is cached
        /// either way.
        /// </summary>
        public void SetReward(AchievementTierSetting TierSetting, bool IsClaimable)
        {
            var RewardType = TierSetting.RewardType;
            SelectedRewardType = RewardType;
            SelectedRewardCount = GetRewardCount(TierSetting);
            var IsCrateReward = AchievementManager.IsCrateReward(RewardType);
            // At most one of these five icons is active, the one matching the type; crate types
            // match none and show the crate icon instead.
            NextReward_Coins.gameObject.SetActive(RewardType == AchievementRewardType.Coins);
            NextReward_Cash.gameObject.SetActive(RewardType == AchievementRewardType.Cash);
            NextReward_Gems.gameObject.SetActive(RewardType == AchievementRewardType.Gems);
            NextReward_Jars.gameObject.SetActive(RewardType == AchievementRewardType.Jars);
            NextReward_GoldJars.gameObject.SetActive(RewardType == AchievementRewardType.GoldJars);
            NextReward_Crate.gameObject.SetActive(IsCrateReward);
            NextReward_Count.gameObject.SetActive(!IsCrateReward);
            // Crates show a skinned crate icon with an empty count; other rewards show the
            // formatted amount.
            if (IsCrateReward)
            {
                NextReward_Count.SetLocalText(string.Empty);
                NextReward_Crate.SkinType = AchievementManager.GetCrateSetting(RewardType).CrateSkinType;
                NextReward_Crate.Refresh();
            }
            else
            {
                NextReward_Count.SetLocalText(SelectedRewardCount.ToString(true));
            }

            ClaimContainer.gameObject.SetActive(IsClaimable);
            NextReward_Container.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only hides the reward container; the claim container keeps whatever state SetReward last
        /// gave it.
        /// </summary>
        public void RemoveReward()
        {
            NextReward_Container.gameObject.SetActive(false);
        }

        /// <summary>
        /// Passed to the completion animation as a callback; plays three flying items from screen
        /// centre and adds the cached non-crate reward to the player's balances.
        /// </summary>
        public void OnDooper()
        {
            DooperParameters dooperSettings = new DooperParameters()
            {
                StartPosition = GameScene.LayoutReferences.CenterScreenPosition,
                Count = 3
            };

            // Crate rewards are not granted here; OnAnimationComplete opens the crate instead.
            if (!AchievementManager.IsCrateReward(SelectedRewardType))
            {
                switch (SelectedRewardType)
                {
                    case AchievementRewardType.Coins:                        
                        GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(dooperSettings);
                        PlayerStateManager.AddMoney(SelectedRewardCount);
                        break;

                    case AchievementRewardType.Cash:
                        GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(dooperSettings);
                        PlayerStateManager.AddSeeds(SelectedRewardCount);
                        break;

                    case AchievementRewardType.Gems:
                        GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(dooperSettings);
                        PlayerStateManager.AddGems(SelectedRewardCount);
                        break;

                    case AchievementRewardType.Jars:
                        GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(dooperSettings);
                        // Jar rewards are added as whole numbers through ToInt.
                        PlayerStateManager.AddJar(SelectedRewardCount.ToInt());
                        break;

                    case AchievementRewardType.GoldJars:
                        GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(dooperSettings);
                        PlayerStateManager.AddGoldJar(SelectedRewardCount.ToInt());
                        break;
                }
            }
        }

        /// <summary>
        /// Taken when a claim starts and disposed when the animation completes, so saving stays
        /// paused in between.
        /// </summary>
        protected IDisposable SaveLock;
        /// <summary>
        /// Relies on UnclaimedTierSetting and the selected reward left by the preceding Refresh and
        /// SetReward.
        /// </summary>
        public void OnAnimationComplete()
        {
            // Lowers the shared count of achieved tiers by one for each claim.
            AchievementManager.AchievementTierAchieved.Value--;
            // Recording the claim before the next lookup keeps the just-claimed tier out of it.
            PlayerStateManager.State.AchievementsState.ClaimReward(AchievementSetting, UnclaimedTierSetting);

            if (AchievementManager.IsCrateReward(SelectedRewardType))
            {
                GameScene.ControllerSettings.PopupManager.CrateOpenPopup.OpenCrate(AchievementManager.GetCrateSetting(SelectedRewardType));
            }

            // Still claimable if another achieved tier is waiting, completed if every tier is
            // achieved, otherwise back to tracking the current tier.
            var NextTierSetting = PlayerStateManager.State.AchievementsState.GetAchievedUnclaimedTiers(AchievementSetting).FirstOrDefault();
            if (NextTierSetting != null)
            {
                PlayerStateManager.State.AchievementsState.GetAchievementState(AchievementSetting.ID).OrderType = AchievementOrderType.Claimable;
            }
            else if (PlayerStateManager.State.AchievementsState.IsAllTiersAchieved(AchievementSetting))
            {
                PlayerStateManager.State.AchievementsState.GetAchievementState(AchievementSetting.ID).OrderType = AchievementOrderType.Completed;
            }
            else
            {
                PlayerStateManager.State.AchievementsState.GetAchievementState(AchievementSetting.ID).OrderType = AchievementOrderType.CurrentTier;
            }

            // Re-sorts and refreshes every row, this one included, using the new order types.
            ParentPopup.RefreshAchievementsList();

            // Released last, so saving resumes only after the claim and the order change are in
            // the state.
            SaveLock.SafeDispose();
        }

        /// <summary>
        /// Passes the tier text, the reward amount (empty for crates), the reward placeholder and
        /// both callbacks to the completion animation.
        /// </summary>
        public void OnClaimButtonClicked()
        {
            SaveLock = PlayerStateManager.PlayerStateSaveManager.Pause();

            string RewardString = string.Empty;
            if (!AchievementManager.IsCrateReward(SelectedRewardType))
            {
                RewardString = SelectedRewardCount.ToString(true);
            }

            SoundManager.TriggerEvent("OnPlayerLevelUpSlide", Fabric.EventAction.PlaySound);
            AchievementCompleteAnimationComponent.Show(AchievementManager.GetAchievementText(AchievementSetting, UnclaimedTierSetting), RewardString, NextReward_Placeholder.gameObject, this.OnAnimationComplete, OnDooper);
        }

        /// <summary>
        /// Other reward types, and crate types without a crate setting, open nothing.
        /// </summary>
        public void OnCrateClicked()
        {
            if (AchievementManager.IsCrateReward(SelectedRewardType))
            {
                var SelectedCrateSetting = AchievementManager.GetCrateSetting(SelectedRewardType);
                if (SelectedCrateSetting != null)
                {
                    GameScene.ControllerSettings.PopupManager.CrateInfoPopup.ShowForCrate(SelectedCrateSetting, PlayerStateManager.CurrentLocationState);
                }
            }
        }

        protected LocationGameSettings CurrentLocationSetting { get => GameSettingsManager.CurrentLocationSettings; }

        /// <summary>
        /// Its profit per second and cash scale coin and cash rewards.
        /// </summary>
        protected GrowLocationState CurrentLocationState { get => PlayerStateManager.CurrentLocationState; }

        protected AchievementManager AchievementManager;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected GameScene GameScene;
        protected SoundManager SoundManager;

        /// <summary>
        /// Zenject calls this; AchievementsPopup injects each cloned row before using it.
        /// </summary>
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AchievementManager achievementManager,
            GameScene gameScene, SoundManager soundManager)
        {
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            AchievementManager = achievementManager;
            GameScene = gameScene;
            SoundManager = soundManager;
        }
    }
}
