using System;
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.Utils;
using TMPro;
using UnityEngine;
using UniRx;

namespace MelleVel.Scenes.Game.Popups.CropCollection.Elements
{
    /// <summary>
    /// Handles the Get Golden Jar Card card. Button buys Golden Jars by charging the player Gems
    /// </summary>
    public class GetGoldenJarCard : BaseJarCard
    {

        /// <summary>
        /// A card that buys golden jars with gems. The cost and reward are fixed by the settings,
        /// not by purchase count.
        /// </summary>
        public GetGoldenJarCard(){}

        /// <summary>
        /// Card Type 
        /// </summary>
        public override JarStoreItemType GetCardType { get { return JarStoreItemType.GetGoldJarsByGems; } }

        /// <summary>
        /// Count Caption
        /// </summary>
        protected override ReactiveProperty<int> DefaultCountCaption { get { return new ReactiveProperty<int>(ItemSetting.RewardCount); } }   

        /// <summary>
        /// Gets the Default Button Caption
        /// </summary>
        protected override ReactiveProperty<string> DefaultButtonCaption
        {
            get
            {
                // The caption is rebuilt on every read and pushed into the existing property, so a
                // cost change shows up on any caption already subscribed.
                string New = LocalizationManager.Resolve(ItemSetting.ButtonCaption).Replace("{cost}", Cost.ToString(true));
                if (mDefaultButtonCaption == null)
                    mDefaultButtonCaption = new ReactiveProperty<string>(New);
                else
                    mDefaultButtonCaption.Value = New;
                return mDefaultButtonCaption;
            }
        }

        /// <summary>
        /// Gets the Cost from the Jar Stor JSON
        /// </summary>
        protected DataTypes.Currency Cost { get { return ItemSetting?.Cost; } }

        /// <summary>
        /// Gets the Count from the Jar Stor JSON
        /// </summary>
        public int Count { get { return ItemSetting.RewardCount; } }

        /// <summary>
        /// Card Clicked - Show IAP Confirm And Call CardClicked if he Has Enough Gems
        /// </summary>
        public override void OnClicked()
        {
            //Validations
            if (PlayerStateManager.HasGems(Cost))
                GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup.SetAcceptCallBack(OnConfirmationAccepted).Show(DefaultMessage,Cost,CurrencyTypes.Gem);
            else
                CardController.CardShowIAPMenu();
        }

        /// <summary>
        /// After the player accepted the confirmation we apply the GemReward
        /// </summary>
        protected void OnConfirmationAccepted()
        {
            //Double Check
            if (PlayerStateManager.DeductGems(Cost))
            {
                // Steps run only after DeductGems succeeds. The gem check is repeated here because
                // the balance can change while the confirmation popup is open.
                ShowToast();

                SoundManager.TriggerEvent("OnJarCollect");

                // The jars go to the current location's state, not to a global inventory.
                PlayerStateManager.AddGoldJar(Count, CurrentLocationState);

                AnalyticsManager.OnJarCardPurchased(new Dictionary<string, object>()
                {
                    {"Type","GoldenJar"},
                    {"GemSpend",Cost},
                    {"Jars",Count},
                });

                // The controller respawns every card, so the counts and the open-card visibility
                // reflect the new jars.
                CardController.CardSuccessCallBack();
            }
        }

        protected override void ModifyToastParameters(LocalizedTextParameters Item)
        {
            // These fill the {count} and {cost} placeholders in the toast text from the settings.
            Item.SetParameters(new Dictionary<string,string>
            {
                {"count",Count.ToString()},
                {"cost",Cost.ToString(true)},
            });
        }
    }
}
