/*
 * Builds a validation result for a Google Play purchase from a parsed receipt object and the raw
 * receipt JSON, taking the signature and order JSON from a nested payload. IsValid becomes true
 * only if every step completes. A null receipt object or any exception leaves it false, and fields
 * set before the failure stay in place. The result is marked as tracked on the server.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Security;

namespace MelleVel.IAP
{
    public class GoogleReceiptValidationResponse : IReceiptValidationResponse
    {
        public GoogleReceiptValidationResponse(IAPProduct Product, string Receipt, GooglePlayReceipt DecompiledReceipt)
        {
            //Catch invalid receipt data
            if (DecompiledReceipt == null)
            {
                // This check sits outside the try block, unlike the App Store response, but the
                // outcome is the same: nothing is set and IsValid stays false.
                return;
            }

            try
            {
                ReceiptObject = DecompiledReceipt;
                ProductID = ReceiptObject.productID;
                TransactionID = ReceiptObject.transactionID;
                // Keeps the part before the first "..", so "abc..3" gives "abc". An ID without
                // ".." is kept whole, and an empty one gives null.
                OriginalTransactionID = ReceiptObject.transactionID.Split(new string[] { ".." }, System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

                DefaultPriceUSD = Product.DefaultPrice;

                var ReceiptData = JsonConvert.DeserializeObject<Dictionary<string, object>>(Receipt);
                if (ReceiptData.ContainsKey("Payload"))
                {
                    //Get Payload object, and set signature and order JSON
                    var Payload = JsonConvert.DeserializeObject<Dictionary<string, object>>(ReceiptData["Payload"].ToString());
                    // Payload is itself a JSON string, so it is parsed a second time. A missing
                    // signature or json key throws here, and the catch leaves IsValid false.
                    Signature = Payload["signature"].ToString();
                    OrderJSON = Payload["json"].ToString();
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

        [JsonProperty("orderJSON")]
        public string OrderJSON { get; protected set; }

        [JsonProperty("signature")]
        public string Signature { get; protected set; }

        [JsonProperty("receiptObject")]
        public GooglePlayReceipt ReceiptObject { get; protected set; }
        
        [JsonIgnore]
        public bool IsTrackedOnServer => true;
    }
}
