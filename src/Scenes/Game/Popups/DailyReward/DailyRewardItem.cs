/*
 * Draws one day of the daily reward grid: which reward icon is shown, whether the day was already
 * received, is selected or comes next, and its quantity. The parent popup calls Setup with the
 * reward, itself and the item's index, then calls Refresh to redraw. Refresh reads the received
 * and claimable indices from the parent's DailyRewardManager, along with the parent's
 * SelectedIndex and EventSetting. A click is sent back to the parent with the stored index, so
 * selection lives in the parent and this item only mirrors it.
 */
#region Using Directives

using MelleVel.DailyRewards.Settings;
using MelleVel.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace MelleVel.Scenes.Game.Popups.DailyReward
{
    public class DailyRewardItem : MonoBehaviour
    {
        #region Serialized Fields

        [Tooltip("The background of the item when not clicked.")]
        public Image NormalBackground;
        [Tooltip("The background of the item when it has been received already.")]
        public Image ReceivedBackground;
        [Tooltip("The background of the item when it's the selected item.")]
        public Image SelectedBackground;
        [Tooltip("The check image that shows up when the dialio has been received.")]
        public GameObject Check;
        [Tooltip("The text that shows up in the bottom of the item.")]
        public TextMeshProUGUI CaptionText;
        [Tooltip("The text that shows up in the top of the item.")]
        public TextMeshProUGUI QuantityText;

        [Tooltip("The image of the metacurrency.")]
        public Image MetacurrencyImage;
        [Tooltip("The image of the coin.")]
        public Image CoinImage;
        [Tooltip("The image of the gem.")]
        public Image GemImage;
        [Tooltip("The image of the jar.")]
        public Image JarImage;
        [Tooltip("The image of the golden jar.")]
        public Image GoldenJarImage;
        [Tooltip("The image of the cash.")]
        public Image CashImage;
        [Tooltip("The image of the xp star.")]
        public Image StarImage;
        [Tooltip("The image of the timeskip star.")]
        public Image TimeSkipImage;

        [Tooltip("The wooden crates image")]
        public GameObject CrateWooden;

        [Tooltip("The bronze crates image")]
        public GameObject CrateBronze;

        [Tooltip("The silver crates image")]
        public GameObject CrateSilver;

        [Tooltip("The gold crates image")]
        public GameObject CrateGold;

        public GameObject CratePlatinum;

        #endregion Serialized Fields

        #region Public Fields

        [Tooltip("The index of the item.")]
        public int ItemIndex;

        [Tooltip("The item.")]
        public BaseDailyRewardSetting Item;

        [Tooltip("The parent of the item.")]
        public DailyRewardPopup Parent;

        public GameObject FacebookContainer;

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Must run before Refresh or Clicked, both of which dereference Parent.
        /// </summary>
        public void Setup(BaseDailyRewardSetting Reward, DailyRewardPopup Popup, int itemIndex)
        {
            Item = Reward;
            Parent = Popup;
            ItemIndex = itemIndex;
        }

        public void Refresh()
        {
            // Hidden first so an item with no reward never keeps the Facebook marker; a null Item
            // leaves every other visual as it was.
            FacebookContainer.gameObject.SetActive(false);
            if (Item != null)
            {
                FacebookContainer.gameObject.SetActive(Item.FacebookDouble);

                // Each image is switched on only for its own reward types and off otherwise, with
                // several enum values sharing an image, such as Coin and Coins; StarImage is the
                // only image checked for null.
                MetacurrencyImage.gameObject.SetActive(Item.Reward == DailyRewardType.Credit);
                CoinImage.gameObject.SetActive(Item.Reward == DailyRewardType.Coin || Item.Reward == DailyRewardType.Coins);
                CashImage.gameObject.SetActive(Item.Reward == DailyRewardType.Cash);
                GemImage.gameObject.SetActive(Item.Reward == DailyRewardType.Gem || Item.Reward == DailyRewardType.Gems);
                JarImage.gameObject.SetActive(Item.Reward == DailyRewardType.Jar || Item.Reward == DailyRewardType.Jars);
                GoldenJarImage.gameObject.SetActive(Item.Reward == DailyRewardType.GoldenJar || Item.Reward == DailyRewardType.GoldJar || Item.Reward == DailyRewardType.GoldJars);
                if (StarImage != null)
                {
                    StarImage.gameObject.SetActive(Item.Reward == DailyRewardType.XP);
                }
                TimeSkipImage.gameObject.SetActive(Item.Reward == DailyRewardType.TimeSkip);
                CrateWooden.gameObject.SetActive(Item.Reward == DailyRewardType.CrateWooden || Item.Reward == DailyRewardType.WoodCrate);
                CrateBronze.gameObject.SetActive(Item.Reward == DailyRewardType.CrateBronze || Item.Reward == DailyRewardType.BronzeCrate);
                CrateSilver.gameObject.SetActive(Item.Reward == DailyRewardType.CrateSilver || Item.Reward == DailyRewardType.SilverCrate);
                CrateGold.gameObject.SetActive(Item.Reward == DailyRewardType.CrateGold || Item.Reward == DailyRewardType.GoldCrate);
                CratePlatinum.gameObject.SetActive(Item.Reward == DailyRewardType.CratePlatinum);

                bool isReceived = false;
                ItemState state = ItemState.Normal;

                int? lastReceivedIndex = Parent.DailyRewardManager.DailyRewardState.LastRewardReceivedIndex;
                int? claimableIndex = Parent.DailyRewardManager.DailyRewardState.ClaimableRewardIndex;

                // Every index up to and including the last received one counts as received; with
                // lastReceivedIndex 2, items 0 through 2 get the received background and the
                // check.
                if (lastReceivedIndex.HasValue && ItemIndex <= lastReceivedIndex.Value)
                {
                    isReceived = true;
                    state = ItemState.Received;
                }
                // Selection overrides the received background but not the check, so a selected
                // received item shows the selected background with its check still on.
                if (Parent.SelectedIndex.HasValue && Parent.SelectedIndex.Value == ItemIndex)
                {
                    state = ItemState.Selected;
                }
                NormalBackground.gameObject.SetActive(state == ItemState.Normal);
                SelectedBackground.gameObject.SetActive(state == ItemState.Selected);
                ReceivedBackground.gameObject.SetActive(state == ItemState.Received);
                Check.gameObject.SetActive(isReceived);
                CaptionText.gameObject.SetActive(false);

                // The caption marks the item right after the claimable one, or after the last
                // received one when nothing is claimable; with no claimable index and last
                // received 2, item 3 shows it. If both indices are null, the lifted int? sum is
                // null and the comparison is false, so no caption appears.
                if ((claimableIndex.HasValue && claimableIndex.Value + 1 == ItemIndex) || (!claimableIndex.HasValue && lastReceivedIndex + 1 == ItemIndex))
                {
                    // Outside an event the next reward is worded as tomorrow's; during an event it
                    // is worded as the next one.
                    if (Parent.EventSetting == null)
                    {
                        CaptionText.SetLocalText("[#Popups.DailyReward.WillRecieveTomorrow]");
                    }
                    else
                    {
                        CaptionText.SetLocalText("[#Popups.Event.DailyReward.WillRecieveNext]");
                    }
                    CaptionText.gameObject.SetActive(true);
                }
                // The quantity string comes from the manager rather than straight from the reward
                // setting.
                QuantityText.SetLocalText(Parent.DailyRewardManager.GetDisplayQuantity(Item));
            }
        }

        /// <summary>
        /// Only forwards the index; selection is kept in the parent's SelectedIndex, which Refresh
        /// reads back.
        /// </summary>
        public void Clicked()
        {
            Parent.ItemClicked(ItemIndex);
        }

        #endregion Public Methods

        #region Nested Types

        /// <summary>
        /// One background per state; Refresh turns on exactly the one matching the computed state.
        /// </summary>
        public enum ItemState
        {
            Normal,
            Selected,
            Received
        }

        #endregion Nested Types
    }
}
