/*
 * Fills the seed bonus description every time the popup is enabled. Currency placeholders in the
 * title, message and per-cash labels are replaced with the current location's names. The
 * location's cash bonus is then recalculated, and the per-seed and total bonuses are shown as
 * percentages.
 */
using MelleVel.Base;
using MelleVel.Localization;
using MelleVel.Settings;
using MelleVel.State;
using TMPro;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.SeedDescription
{
    public class SeedDescriptionPopup : BasePopup
    {
        #region Fields

        private PlayerStateManager PlayerStateManager;
        private GameSettingsManager GameSettingsManager;

        public TextMeshProUGUI PerSeedBonus;
        public TextMeshProUGUI TotalSeedBonus;
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI MessageLabel;
        public TextMeshProUGUI BonusPerCashLabel;
        
        #endregion Fields

        #region Zenject

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager)
        {
            this.PlayerStateManager = playerStateManager;
            this.GameSettingsManager = gameSettingsManager;
        }

        #endregion Zenject
        
        #region Implementation of BasePopup

        public void OnEnable()
        {
            this.Refresh();
        }

        #endregion Implementation of BasePopup

        #region Methods

        public void Refresh()
        {
            var locationSettings = this.GameSettingsManager.CurrentLocationSettings;

            var cashOne = locationSettings.CashOneName;
            var cashMany = locationSettings.CashManyName;

            // The title and message take the plural currency name for {cash.many}; the per-cash
            // label takes the singular name for {cash.1}.
            this.TitleLabel.SetLocalText(this.TitleLabel.text.Replace("{cash.many}", cashMany));
            
            this.MessageLabel.SetLocalText(this.MessageLabel.text.Replace("{cash.many}", cashMany));
            
            this.BonusPerCashLabel.SetLocalText(this.BonusPerCashLabel.text.Replace("{cash.1}", cashOne));

            var CurrentLocationState = this.PlayerStateManager.CurrentLocationState;

            // Must run before PerSeedBonus and TotalCashBonus are read, or stale values would be
            // shown.
            CurrentLocationState.CalculateTotalCashBonus();

            // PerSeedBonus is a multiplier: 1.25 gives (0.25 × 100), which rounds to 25 and is
            // shown as "25%".
            this.PerSeedBonus.SetLocalText(
                $"{Mathf.RoundToInt((CurrentLocationState.PerSeedBonus.Value - 1f) * 100f):d}%"
            );

            this.TotalSeedBonus.SetLocalText(CurrentLocationState.TotalCashBonus.ToString(true) + "%");
        }

        #endregion Methods
    }
}
