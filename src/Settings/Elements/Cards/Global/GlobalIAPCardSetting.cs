/*
 * Describes a consumable in-app gem pack loaded from JSON settings and grants its reward once a
 * purchase completes. The JSON fields supply the text, gem count, store IDs, price and display
 * flags. The IAPProduct members derive the title, description, price string and icon from those
 * fields. Zenject injects the sale, stage, sound and IAP managers through Construct, and they must
 * be in place before LocalizedDescription is read or OnPurchasedComplete runs. On completion the
 * gems are granted and an active first-purchase sale is told. Only when the active scene is a
 * GameScene is a toast shown and the card menu refreshed.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

using MelleVel.IAP;
using MelleVel.State;
using MelleVel.DataTypes;
using MelleVel.Localization;

using MelleVel.Assets;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Plot;
using MelleVel.Settings.Elements.Cards.Base;



using MelleVel.Sound;
using MelleVel.Scenes;
using MelleVel.Scenes.Base;
using MelleVel.Scenes.Game;
using MelleVel.SpecialOffers;

using Zenject;
using Newtonsoft.Json;
using DG.Tweening;

namespace MelleVel.Settings.Elements.Cards.Global
{
    public class GlobalIAPCardSetting : BaseCardSetting, IAPProduct
    {

        /// <summary>
        /// Injected collaborators are NonSerialized and JsonIgnore, so Unity doesn't save them and
        /// the settings JSON neither fills nor writes them; they stay null until Construct runs.
        /// </summary>
        [System.NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        protected Sale2xFirstPurchaseManager Sale2xFirstPurchaseManager;

        [System.NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        protected StageManager StageManager;

        [System.NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        protected SoundManager SoundManager;

        [System.NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        protected IAPManager IAPManager;


        public GlobalIAPCardSetting()
        {
        }

        /// <summary>
        /// Every IAP gem card reports the Global card type and the IAP currency, whatever its JSON
        /// holds.
        /// </summary>
        public override CardTypes CardType
        {
            get
            {
                return Cards.Base.CardTypes.Global;
            }
        }

        public override CurrencyTypes CurrencyType
        {
            get{ return CurrencyTypes.IAP; }
        }



        #region IAPProduct Methods

        [Newtonsoft.Json.JsonProperty("text")]
        public string Text { get; set; }

        [Newtonsoft.Json.JsonProperty("gems")]
        public int Gems { get; set; }

        /// <summary>
        /// The JSON key is IAPPrice; DefaultPriceString formats this number for display.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("IAPPrice")]
        public double DefaultPrice { get; set; }

        [Newtonsoft.Json.JsonProperty("iconKey")]
        public string IconKey { get; set; }

        [Newtonsoft.Json.JsonProperty("isOnSale")]
        public bool IsOnSale{ get; set; }

        [Newtonsoft.Json.JsonProperty("isBestValue")]
        public bool IsBestValue{ get; set; }

        [Newtonsoft.Json.JsonProperty("isBestOffer")]
        public bool IsBestOffer{ get; set; }

        [Newtonsoft.Json.JsonProperty("isMostPopular")]
        public bool IsMostPopular{ get; set; }

        [Newtonsoft.Json.JsonProperty("googleID")]
        public string GoogleID{ get; set; }

        [Newtonsoft.Json.JsonProperty("appleID")]
        public string AppleID { get; set; }

        [Newtonsoft.Json.JsonProperty("discountOffer")]
        public string DiscountOffer{ get; set; }

        [Newtonsoft.Json.JsonProperty("showOnGeneralTab")]
        public bool ShowOnGeneralTab{ get; set; }

        [Newtonsoft.Json.JsonProperty("generalTabChances")]
        public int GeneralTabChances{ get; set; }

        [Newtonsoft.Json.JsonProperty("appOnBoardSupported")]
        public bool AppOnBoardSupported { get; set; }

        #endregion



        #region IAPProduct Implementation

        [Newtonsoft.Json.JsonIgnore]
        public override Sprite IconSprite {
            get {
                // The sprite is looked up by IconKey through the AssetResources singleton.
                return AssetResources.Instance.GetGemIcon( IconKey );
            }
        }


        [Newtonsoft.Json.JsonIgnore]
        public ProductType ProductType { get { return UnityEngine.Purchasing.ProductType.Consumable; } }

        [Newtonsoft.Json.JsonIgnore]
        public string DefaultDescription
        {
            get { return Text; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string DefaultTitle
        {
            get { return Text; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string DefaultPriceString
        {
            get {
                // Formats with two decimals and the current culture's group separator, so 4.99
                // gives "$4.99" and 1234.5 gives "$1,234.50" under en-US; the dollar sign is
                // fixed.
                return "$" + DefaultPrice.ToString("n2");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string UniqueID
        {
            get {
                return string.Empty;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override LocalizedTextParameters LocalizedDescription {
            get {
                // Delegates to the injected IAPManager, so reading this before Construct has run
                // throws a NullReferenceException.
                return IAPManager.GetDescription (this);
            }
        }


        #endregion

        /// <summary>
        /// Both parameters are optional and not read here. The steps run in order: purchase sound,
        /// gem grant, sale notification, then scene UI.
        /// </summary>
        public void OnPurchasedComplete( object State = null, IReceiptValidationResponse Info = null )
        {
            SoundManager.TriggerEvent("OnIAPCardPurchased");

            // Give player Gems
            PlayerStateManager.AddGems (Gems, true, true);

            if ( Sale2xFirstPurchaseManager.IsSaleActive ) {
                Sale2xFirstPurchaseManager.OnIAPPurchased( this );
            }

            // Outside a GameScene the property below is null and the UI updates are skipped, but
            // the gems above have already been granted.
            if ( GameScene != null ) {
                GameScene.ShowLevelUpToast(this.IconSprite, this.LocalizedDescription);
                GameScene.ControllerSettings.MenuManager.IAPUpgradeDirty = true;
                GameScene.ControllerSettings.MenuManager.RefreshCards();
            }

        }

        public void OnPurchasedFailed( PurchaseFailureReason FailureReason )
        {
        }


        #region Private Methods



        [Newtonsoft.Json.JsonIgnore]
        protected GameScene GameScene
        {
            // Returns the active scene as a GameScene, or null when another kind of scene, or
            // none, is active.
            get {
                if ( StageManager.ActiveScene is GameScene ) {
                    return StageManager.ActiveScene as GameScene;
                }
                return null;
            }
        }

        #endregion





        #region DI

        /// <summary>
        /// Zenject method injection that fills the four manager fields; the purchase and
        /// description paths all depend on them.
        /// </summary>
        [Inject]
        protected void Construct(
            Sale2xFirstPurchaseManager sale2xFirstPurchaseManager,
            StageManager stageManager,
            SoundManager soundManager,
            IAPManager iAPManager
        )
        {
            Sale2xFirstPurchaseManager = sale2xFirstPurchaseManager;
            StageManager = stageManager;
            SoundManager = soundManager;
            IAPManager = iAPManager;
        }

        #endregion



    }
}
