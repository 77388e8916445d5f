using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Popups.Gift;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.SpecialOffers;
using MelleVel.Localization;
using MelleVel.Assets;

namespace MelleVel.Scenes.Game.Popups.AdminGift
{
    /// <summary>
    /// Draws one reward inside a gift popup: the card frame, exactly one icon or crate that matches
    /// the type, and a caption.
    /// </summary>
    public class AdminGiftItem : MonoBehaviour
    {
        public      Image      ImageNormalCard;
        public      Image      ImageSpecialCard;
        
        public      Image      IconSeason;
        public      Image      IconLevel;
        public      Image      IconGemProfitMultiplier;
        public      Image      IconTimeSpent;
        public      Image      IconCoin;
        public      Image      IconGem;
        public      Image      IconCash;
        public      Image      IconJar;
        public      Image      IconLEDProfit;
        public      Image      IconDJProfit;
        public      Image      IconCredit;
        public      Image      IconGoldJar;
        public      Image      IconBusiness;
        
        public      GameObject WoodenCrate;
        public      GameObject BronzeCrate;
        public      GameObject SilverCrate;
        public      GameObject GoldCrate;

        public      TextMeshProUGUI   IconText;

        protected   AssetResources    AssetResources;
        protected   DiContainer       DiContainer;
        
        [Inject]
        public void Construct(AssetResources assetResources, DiContainer diContainer)
        {
            this.AssetResources = assetResources;
            this.DiContainer    = diContainer;
        }
        
        public void Setup(AdminGiftSetting Parent, AdminGiftItemSetting Item)
        {
            // Special rewards use a different card frame from normal ones.
            var Special = this.IsSpecial(Item);
            
            this.ImageNormalCard.SetActiveOptimized(!Special);
            this.ImageSpecialCard.SetActiveOptimized(Special);
            
            // Every icon and crate is set on each call, so a reused item never keeps the previous
            // type's icon. A type with no entry here shows no icon.
            this.IconSeason.SetActiveOptimized(Item.Type == GiftType.Season);
            this.IconLevel.SetActiveOptimized(Item.Type == GiftType.Level);
            this.IconGemProfitMultiplier.SetActiveOptimized(Item.Type == GiftType.GemProfitMultiplier);
            this.IconTimeSpent.SetActiveOptimized(Item.Type == GiftType.TimeSpent);
            this.IconCoin.SetActiveOptimized(Item.Type == GiftType.Coin);
            this.IconGem.SetActiveOptimized(Item.Type == GiftType.Gem);
            // Seed rewards use the cash icon.
            this.IconCash.SetActiveOptimized(Item.Type == GiftType.Seed);
            this.IconJar.SetActiveOptimized(Item.Type == GiftType.Jar);
            this.IconGoldJar.SetActiveOptimized(Item.Type == GiftType.GoldJar);
            this.IconBusiness.SetActiveOptimized(Item.Type == GiftType.Business);
            this.IconCredit.SetActiveOptimized(Item.Type == GiftType.Credit);
            this.IconLEDProfit.SetActiveOptimized(Item.Type == GiftType.LEDProfit);
            this.IconDJProfit.SetActiveOptimized(Item.Type == GiftType.DJProfit);
            
            this.WoodenCrate.SetActiveOptimized(Item.Type == GiftType.WoodCrate);
            this.BronzeCrate.SetActiveOptimized(Item.Type == GiftType.BronzeCrate);
            this.SilverCrate.SetActiveOptimized(Item.Type == GiftType.SilverCrate);
            this.GoldCrate.SetActiveOptimized(Item.Type == GiftType.GoldCrate);

            // For business rewards, Value is a key into the location's businesses; the icon is
            // loaded into the business image and the business name is used as the caption.
            if (Item.Type == GiftType.Business)
            {
                var BusinessSetting = Parent.LocationSetting.Businesses.GetByKey(Item.Value);
                StrainIcon.Create(this.DiContainer, this.AssetResources, this.IconBusiness).LoadIcon(BusinessSetting);
                this.IconText.SetLocalText(BusinessSetting.Name);
            }
            else
            {
                // Every other type shows its parsed value string as the caption.
                this.IconText.SetLocalText(Item.ParsedString);   
            }
        }

        /// <summary>
        /// LED profit, DJ profit, gold jar, business, gold crate and gem count as special; every
        /// other type is normal.
        /// </summary>
        protected bool IsSpecial(AdminGiftItemSetting Item)
        {
            var Special = false;
            switch (Item.Type)
            {
                case GiftType.LEDProfit:
                case GiftType.DJProfit:
                case GiftType.GoldJar:
                case GiftType.Business:
                case GiftType.GoldCrate:
                case GiftType.Gem:
                    Special = true;
                    break;
            }

            return Special;
        }
    }

}
