using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Elements.Doopers.Settings;
using MelleVel.Settings.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.BriefcaseOpen
{
    /// <summary>
    /// Opens the briefcase a drone dropped. The reward, worked out by the drop, is granted once
    /// when the opening animation completes, or on closing if the animation never got there.
    /// </summary>
    public class BriefcaseOpenPopup : BasePopup
    {
        public Image ImageIcon;
        public TextMeshProUGUI TextTitle;
        public TextMeshProUGUI TextQuantity;

        protected DroneRewardSetting Reward;
        protected Currency RewardValue;
        protected DroneSetting DroneSetting;
        /// <summary>
        /// True from Show until the reward is granted, so it is granted exactly once.
        /// </summary>
        protected bool IsRewardPending;

        protected AssetResources AssetResources;
        protected GameScene GameScene;

        public override GameInterfaceType? FixedLeftInterfaceType => GameInterfaceType.Gameplay;

        public void Show(DroneRewardSetting Reward, Currency RewardValue, DroneSetting DroneSetting)
        {
            // A briefcase still unopened is paid out before the next one replaces it.
            GiveReward();

            this.Reward = Reward;
            this.RewardValue = RewardValue;
            this.DroneSetting = DroneSetting;
            this.IsRewardPending = Reward != null;

            Show(true);
        }

        public void OnEnable()
        {
            if (Reward == null)
                return;

            if (TextTitle != null)
                TextTitle.SetLocalText(AssetResources.GetRewardTitle(Reward.RewardType));
            if (TextQuantity != null)
                TextQuantity.SetLocalText(RewardValue.ToString(true));
            if (ImageIcon != null)
                ImageIcon.sprite = AssetResources.GetIcon(Reward.RewardType, false);
        }

        /// <summary>
        /// Called by the animation event at the end of the opening, through BriefcaseOpenComponent.
        /// </summary>
        public void OnComplete()
        {
            GiveReward();
            ManualHide();
        }

        /// <summary>
        /// Closing before the animation ends still grants the reward, so it is never lost.
        /// </summary>
        public override void ManualHide()
        {
            GiveReward();
            base.ManualHide();
        }

        protected void GiveReward()
        {
            if (!IsRewardPending)
                return;

            IsRewardPending = false;
            GameScene.ControllerSettings.DoopersController.GiveReward(GameScene.LayoutReferences.CenterScreenPosition, Reward.RewardType, RewardValue);
        }

        [Inject]
        public void Construct(AssetResources assetResources, GameScene gameScene)
        {
            this.AssetResources = assetResources;
            this.GameScene = gameScene;
        }
    }
}
