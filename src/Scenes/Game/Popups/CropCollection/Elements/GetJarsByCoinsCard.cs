using System.Linq;
using System;
using System.Collections.Generic;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.ItemDecoration;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.Utils;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UniRx;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CropCollection.Elements
{
    /// <summary>
    /// Handles the Get Jars By Coins card. Button buys Jars by charging the player Coins, cost is incremental based on the total of purchases count from settings.
    /// Caveat: As this is an incremental type all instances have to use playerdata to show the proper values, otherwise values will be mixed up.
    /// </summary>
    public class GetJarsByCoinsCard : BaseJarCard
    {
        /// <summary>
        /// Exactly one of these two is active: the available container, or the not-available
        /// container once the cost table is exhausted.
        /// </summary>
        public GameObject AvailableContainer;
        public GameObject NotAvailableContainer;

        public GetJarsByCoinsCard() { }

        [NonSerialized]
        [Inject]
        [JsonIgnore]
        protected ItemDecorationManager ItemDecorationManager;

        /// <summary>
        /// Card Type 
        /// </summary>
        public override JarStoreItemType GetCardType { get { return JarStoreItemType.GetJarsByCoins; } }

        /// <summary>
        /// Count Caption
        /// </summary>
        protected override ReactiveProperty<int> DefaultCountCaption { get { return new ReactiveProperty<int>(Count); } }

        /// <summary>
        /// Gets the Default Button Caption - The Cost on the Caption
        /// </summary>
        protected override ReactiveProperty<string> DefaultButtonCaption { get { return new ReactiveProperty<string>(Cost.ToString(true)); } }

        /// <summary>
        /// Card Reward in Jars Count
        /// </summary>
        public int Count {  get { return ItemSetting.RewardCount; } }

        /// <summary>
        /// The Cost of the Card Purchase 
        /// </summary>
        public DataTypes.Currency Cost
        {
            get
            {
                // The counter key depends on CostLookup. "Default" maps to the shared purchase
                // counter, and any other value gets its own "JarsLookUp" + name key.
                string Index = ItemSetting.CostLookup == "Default" ? "JarFromCoinCardPurchasedCount" : "JarsLookUp" + ItemSetting.CostLookup;
                long CardPurchasedCount = CurrentLocationState.GetCustomData<long>(Index);
                // The stored purchase count is the index into the cost table. Convert.ToInt32
                // throws if the count exceeds the int range.
                int id =Convert.ToInt32(CardPurchasedCount);

                //Jar Costs
                if (GameSettingsManager.Setting.JarCosts.ContainsKey(ItemSetting.CostLookup))
                {
                    var Records = GameSettingsManager.Setting.JarCosts[ItemSetting.CostLookup];
                    // Example: with a table of 3 records, purchase counts 0, 1 and 2 return their
                    // own cost. A count of 3 or more returns the last cost and sets MaxedOut.
                    if (GameSettingsManager.Setting.JarCosts[ItemSetting.CostLookup].Count > id)
                    {
                        MaxedOut = false;
                        return Records[id].Cost;
                    }
                    else
                    {
                        MaxedOut = true;
                        return Records.Last().Cost;
                    }
                }
                else
                {
                    // A CostLookup with no matching table is treated as a settings error and
                    // throws, rather than showing a free or zero price.
                    throw new Exception("GetJarFromCoinCost LookUp Not Found: " + ItemSetting.CostLookup);
                }
            }
        }

        /// <summary>
        /// Indicates if this card was already maxed out 
        /// </summary>
        public bool MaxedOut { get; set; }

        /// <summary>
        /// On Card Enabled
        /// </summary>
        public override void OnEnable()
        {
            if (!Validate())
                return;
            // Refresh runs after the base subscriptions so that its caption write reaches the
            // subscribed button text.
            base.OnEnable();
            Refresh();
            // The money property pushes its current value on subscribe, so the button state is
            // recomputed immediately and then on every balance change.
            CurrentLocationState.Money.TakeUntilDisable(gameObject).Subscribe(OnMoneyChanged).AddTo(this);
        }

        /// <summary>
        /// Moneny Changed on the Player State
        /// </summary>
        protected void OnMoneyChanged(DataTypes.Currency Money)
        {
            // Cost is read before MaxedOut is checked again on the next call, which keeps the flag
            // current as money changes.
            if(!MaxedOut)
                ChangeButtonInteractible(Money >= Cost);
            else
                ChangeButtonInteractible(false);
        }

        /// <summary>
        /// Card Clicked - Asks the player to confirm the purchase.
        /// </summary>
        public override void OnClicked()
        {
            // Both checks run before the popup, so a maxed-out card or one the player cannot
            // afford never asks for confirmation.
            if (MaxedOut)
                return;
            if (!PlayerStateManager.HasCoins(Cost))
                return;

            GameScene.ControllerSettings.PopupManager.CurrencyConfirmationPopup.SetAcceptCallBack(ProceedWithPurchase).Show(DefaultMessage,Cost,CurrencyTypes.Money);
        }

        /// <summary>
        /// Purchase Confirmed - Awards the Inventory to player and signals the card controller.
        /// </summary>
        protected void ProceedWithPurchase()
        {
            //Validations
            if (!MaxedOut && PlayerStateManager.DeductMoney(Cost))
            {
                ShowToast();

                // The counter increments only after a successful deduction, so the next Cost read
                // moves one step up the price table.
                string Index = ItemSetting.CostLookup == "Default" ? "JarFromCoinCardPurchasedCount" : "JarsLookUp" + ItemSetting.CostLookup;
                long Purchases = CurrentLocationState.GetCustomData<long>(Index);

                Purchases++;
                
                CurrentLocationState.SetCustomData(Index,Purchases);

                // Refresh re-reads Cost with the new count, updating the caption, the maxed state
                // and the button before the controller respawns the cards.
                Refresh();

                SoundManager.TriggerEvent("OnJarCollect");

                PlayerStateManager.AddJar(Count, CurrentLocationState);

                CardController.CardSuccessCallBack();
            }
        }

        protected void Refresh()
        {
            ButtonCaption.Value = Cost.ToString(true);
            AvailableContainer.SetActive(!MaxedOut);
            NotAvailableContainer.SetActive(MaxedOut);
            if (MaxedOut == true)
                ChangeButtonInteractible(false);
            else
                ChangeButtonInteractible(CurrentLocationState.Money.Value >= Cost);
        }

        protected override void ModifyToastParameters(MelleVel.Localization.LocalizedTextParameters Item)
        {
            Item.SetParameters(new Dictionary<string,string>
            {
                {"count",Count.ToString()},
                {"cost",Cost.ToString(true)},
            });
        }
    }
}
