/*
 * Shows or hides the menu's newsletter button and labels it with the subscription reward. A click
 * opens the configured newsletter URL with the player's token filled in. Refresh runs on each
 * enable.
 */
using MelleVel.Crypto;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.Newsletter
{
    public class NewsletterMenuButtonController : MonoBehaviour
    {
        public GameObject ContainerNewsletterButton;
        public TextMeshProUGUI TextCaption;
        
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;

        public void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            // An empty URL hides the button before any other setting is read.
            var bInvalidUrl = string.IsNullOrEmpty(GameSettingsManager.Setting.Defaults.NewsletterUrl);
            if (bInvalidUrl)
            {
                ContainerNewsletterButton.SetActiveOptimized(false);
                return;
            }

            // The button is hidden when the main-menu entry is switched off or the reward has
            // already been given.
            if (!GameSettingsManager.Setting.Defaults.NewsletterEnableMain ||
                PlayerStateManager.State.NewsletterRewardAwarded)
            {
                ContainerNewsletterButton.SetActiveOptimized(false);
                return;
            }
            
            RefreshRewardCaption();
            ContainerNewsletterButton.SetActiveOptimized(true);
        }
        
        private void RefreshRewardCaption()
        {
            Currency parsedCurrency;
            var rewardType = GameSettingsManager.Setting.Defaults.NewsletterSubscriptionReward;
            var rewardValue = GameSettingsManager.Setting.Defaults.NewsletterSubscriptionRewardValue;
            // Business and decoration rewards carry a key, not an amount, so the caption shows 1.
            if (rewardType == RewardType.Business ||
                rewardType == RewardType.ItemDecoration)
            {
                parsedCurrency = (Currency)1L;
            }
            else
            {
                // Invariant culture makes "1.5" parse as 1.5 whatever the device locale. A
                // non-numeric value throws.
                parsedCurrency = (Currency)double.Parse(rewardValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            TextCaption.SetLocalText(parsedCurrency.ToString(true));
        }
        
        public void OnButtonClicked()
        {
            var cleanPlayerID = PlayerStateManager.GetPlayerID();
            // The player ID is Base64-encoded and substituted for "{token}". A URL without that
            // placeholder is opened unchanged.
            var base64Encoded = Base64.ConvertToBase64(cleanPlayerID);
            GameSettingsManager.OpenURL(GameSettingsManager.Setting.Defaults.NewsletterUrl.Replace("{token}", base64Encoded));
        }

        [Inject]
        public void Construct(GameSettingsManager GameSettingsManager, PlayerStateManager PlayerStateManager)
        {
            this.GameSettingsManager = GameSettingsManager;
            this.PlayerStateManager = PlayerStateManager;
        }
    }
}
