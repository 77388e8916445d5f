/*
 * Builds a validation result for an App Store purchase from a parsed receipt object and the raw
 * receipt JSON. IsValid becomes true only when every step runs without throwing. A null receipt
 * object or any exception leaves it false, though fields set before the failure keep their values.
 * The result is marked as tracked on the server.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.Purchasing.Security;

namespace MelleVel.IAP
{
    public class AppleReceiptValidationResponse : IReceiptValidationResponse
    {
        public AppleReceiptValidationResponse(IAPProduct Product, string Receipt, AppleInAppPurchaseReceipt DecompiledReceipt)
        {
            try
            {
                //Catch invalid receipt data
                if (DecompiledReceipt == null)
                {
                    // Returns before any field is set, so every property keeps its default and
                    // IsValid stays false.
                    return;
                }

                ReceiptObject = DecompiledReceipt;
                ProductID = ReceiptObject.productID;
                TransactionID = ReceiptObject.transactionID;
                OriginalTransactionID = ReceiptObject.originalTransactionIdentifier;

                DefaultPriceUSD = Product.DefaultPrice;

                var ReceiptData = JsonConvert.DeserializeObject<Dictionary<string, object>>(Receipt);

                // A missing Payload key is not a failure; ReceiptBase64 just stays null.
                if (ReceiptData.ContainsKey("Payload"))
                {
                    ReceiptBase64 = ReceiptData["Payload"].ToString();
                }

                IsValid = true;
            }
            catch
            {

            }
        }

        [JsonProperty("isValid")]
        public bool IsValid { get; protected set; }

        [JsonProperty("transactionID")]
        public string TransactionID { get; protected set; }

        [JsonProperty("originalTransactionID")]
        public string OriginalTransactionID { get; protected set; }

        [JsonProperty("productID")]
        public string ProductID { get; protected set; }

        [JsonProperty("price")]
        public double DefaultPriceUSD { get; protected set; }

        [JsonProperty("receiptBase64")]
        public string ReceiptBase64 { get; protected set; }

        [JsonProperty("receiptObject")]
        public AppleInAppPurchaseReceipt ReceiptObject { get; protected set; }

        [JsonIgnore]
        public bool IsTrackedOnServer => true;
    }
}
