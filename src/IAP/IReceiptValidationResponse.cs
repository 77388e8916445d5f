/*
 * Outcome of validating a receipt: validity, transaction and product IDs, a USD price and a
 * server-tracking flag. It is passed to IAPProduct.OnPurchasedComplete.
 */
namespace MelleVel.IAP
{
    public interface IReceiptValidationResponse
    {
        bool IsValid { get; }
        string OriginalTransactionID { get; }
        string TransactionID { get; }
        string ProductID { get; }
        double DefaultPriceUSD { get; }
        bool IsTrackedOnServer { get; }
    }
}
