using MelleVel.IAP;
using MelleVel.Persisting.Base;
using MelleVel.State;
using Zenject;

namespace MelleVel.Persisting
{
    /// <summary>
    /// Hands install-attribution events and purchases on to Tenjin. Nothing is sent until the
    /// player has accepted the terms (or the terms are disabled): the SDK connects on consent, and
    /// events before that are dropped rather than held.
    /// </summary>
    public class AttributionManager : BasePersistingSubManager
    {
        protected const string ApiKey = "YOUR_TENJIN_API_KEY";

        protected PlayerStateManager PlayerStateManager;

        public bool IsConnected { get; protected set; }

        protected Tenjin Instance
        {
            get { return Tenjin.getInstance(ApiKey); }
        }

        /// <summary>
        /// Consent is read once the settings are in, since they can switch the terms off.
        /// </summary>
        public override void OnGameSettingsLoaded()
        {
            RefreshConsent();
        }

        public override void OnGameStateLoaded()
        {
            RefreshConsent();
        }

        /// <summary>
        /// Connects once the terms are accepted; acceptance cannot be taken back, so there is no
        /// disconnect.
        /// </summary>
        public void RefreshConsent()
        {
            if (IsConnected || !PlayerStateManager.TermsAccepted)
                return;

            Instance.Connect();
            IsConnected = true;
        }

        public void SendEvent(string EventName)
        {
            if (!IsConnected)
                return;

            Instance.SendEvent(EventName);
        }

        public void SendEvent(string EventName, int Value)
        {
            if (!IsConnected)
                return;

            Instance.SendEvent(EventName, Value.ToString());
        }

        /// <summary>
        /// One unit at the product's USD price, with the store's receipt: the order JSON and its
        /// signature from Google Play, the base64 receipt and transaction from Apple.
        /// </summary>
        public void CompletedPurchase(IReceiptValidationResponse PurchaseInfo)
        {
            if (!IsConnected || PurchaseInfo == null || !PurchaseInfo.IsValid)
                return;

            var Google = PurchaseInfo as GoogleReceiptValidationResponse;
            var Apple = PurchaseInfo as AppleReceiptValidationResponse;

            if (Google != null)
                Instance.Transaction(Google.ProductID, "USD", 1, Google.DefaultPriceUSD, null, Google.OrderJSON, Google.Signature);
            else if (Apple != null)
                Instance.Transaction(Apple.ProductID, "USD", 1, Apple.DefaultPriceUSD, Apple.TransactionID, Apple.ReceiptBase64, null);
            else
                Instance.Transaction(PurchaseInfo.ProductID, "USD", 1, PurchaseInfo.DefaultPriceUSD, PurchaseInfo.TransactionID, null, null);
        }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager)
        {
            this.PlayerStateManager = playerStateManager;
        }
    }
}
