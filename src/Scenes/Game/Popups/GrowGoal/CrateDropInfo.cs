/*
 * Shows the value range of one crate drop setting and enables the single icon that matches its
 * drop type; the caller sets DropSetting before calling Refresh.
 */
namespace MelleVel.Scenes.Game.Popups.GrowGoal {
    using System;
    using MelleVel.DataTypes;
    using MelleVel.Localization;
    using MelleVel.Settings.Elements.Crates;
    using MelleVel.State;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class CrateDropInfo : MonoBehaviour {
        public CrateDropSetting DropSetting;
        public TextMeshProUGUI  ValueLabel;
        public Image            GemIcon;
        public Image            CoinIcon;
        public Image            CashIcon;
        public Image            JarsIcon;

        public void Refresh() {
            CrateDropTypes crateDropType = DropSetting.CrateDropType;
            // The minimum is floored and the maximum ceiled before formatting, so 2.4 to 7.1 shows
            // "2 - 8". The formatted strings are compared, so equal text shows a single value.
            string minValue = Currency.Create(Math.Floor((double)DropSetting.MinValue), 0).ToString(true);
            string maxValue = Currency.Create(Math.Ceiling((double)DropSetting.MaxValue), 0).ToString(true);

            if (minValue == maxValue) {
                ValueLabel.SetLocalText(maxValue);
            } else {
                ValueLabel.SetLocalText(minValue + " - " + maxValue);
            }

            // A drop type other than these four leaves all four icons disabled.
            GemIcon.enabled  = crateDropType == CrateDropTypes.Gem;
            CoinIcon.enabled = crateDropType == CrateDropTypes.Coin;
            CashIcon.enabled = crateDropType == CrateDropTypes.Cash;
            JarsIcon.enabled = crateDropType == CrateDropTypes.Jar;
        }
    }
}
