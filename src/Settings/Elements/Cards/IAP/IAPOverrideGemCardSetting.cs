/*
 * Sells an existing gem card of one grow location as a consumable store product and hands that
 * card to the location's state once the purchase completes. JSON supplies the location name, store
 * IDs, price and a card ID. The card ID is matched against the Title of the location's gem card
 * settings to find the card whose icon and text this product shows. GameSettingsManager is
 * field-injected and must be set before any location or card lookup.
 */
using UnityEngine;
using UnityEngine.Purchasing;

using MelleVel.DataTypes;
using MelleVel.IAP;
using MelleVel.State;

using MelleVel.Assets;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.Localization;

using Newtonsoft.Json;
using Zenject;

using System.Linq;

namespace MelleVel.Settings.Elements.Cards.IAP {


    public class IAPOverrideGemCardSetting : BaseCardSetting, IAPProduct
    {

        /// <summary>
        /// Cache for the card that CardSetting resolves; it is filled on the first lookup that
        /// finds a match.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        protected GlobalGemCardSetting mCardSetting;

        [System.NonSerialized]
        [Inject]
        [Newtonsoft.Json.JsonIgnore]
        protected GameSettingsManager GameSettingsManager;


        public IAPOverrideGemCardSetting()
        {
        }


        [Newtonsoft.Json.JsonIgnore]
        public override CardTypes CardType {
            get{ return CardTypes.Global; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override CurrencyTypes CurrencyType {
            get{ return CurrencyTypes.IAP; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ProductType ProductType {
            get { return ProductType.Consumable; }
        }

        [Newtonsoft.Json.JsonProperty("location")]
        public string Location { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public GrowLocationState LocationState
        {
            get {
                // Fetched from the player state on every access, so it reflects the named
                // location's current state.
                return PlayerStateManager.GetLocationState(Location);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public LocationGameSettings LocationSetting
        {
            get {
                return GameSettingsManager.GetLocationSetting(Location);
            }
        }

        [Newtonsoft.Json.JsonProperty("googleID")]
        public string GoogleID { get; set; }

        [Newtonsoft.Json.JsonProperty("appleID")]
        public string AppleID { get; set; }

        [Newtonsoft.Json.JsonProperty("price")]
        public double DefaultPrice { get; set; }

        [Newtonsoft.Json.JsonProperty("cardID")]
        public string CardID { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public GlobalGemCardSetting CardSetting {
            get {
                // Finds the first card in the location's GemCardSettingCollection whose Title
                // equals CardID and caches it. When none matches, the null result isn't cached and
                // the search runs again next time; IconSprite, DefaultDescription and DefaultTitle
                // then throw on that null.
                return (mCardSetting !=null) ? 
                    mCardSetting : 
                    mCardSetting = GameSettingsManager.GetLocationSetting(Location).GemCardSettingCollection.Where(x => x.Title == CardID ).FirstOrDefault();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string UniqueID {
            // The card ID also serves as the product's unique ID.
            get{ return this.CardID; }
        }



        [Newtonsoft.Json.JsonIgnore]
        public override Sprite IconSprite {
            get { 
                return CardSetting.IconSprite; 
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string DefaultDescription {
            get { 
                return CardSetting.Text;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string DefaultPriceString {
            get { 
                return "$" + DefaultPrice.ToString("n2");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string DefaultTitle
        {
            get{ return CardSetting.Text; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override LocalizedTextParameters LocalizedDescription {
            get {
                // The plain card text is converted implicitly to LocalizedTextParameters.
                return DefaultDescription;
            }
        }


        /// <summary>
        /// Adds the resolved gem card to the location state. If the caller passed a CardComponent
        /// as State, that component is then told the card was added; any other State value is
        /// ignored.
        /// </summary>
        public void OnPurchasedComplete( object State, IReceiptValidationResponse Info )
        {
            LocationState.AddGemCard(CardSetting);
            if (State != null && State is MelleVel.Scenes.Game.Menu.CardComponent)
            {
               
                ((MelleVel.Scenes.Game.Menu.CardComponent)State).OnCardAdded();
            }
        }

        public void OnPurchasedFailed( PurchaseFailureReason FailureReason )
        {
        }
    }
}
