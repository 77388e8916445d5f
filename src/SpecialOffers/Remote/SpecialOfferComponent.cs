/*
 * Builds the special offer popup content from a SpecialOfferSetting each time it is enabled. It
 * refills a pooled list of reward items and shows the store price, an optional struck-through
 * price with a percentage, and the matching boost icon. Setup must run before the object is
 * enabled, since OnEnable reads OfferSetting and ParentPopup. While enabled it follows the offer's
 * remaining time, updating the countdown and asking the parent popup to hide once the time runs
 * out.
 */
using System.Collections.Generic;
using MelleVel.DataTypes;
using MelleVel.IAP;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Popups.SpecialOffer;
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.Settings.Elements;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.SpecialOffers.Remote
{
    /// <summary>
    /// The visual content loaded via Asset Bundle
    /// </summary>
    public class SpecialOfferComponent : MonoBehaviour
    {
        public Sprite Icon;
        
        protected SpecialOfferIconSelector[] mIconReferences;
        public SpecialOfferIconSelector[] IconReferences
        {
            get
            {
                if (mIconReferences == null)
                {
                    // Passing true includes inactive children, so icons hidden by an earlier
                    // enable are still found and can be shown again.
                    mIconReferences = GetComponentsInChildren<SpecialOfferIconSelector>(true);
                }

                return mIconReferences;
            }
        }
        
        public TextMeshProUGUI[] TextTimeLeft;

        public TextMeshProUGUI[] TextPrice, TextDisountPrice, TextDiscountPercentage;

        public GameObject[] ContainerDiscount;
        
        public string DiscountCaption = "[#SpecialOffer.Title.DJDiscountTag]";

        public OfferItemUI PresetItem;
        public Transform ContainerList;

        protected ComponentPooler mItemProvider;
        protected ComponentPooler ItemProvider
        {
            get
            {
                if (mItemProvider == null)
                {
                    // Created on first use, after Construct has supplied DiContainer; items are
                    // pooled under ContainerList, cloned from PresetItem.
                    mItemProvider =
                        ComponentPooler.Create<OfferItemUI>(DiContainer, ContainerList, PresetItem, 5);
                }

                return mItemProvider;
            }
        }

        /// <summary>
        /// Setup all remote content
        /// </summary>
        /// <param name="OfferSetting"></param>
        /// <param name="ParentPopup"></param>
        public void Setup(SpecialOfferSetting OfferSetting, SpecialOfferPopup ParentPopup)
        {
            this.OfferSetting = OfferSetting;
            this.ParentPopup = ParentPopup;
        }

        /// <summary>
        /// Setup the visual content of the special offer popup
        /// </summary>
        public void OnEnable()
        {
            // Called before any CreateItem, so the list built below reflects only the current
            // setting.
            ItemProvider.Sweep();

            // The value from CalculateCoinDrop is the one shown as the Coins item, and the value
            // from CalculateCashDrop is shown as Cash.
            var CashDrop = OfferSetting.CalculateCoinDrop();
            var CoinDrop = OfferSetting.CalculateCashDrop();

            // Each reward appears only when its amount is positive, in this fixed order; a zero or
            // negative amount adds no item.
            if (OfferSetting.DJProfit > 0f)
            {
                CreateItem(OfferItemType.DJProfit, OfferSetting.DJProfit.ToString());
            }

            if (OfferSetting.LEDProfit > 0f)
            {
                CreateItem(OfferItemType.LEDProfit, OfferSetting.LEDProfit.ToString());
            }

            if (OfferSetting.TimeSkip > 0)
            {
                // TimeSkip is treated as seconds, so 3600 becomes a one-hour readable string.
                CreateItem(OfferItemType.TimeSkip, System.TimeSpan.FromSeconds(OfferSetting.TimeSkip).ToReadableString());
            }

            if (CashDrop > 0L)
            {
                CreateItem(OfferItemType.Coins, CashDrop.ToString(true));
            }

            if (CoinDrop > 0L)
            {
                CreateItem(OfferItemType.Cash, CoinDrop.ToString(true));
            }

            if (OfferSetting.Gems > 0)
            {
                CreateItem(OfferItemType.Gems, OfferSetting.Gems.ToString());
            }

            if (OfferSetting.Jars > 0)
            {
                CreateItem(OfferItemType.Jars, OfferSetting.Jars.ToString());
            }

            if (OfferSetting.GoldJars > 0)
            {
                CreateItem(OfferItemType.GoldJars, OfferSetting.GoldJars.ToString("n0"));
            }

            if (OfferSetting.GoldBars > 0)
            {
                CreateItem(OfferItemType.GoldBars, OfferSetting.GoldBars.ToString("n0"));
            }

            if (OfferSetting.WoodCrates > 0)
            {
                CreateItem(OfferItemType.WoodCrates, OfferSetting.WoodCrates.ToString());
            }

            if (OfferSetting.BronzeCrates > 0)
            {
                CreateItem(OfferItemType.BronzeCrates, OfferSetting.BronzeCrates.ToString());
            }

            if (OfferSetting.SilverCrates > 0)
            {
                CreateItem(OfferItemType.SilverCrates, OfferSetting.SilverCrates.ToString());
            }

            if (OfferSetting.GoldCrates > 0)
            {
                CreateItem(OfferItemType.GoldCrates, OfferSetting.GoldCrates.ToString());
            }

            // Strains is read without a null check, so the setting must supply an array, possibly
            // empty; each strain name becomes its own item.
            if (OfferSetting.Strains.Length > 0)
            {
                foreach (var item in OfferSetting.Strains)
                {
                    CreateItem(OfferItemType.Strain, item);
                }
            }

            var Price = IAPManager.GetPrice(OfferSetting);
            // The price comes from IAPManager for this setting and is shown in every TextPrice
            // label.
            TextPrice.SetLocalText(Price);

            // Subscribed on each enable and released on disable.
            OfferSetting.OfferState.TimeLeft
                .TakeUntilDisable(gameObject)
                .Subscribe(OnOfferTimeChanged)
                .AddTo(this);

            var HasDiscount = OfferSetting.Discount > 0;
            ContainerDiscount.SetActiveOptimized(HasDiscount);
            
            if (HasDiscount)
            {
                var IsoCode = IAPManager.GetPriceISOCode(OfferSetting);
                var ExactPrice = IAPManager.GetPriceDecimal(OfferSetting);
                // Divides the store price by Discount: 4.99 with Discount 0.5 is shown struck
                // through in red as "9.98" followed by the ISO code, and the tag below reads 50.
                ExactPrice /= System.Convert.ToDecimal(OfferSetting.Discount);

                TextDisountPrice.SetLocalText("<s color=#FF0000>" + ExactPrice.ToString("0.##") + " " + IsoCode);
                TextDiscountPercentage.SetLocalText(DiscountCaption, new Dictionary<string, string>()
                {
                    { "discount", (OfferSetting.Discount * 100f).ToString("n0") }
                });
            }

            // Selectors whose IconType equals the offer's BoostIconType are shown and all others
            // are hidden, so none shows if no selector matches.
            foreach (var item in IconReferences)
            {
                item.SetActiveOptimized(item.IconType == OfferSetting.BoostIconType);
            }
        }

        /// <summary>
        /// Update the timer depending on how long the offer is still valid.
        /// </summary>
        /// <param name="SecondsLeft"></param>
        protected void OnOfferTimeChanged(double SecondsLeft)
        {
            // At zero or below, the popup is asked to hide only while this object is active in the
            // hierarchy, so an inactive instance leaves the popup alone.
            if (SecondsLeft > 0)
            {
                TextTimeLeft.SetLocalText(System.TimeSpan.FromSeconds(SecondsLeft).ToReadableString());
            }
            else
            {
                if (gameObject.activeInHierarchy)
                {
                    ParentPopup.AutoHide();
                }
            }
        }

        /// <summary>
        /// Setup the item containter
        /// </summary>
        /// <param name="ItemType"></param>
        /// <param name="Caption"></param>
        protected void CreateItem(OfferItemType ItemType, string Caption)
        {
            // The setup callback runs on the pooled OfferItemUI with this call's type and caption.
            ItemProvider.CreateObject<OfferItemUI>((Item) =>
            {
                Item.Setup(ItemType, Caption);
            });
        }

        public void OnBuyClicked()
        {
            // Purchasing is delegated to the parent popup, with the setting that was passed to
            // Setup.
            ParentPopup.BuyOffer(OfferSetting);
        }

        [Inject]
        public void Construct(DiContainer diContainer,
            IAPManager iapManager)
        {
            DiContainer = diContainer;
            IAPManager = iapManager;
        }

        protected DiContainer DiContainer;
        protected IAPManager IAPManager;

        public SpecialOfferSetting OfferSetting { get; protected set; }
        public SpecialOfferPopup ParentPopup { get; protected set; }
    }
}
