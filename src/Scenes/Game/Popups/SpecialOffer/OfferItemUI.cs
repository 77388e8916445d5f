/*
 * Sets up one item row of a special offer from its type and caption. Exactly the icon group
 * matching the type is enabled, and a normal or special background is chosen from a fixed list of
 * types. For strain items the caption is a business key: its name is looked up in the current
 * location's settings and shown, and its icon is loaded into ImageStrainIcon. The injected
 * settings, assets and container are used only on that strain path.
 */
using MelleVel.Assets;
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.SpecialOffer
{
    public class OfferItemUI : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Every visual is an array, so several objects, such as variants of one icon, toggle
        /// together through SetActiveOptimized.
        /// </summary>
        public GameObject[] ImageNormal;
        public GameObject[] ImageSpecial;
        public GameObject[] DJProfitIcon;
        public GameObject[] LEDProfitIcon;
        public GameObject[] TimeSkipIcon;
        public GameObject[] CoinsIcon;
        public GameObject[] CashIcon;
        public GameObject[] GemsIcon;
        public GameObject[] JarsIcon;
        public GameObject[] GoldJarsIcon;
        public GameObject[] GoldBarsIcon;
        public GameObject[] WoodCratesIcon;
        public GameObject[] BronzeCratesIcon;
        public GameObject[] SilverCratesIcon;
        public GameObject[] GoldCratesIcon;
        public GameObject[] StrainsIcon;
        public Image ImageStrainIcon;

        public TextMeshProUGUI[] Text;

        protected GameSettingsManager GameSettingsManager;
        protected AssetResources AssetResources;
        protected DiContainer DiContainer;

        #endregion Fields

        #region Methods

        public void Setup(OfferItemType ItemType, string Caption)
        {
            // Icons
            this.DJProfitIcon.SetActiveOptimized(ItemType == OfferItemType.DJProfit);
            this.LEDProfitIcon.SetActiveOptimized(ItemType == OfferItemType.LEDProfit);
            this.TimeSkipIcon.SetActiveOptimized(ItemType == OfferItemType.TimeSkip);
            this.CoinsIcon.SetActiveOptimized(ItemType == OfferItemType.Coins);
            this.CashIcon.SetActiveOptimized(ItemType == OfferItemType.Cash);
            this.GemsIcon.SetActiveOptimized(ItemType == OfferItemType.Gems);
            this.JarsIcon.SetActiveOptimized(ItemType == OfferItemType.Jars);
            this.GoldJarsIcon.SetActiveOptimized(ItemType == OfferItemType.GoldJars);
            this.GoldBarsIcon.SetActiveOptimized(ItemType == OfferItemType.GoldBars);
            this.WoodCratesIcon.SetActiveOptimized(ItemType == OfferItemType.WoodCrates);
            this.BronzeCratesIcon.SetActiveOptimized(ItemType == OfferItemType.BronzeCrates);
            this.SilverCratesIcon.SetActiveOptimized(ItemType == OfferItemType.SilverCrates);
            this.GoldCratesIcon.SetActiveOptimized(ItemType == OfferItemType.GoldCrates);
            // No group matches JarsNoIcon, so for that type every icon group stays off.
            this.StrainsIcon.SetActiveOptimized(ItemType == OfferItemType.Strain);

            // BG
            var IsSpecial = 
                ItemType == OfferItemType.Gems
                || ItemType == OfferItemType.GoldBars
                || ItemType == OfferItemType.GoldJars
                || ItemType == OfferItemType.JarsNoIcon
                || ItemType == OfferItemType.LEDProfit
                || ItemType == OfferItemType.WoodCrates
                || ItemType == OfferItemType.BronzeCrates
                || ItemType == OfferItemType.SilverCrates
                || ItemType == OfferItemType.GoldCrates
                || ItemType == OfferItemType.Strain;

            // Special types (gems, gold bars and jars, JarsNoIcon, LED profit, crates and strains)
            // get the special background; Coins, Cash, DJProfit, Jars and TimeSkip get the normal
            // one.
            this.ImageNormal.SetActiveOptimized(!IsSpecial);
            this.ImageSpecial.SetActiveOptimized(IsSpecial);

            // For strains, Caption is treated as a key into the current location's Businesses
            // rather than as display text.
            if (ItemType == OfferItemType.Strain)
            {
                var LocationSettings = this.GameSettingsManager.CurrentLocationSettings;
                var oBusinessSetting = LocationSettings.Businesses.GetByKey(Caption);

                this.Text.SetLocalText(oBusinessSetting.Name);

                // Builds a StrainIcon helper with the container and asset resources, then loads
                // the business's icon into ImageStrainIcon.
                StrainIcon.Create(this.DiContainer, this.AssetResources, this.ImageStrainIcon)
                    .LoadIcon(oBusinessSetting);
            }
            else
            {
                // Every other type shows the caption exactly as passed.
                this.Text.SetLocalText(Caption);
            }
        }

        #endregion Methods

        #region Zenject

        [Inject]
        public void Construct(GameSettingsManager GameSettingsManager, AssetResources AssetResources, DiContainer DiContainer)
        {
            this.GameSettingsManager = GameSettingsManager;
            this.AssetResources = AssetResources;
            this.DiContainer = DiContainer;
        }

        #endregion Zenject
    }
}
