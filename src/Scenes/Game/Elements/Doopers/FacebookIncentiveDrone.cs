/*
 * Defines a drone variant that flies only in Gameplay mode and only until the player state records
 * its reward as given. Instead of paying directly, it turns the tap payout into a popup offer. The
 * reward record holds the type, the amount and the device time it was assigned, serialized under
 * JSON names.
 */
using MelleVel.Common.Interfaces;
using MelleVel.DataTypes;
using MelleVel.GameTime;
using MelleVel.Scenes.Game.Elements.Doopers.Settings;
using MelleVel.Scenes.Game.Elements.Doopers.States;
using MelleVel.Scenes.Game.Popups.FacebookConnect;
using MelleVel.Settings.Elements;
using System;
using System.Collections.Generic;
using Zenject;

namespace MelleVel.Scenes.Game.Elements.Doopers
{
    public class FacebookIncentiveReward
    {
        [Newtonsoft.Json.JsonProperty("type")]
        public RewardType Type { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public Currency Value { get; set; }

        [Newtonsoft.Json.JsonProperty("assignedAt")]
        public DateTime AssignedAt { get; set; }
    }

    public class FacebookIncentiveDrone : Drone
    {
        public override bool Validate(DroneSetting DroneSetting)
        {
            return !PlayerStateManager.State.FacebookIncentiveRewarded;
        }

        /// <summary>
        /// Validate runs before the base flight, so once the rewarded flag is set this drone is
        /// never shown, although Show has already stored the setting and state.
        /// </summary>
        public override void ShowInternal(DroneSetting DroneSetting, DroneState DroneState)
        {
            if (!Validate(DroneSetting))
            {
                return;
            }

            base.ShowInternal(DroneSetting, DroneState);
        }

        public override List<GameInterfaceType> GameModes
        {
            get
            {
                return new List<GameInterfaceType>() { GameInterfaceType.Gameplay };
            }
        }

        /// <summary>
        /// Replaces the base payout: the computed type and amount are stamped with the device time
        /// and passed to the popup, whose SetReward returns the popup that is then shown.
        /// </summary>
        protected override void GiveReward(DroneRewardSetting Item, RewardType RewardType, Currency RewardValue)
        {
            var Popup = GameScene.ControllerSettings.PopupManager.FacebookPromotionalDronePopup;
            var Reward = new FacebookIncentiveReward();

            Reward.Type = RewardType;
            Reward.Value = RewardValue;
            Reward.AssignedAt = TimeManager.DeviceTime;

            Popup = Popup.SetReward(Reward);
            Popup.Show();
        }
    }
}
