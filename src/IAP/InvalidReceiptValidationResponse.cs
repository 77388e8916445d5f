/*
 * Fallback result for a purchase that could not be validated. It carries only the product's active
 * ID and default price, has no transaction IDs and is not tracked on the server.
 */
using Newtonsoft.Json;
using UnityEngine.Purchasing.Security;

namespace MelleVel.IAP
{
    public class InvalidReceiptValidationResponse : IReceiptValidationResponse
    {
        public InvalidReceiptValidationResponse(IAPProduct Product)
        {
            ProductID = IAPManager.GetActiveID(Product);
            DefaultPriceUSD = Product.DefaultPrice;
        }

        [JsonIgnore]
        public bool IsValid { get; set; }
        [JsonIgnore]
        public string OriginalTransactionID => null;
        [JsonIgnore]
        public string TransactionID => null;

        public string ProductID { get; set; }
        public double DefaultPriceUSD { get; set; }

        [JsonIgnore]
        public bool IsTrackedOnServer => false;
    }
}
