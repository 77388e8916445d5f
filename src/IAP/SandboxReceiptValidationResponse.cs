/*
 * Produces a valid result for sandbox purchases, with transaction IDs generated on the device
 * instead of read from a receipt. Each product keeps one original ID and a counter in PlayerPrefs.
 * Repeated purchases therefore share an original transaction ID, while each one gets a new
 * transaction ID. The result is not tracked on the server.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine;

namespace MelleVel.IAP
{
    public class SandboxReceiptValidationResponse : IReceiptValidationResponse
    {
        public SandboxReceiptValidationResponse(IAPProduct Product)
        {
            //Set all 3 items
            ProductID = IAPManager.GetActiveID(Product);
            DefaultPriceUSD = Product.DefaultPrice;

            //Get next transaction ID in sequence
            var Response = GetNextTransactionID(ProductID);
            TransactionID = Response.TransactionID;
            OriginalTransactionID = Response.OriginalTransactionID;
            IsValid = true;
        }

        [JsonProperty("isValid")]
        public bool IsValid { get; set; }

        [JsonProperty("transactionID")]
        public string TransactionID { get; set; }

        [JsonProperty("originalTransactionID")]
        public string OriginalTransactionID { get; set; }

        [JsonProperty("productID")]
        public string ProductID { get; set; }

        [JsonProperty("price")]
        public double DefaultPriceUSD { get; set; }

        [JsonIgnore]
        public bool IsTrackedOnServer => false;

        struct TransactionResponse
        {
            public string TransactionID;
            public string OriginalTransactionID;
        }

        TransactionResponse GetNextTransactionID(string ProductID)
        {
            var SandboxTransactionKey = ProductID + "-OG-ID";
            // The first use for a product starts from a fresh GUID with counter 0. The GUID
            // contains no "..", so splitting gives exactly two parts.
            var OriginalTransactionIDWithIncrement = PlayerPrefs.GetString(SandboxTransactionKey, Guid.NewGuid().ToString() + "..0");

            var Values = OriginalTransactionIDWithIncrement.Split(new string[] { ".." }, System.StringSplitOptions.RemoveEmptyEntries);
            var OriginalTransactionID = Values.FirstOrDefault();
            // Adds one to the counter: a stored "g..0" yields "g..1", which is both saved and
            // returned, and the next call yields "g..2".
            var TransactionIDWithIncrement = OriginalTransactionID + ".." + (Convert.ToInt32(Values.LastOrDefault()) + 1).ToString();

            PlayerPrefs.SetString(SandboxTransactionKey, TransactionIDWithIncrement);

            return new TransactionResponse()
            {
                TransactionID = TransactionIDWithIncrement,
                OriginalTransactionID = OriginalTransactionID,
            };
        }



    }

}
