using System;
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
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
    /// Handles the Get Inventory By Gems card. Button buys Jars by charging the player Gems
    /// </summary>
    public class GetJarsByGemsCard : BaseJarCard
    {
        /// <summary>
        /// A card that buys regular jars with gems at a fixed price from the settings.
        /// </summary>
        public GetJarsByGemsCard() { }

        /// <summary>
        /// Card Type 
        /// </summary>
        public override JarStoreItemType GetCardType { get { return JarStoreItemType.GetJarsByGems; } }

        /// <summary>
        /// Base Description from JarSetting with the reward count
        /// </summary>
        protected override string DefaultMessage { get { return LocalizationManager.Resolve(base.DefaultMessage).Replace("{count}", Count.ToString()); } }

        /// <summary>
        /// Count Caption
        /// </summary>
        protected override ReactiveProperty<int> DefaultCountCaption { get { return new ReactiveProperty<int>(Count); } }

        /// <summary>
        /// Gets the Default Button Caption - The Cost of the Card Purcase on the caption
        /// </summary>
        protected override ReactiveProperty<string> DefaultButtonCaption
        {
            get
            {
                // Unlike the toast and the golden jar caption, this formats the cost with the
                // parameterless ToString.
                string New = LocalizationManager.Resolve(ItemSetting.ButtonCaption).Replace("{cost}", Cost.ToString());
                if (mDefaultButtonCaption == null)
                    mDefaultButtonCaption = new ReactiveProperty<string>(New);
                else
                    mDefaultButtonCaption.Value = New;
                return mDefaultButtonCaption;
            }
        }

        /// <summary>
        /// Gets the Count from the Jar Stor JSON
        /// </summary>
        public int Count {  get { return ItemSetting.RewardCount; } }

        /// <summary>
        /// Gets the Cost from the Jar Stor JSON
        /// </summary>
        public DataTypes.Currency Cost
        {
            get
            {
                return ItemSetting.Cost;
            }
        }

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
        /// After the player accepted the confirmation we apply the GiftReward
        /// </summary>
        protected void OnConfirmationAccepted()
        {
            //Double Check
            if (PlayerStateManager.DeductGems(Cost))
            {
                // All reward steps sit behind a successful DeductGems, so a failed deduction
                // grants nothing and reports nothing.
                ShowToast();

                SoundManager.TriggerEvent("OnJarCollect");

                //Handle Reward
                PlayerStateManager.AddJar(Count, CurrentLocationState);

                // The analytics keys differ from the golden jar card, which uses "Jars" instead of
                // "JarsGiven".
                AnalyticsManager.OnJarCardPurchased(new Dictionary<string, object>()
                {
                    {"Type","GetJars"},
                    {"GemSpend",Cost},
                    {"JarsGiven",Count},
                });

                CardController.CardSuccessCallBack();
            }
        }

        protected override void ModifyToastParameters(LocalizedTextParameters Item)
        {
            // These fill the {count} and {cost} placeholders in the toast text.
            Item.SetParameters(new Dictionary<string,string>
            {
                {"count",Count.ToString()},
                {"cost",Cost.ToString(true)},
            });
        }
    }
}
