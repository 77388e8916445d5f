// Stand-in for Unity IAP (UnityEngine.Purchasing): the billing store here initialises with the
// products it is given (without store metadata) and answers every purchase unpaid (cancelled by
// the user), printing each answer. Only a test's own TestStore.Approve(productId) makes the next
// purchase of that product paid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum Result { True, False, Unsupported }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
    }

    // A store's catalogue entry (title, price, currency) for a product.
    public class ProductMetadata
    {
        public string localizedPriceString { get; } = string.Empty;
        public string localizedTitle { get; } = string.Empty;
        public string localizedDescription { get; } = string.Empty;
        public string isoCurrencyCode { get; } = string.Empty;
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        // The store here has no catalogue of its own, so a product has no metadata and the game
        // shows its own title, price and currency.
        public ProductMetadata metadata { get; }
        /// <summary>
        /// This is always true here, whereas Unity IAP sets it from whether the store actually
        /// offers the product.
        /// </summary>
        public bool availableToPurchase { get; } = true;
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        private readonly List<Product> mProducts;
        internal ProductCollection(List<Product> products) { mProducts = products; }
        public Product[] all { get { return mProducts.ToArray(); } }
        public Product WithID(string id) { return mProducts.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return mProducts.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule mInstance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return mInstance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();
        /// <summary>
        /// The module argument is ignored here, whereas Unity IAP uses it to choose and configure
        /// the stores.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        // Like the store, a product id is registered once; empty ids cannot be sold.
        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
        {
            foreach (var p in products)
                if (!string.IsNullOrEmpty(p.id) && Products.All(x => x.id != p.id)) Products.Add(p);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.Products.Select(d => new Product(d)).ToList();
            Sdks.Later.Run(1, () =>
            {
                if (products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else { var store = new TestStore(listener, products); listener.OnInitialized(store, store); }
            });
        }
    }

    /// The billing store stand-in. Approve is the only way a purchase gets paid.
    public class TestStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private static readonly HashSet<string> Approved = new HashSet<string>();
        private static int mOrders;
        private readonly IStoreListener mListener;

        public ProductCollection products { get; }

        internal TestStore(IStoreListener listener, List<Product> items) { mListener = listener; products = new ProductCollection(items); }

        /// For tests only: the next purchase of this product id is paid.
        public static void Approve(string productId) { Approved.Add(productId); }
        public static void Reset() { Approved.Clear(); }

        public void InitiatePurchase(Product product)
        {
            Sdks.Later.Run(1, () =>
            {
                if (product == null || products.WithID(product.definition.id) != product)
                    mListener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                else if (!Approved.Remove(product.definition.id))
                {
                    Debug.Log("[Purchasing] " + product.definition.id + ": unpaid");
                    mListener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                }
                else
                {
                    Debug.Log("[Purchasing] " + product.definition.id + ": paid");
                    product.transactionID = "GPA." + (++mOrders).ToString("D4") + "-" + Guid.NewGuid().ToString("N").Substring(0, 12);
                    product.receipt = Receipt(product);
                    // The value ProcessPurchase returns is ignored here, whereas in Unity IAP a
                    // Pending result keeps the transaction open until it is confirmed, and it is
                    // offered to ProcessPurchase again at the next initialisation.
                    mListener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            });
        }

        // Unity IAP's unified receipt with a Google Play payload (order JSON and signature).
        private static string Receipt(Product product)
        {
            var order = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "orderId", product.transactionID }, { "packageName", Application.identifier },
                { "productId", product.definition.storeSpecificId }, { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", 0 }, { "purchaseToken", Guid.NewGuid().ToString("N") }
            });
            // The signature is always empty here, unlike a real Google Play receipt, so it cannot
            // pass any signature validation.
            var payload = JsonConvert.SerializeObject(new Dictionary<string, string> { { "json", order }, { "signature", string.Empty } });
            return JsonConvert.SerializeObject(new Dictionary<string, string> { { "Store", "GooglePlay" }, { "TransactionID", product.transactionID }, { "Payload", payload } });
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default; }

        // Nothing to restore: no purchase here outlives the session.
        public void RestoreTransactions(Action<bool> callback) { Sdks.Later.Run(1, () => callback?.Invoke(true)); }
    }

    public class SubscriptionInfo
    {
        private readonly bool mSubscribed;
        internal SubscriptionInfo(bool subscribed) { mSubscribed = subscribed; }
        public Result isSubscribed() { return mSubscribed ? Result.True : Result.False; }
        public Result isFreeTrial() { return Result.False; }
    }

    public class SubscriptionManager
    {
        private readonly Product mProduct;
        /// <summary>
        /// introPriceJson is ignored here.
        /// </summary>
        public SubscriptionManager(Product product, string introPriceJson) { mProduct = product; }

        // A paid subscription stays active for the session; the store here sells no trials.
        public SubscriptionInfo getSubscriptionInfo()
        {
            // Unity IAP reads the receipt, throws when it is missing and checks expiry dates. Here
            // a missing receipt or a product that is not a subscription just gives a
            // not-subscribed answer, and no expiry is ever checked.
            return new SubscriptionInfo(mProduct.hasReceipt && mProduct.definition.type == ProductType.Subscription);
        }
    }
}
