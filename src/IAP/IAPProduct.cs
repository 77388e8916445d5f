using UnityEngine.Purchasing;

namespace MelleVel.IAP
{
    /// <summary>
    /// Represents all IAP items that are collected and sold.
    /// This is a generic interface, and the ID's involved should either be set in a coded, or pre-set in the game configuration.
    /// </summary>
    public interface IAPProduct
    {
        ProductType ProductType { get; }
        /// <summary>
        /// GoogleID and AppleID are store-specific product IDs, and UniqueID is a separate
        /// identifier from both.
        /// </summary>
        string GoogleID { get; }
        string AppleID { get; }
        string DefaultDescription { get; }
        string DefaultTitle { get; }
        double DefaultPrice { get; }
        string DefaultPriceString { get; }
        string UniqueID { get; }

        /// <summary>
        /// Success and failure arrive on separate methods, and only success carries the state
        /// object and validation response.
        /// </summary>
        void OnPurchasedComplete(object State, IReceiptValidationResponse PurchaseInfo);
        void OnPurchasedFailed(PurchaseFailureReason FailureReason);
    }
}
