// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): reads the
// unified receipt, accepts Google Play receipts for this app's package and throws
// IAPSecurityException for anything it cannot read. No signature check: the tangle keys here
// are empty.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; }
        public string transactionID { get; }
        public string packageName { get; }
        public string purchaseToken { get; }
        public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken)
        {
            this.productID = productID; this.transactionID = transactionID; this.packageName = packageName; this.purchaseToken = purchaseToken;
        }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; set; }
        public string transactionID { get; set; }
        public string originalTransactionIdentifier { get; set; }
    }

    public class AppleTangle { public static byte[] Data() { return new byte[0]; } }
    public class GooglePlayTangle { public static byte[] Data() { return new byte[0]; } }

    public class CrossPlatformValidator
    {
        private readonly string mBundleId;
        /// <summary>
        /// The key and certificate arguments are ignored, so even non-empty keys would not bring in
        /// the signature check that Unity IAP's validator performs.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { mBundleId = appBundleId; }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject receipt, order;
            try
            {
                receipt = JObject.Parse(unityIAPReceipt);
                // Apple App Store receipts are refused here, while Unity IAP's validator accepts
                // and parses them.
                if ((string)receipt["Store"] != "GooglePlay") throw new IAPSecurityException("Unsupported store: " + receipt["Store"]);
                order = JObject.Parse((string)JObject.Parse((string)receipt["Payload"])["json"]);
            }
            catch (IAPSecurityException) { throw; }
            catch (Exception) { throw new IAPSecurityException("Invalid receipt"); }
            var receiptPackage = (string)order["packageName"];
            if (!string.Equals(receiptPackage, mBundleId)) throw new IAPSecurityException("Invalid bundle id: " + receiptPackage);
            return new IPurchaseReceipt[] { new GooglePlayReceipt((string)order["productId"], (string)order["orderId"], receiptPackage, (string)order["purchaseToken"]) };
        }
    }
}
