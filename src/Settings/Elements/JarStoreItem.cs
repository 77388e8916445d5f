/*
 * A jar store entry read from JSON that also gives the title, description, price and product type
 * of a store product. ID uses the "id" field when it is set and otherwise the Type enum name, so
 * entries of one type can share an ID unless they set one.
 */
using UnityEngine.Purchasing;
using Newtonsoft.Json;
using MelleVel.DataTypes;


namespace MelleVel.Settings.Elements {
    public class JarStoreItem {
        [JsonProperty ("type")]
        public JarStoreItemType Type { get; set; }

        [JsonProperty ("id")]
        protected string mID { get; set; }

        [JsonIgnore]
        public string ID {
            get {
                if (!string.IsNullOrEmpty (mID))
                    return mID;

                // For example, with no "id" an entry of some type Foo reports the ID "Foo".
                return Type.ToString ();
            }
        }

        [JsonProperty ("text")]
        public string Text { get; set; }

        [JsonProperty ("description")]
        public string Description { get; set; }

        [JsonProperty ("buttonCaption")]
        public string ButtonCaption { get; set; }

        [JsonProperty ("cost")]
        public Currency Cost { get; set; }

        [JsonProperty ("costLookup")]
        public string CostLookup { get; set; }

        [JsonProperty ("rewardCount")]
        public int RewardCount { get; set; }

        [JsonProperty ("openInstantly")]
        public bool OpenInstantly { get; set; }

        [JsonProperty ("toast")]
        public string Toast { get; set; }

        [JsonProperty ("maxedOutCaption")]
        public string MaxedOutCaption { get; set; }

        [JsonProperty ("googleID")]
        public string GoogleID { get; set; }

        [JsonProperty ("appleID")]
        public string AppleID { get; set; }

        public ProductType ProductType {
            // Every jar item is reported to Unity IAP as a consumable product.
            get { return ProductType.Consumable; }
        }

        public string DefaultTitle {
            get {
                return Text;
            }
        }

        public string DefaultDescription {
            get {
                return Description;
            }
        }

        public double DefaultPrice {
            get {
                // A null cost, as Currency.IsNull judges it, gives a price of 0 instead of
                // throwing.
                if (!Currency.IsNull (Cost))
                    return Cost.ToDouble ();

                return 0;
            }
        }
    }
}
