/*
 * Connects the game's purchasable settings to Unity Purchasing. Once game settings load,
 * IAPProduct entries from several setting collections are registered in ProductSettings. The store
 * is started only after player state has also loaded, so whichever of the two loads last triggers
 * initialization. Store callbacks then set the static controller, validate receipts and pass
 * results to each product's own handlers. Caller state given to BuyProductID is kept in
 * ProductStates under the product's active ID and handed back when the purchase completes.
 * RefreshSubscriptions syncs subscription states from store receipts after initialization, state
 * load, each purchase and each resume.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Purchasing;
using MelleVel.Scenes;
using MelleVel.State;
using MelleVel.Persisting;
using MelleVel.Persisting.Base;
using MelleVel.Scenes.Game;
using MelleVel.DestinationEvent;
using MelleVel.SpecialOffers;
using MelleVel.Localization;
using MelleVel.Utils;
using MelleVel.Settings;
using MelleVel.Dependency;

using MelleVel.Subscription.States;
using MelleVel.Settings.Elements.Cards.Subscription;
using MelleVel.Settings.Elements.Cards.IAP;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Settings.Elements;

using MelleVel.Server;
using MelleVel.Server.Endpoints.Player;
using MelleVel.Server.Endpoints.Player.Response;

namespace MelleVel.IAP {
    public class IAPManager : BasePersistingSubManager, IStoreListener {

        public override int EventExecutionOrder {
            get {
                return 11;
            }
        }

        /// <summary>
        /// Static, so once OnInitialized sets it, the controller and IsInitialized are shared by
        /// every IAPManager instance.
        /// </summary>
        private static IStoreController m_StoreController; // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        /// <summary>
        /// Both fields are only assigned in OnInitialized, so this stays false until the
        /// asynchronous store initialization has succeeded.
        /// </summary>
        public bool IsInitialized { get { return (m_StoreController != null ) && (m_StoreExtensionProvider != null); }}

        /// <summary>
        /// Null until the settings manager has a loaded Setting.
        /// </summary>
        public Dictionary<string, LocationGameSettings> LocationSettings {
            get {
                if (GameSettingManager != null && !ReferenceEquals (GameSettingManager.Setting, null)) {
                    return GameSettingManager.Setting.LocationSettings;
                }

                return null;
            }
        }

        protected IAPProductCollection mProductSettings;
        /// <summary>
        /// Created lazily through DependencyManager, so it must not be read before Construct has
        /// injected that manager.
        /// </summary>
        public IAPProductCollection ProductSettings {
            get {
                if (ReferenceEquals(mProductSettings, null)) {
                    mProductSettings = DependencyManager.Create<IAPProductCollection> ();
                }
                return mProductSettings;
            }
        }

        protected Dictionary<string, object> mProductStates;
        /// <summary>
        /// Maps an active product ID to the caller state from BuyProductID. A newer purchase of the
        /// same ID overwrites the entry, and entries are never removed here.
        /// </summary>
        protected Dictionary<string, object> ProductStates {
            get {
                if (ReferenceEquals (mProductStates, null)) {
                    mProductStates = new Dictionary<string, object> ();
                }
                return mProductStates;
            }
        }

        /// <summary>
        /// Registers products from the top-level IAP cards and from each location's special offers,
        /// IAP cards and subscriptions, plus albums, boulders and destination event time
        /// extensions. LINQ Cast throws if an element is not an IAPProduct. InitializePurchasing
        /// returns early if player state is not loaded yet; OnGameStateLoaded then retries.
        /// </summary>
        public override void OnGameSettingsLoaded() {
            ProductSettings.Register (GameSettingManager.Setting.IAPCardSettingCollection.Cast<IAPProduct> ());
			ProductSettings.Register (GameSettingManager.Setting.LocationSettings.SelectMany ((x) => {
				return x.Value.SpecialOffers;
            }).Cast<IAPProduct> ());
			ProductSettings.Register (GameSettingManager.Setting.LocationSettings.SelectMany ((e) => {
				return e.Value.IAPCardSettingCollection;
			}).Cast<IAPProduct> ());
            ProductSettings.Register( GameSettingManager.Setting.AlbumSettings.Cast<IAPProduct>() );
            ProductSettings.Register( GameSettingManager.Setting.BoulderSettings.Cast<IAPProduct>() );
            ProductSettings.Register( GameSettingManager.Setting.DestinationEvents.SelectMany((x) => {
                return x.TimeExtensions;
            }).Cast<IAPProduct>() );
			ProductSettings.Register (GameSettingManager.Setting.LocationSettings.SelectMany ((x) => {
				return x.Value.SubscriptionSettings;
			}).Cast<IAPProduct> ());
            InitializePurchasing();
        }

        /// <summary>
        /// RefreshSubscriptions does nothing until the store is initialized; OnInitialized repeats
        /// it once that happens.
        /// </summary>
        public override void OnGameStateLoaded() {
            InitializePurchasing();

            RefreshSubscriptions();
        }

        /// <summary>
        /// Skips when player state is not loaded, when the store is already initialized, or when no
        /// products are registered. UnityPurchasing.Initialize reports back asynchronously through
        /// OnInitialized or OnInitializeFailed, so repeated calls before that callback will start
        /// initialization again.
        /// </summary>
        public void InitializePurchasing() {
            if (!PlayerStateManager.IsStateLoaded) {
                return;
            }

            if (IsInitialized) {
                return;
            }

            // Each store product definition uses the active ID from GetActiveID, which is also the
            // key later used to match receipts and subscriptions.
            var builder = new List<ProductDefinition>( from x in ProductSettings select new ProductDefinition (GetActiveID(x), x.ProductType) ).ToList();

            if (builder.Count == 0) {
                return;
            }

            // Begin to configure our connection to Purchasing
            StandardPurchasingModule module = StandardPurchasingModule.Instance();
            var config = ConfigurationBuilder.Instance (module);
            config.AddProducts (builder);

            UnityPurchasing.Initialize (this, config);
        }
			
        /// <summary>
        /// The coroutine only starts when PromptIfOffline returns false.
        /// </summary>
        public void BuyProductID(IAPProduct Product, object State = null) {
            if (!PlayerStateManager.PromptIfOffline ()) {
                StartCoroutine (BuyProductIDAsync (Product, State));
            }
        }

        /// <summary>
        /// If the store is not ready, this starts initialization and waits one frame, then checks
        /// again. Because the store answers asynchronously, it may still be uninitialized; in that
        /// case only a GameScene shows the must-be-online popup.
        /// </summary>
        protected IEnumerator BuyProductIDAsync(IAPProduct ProductSetting, object State) {
            //Wait for IAP to be ready!
            if (!IsInitialized) {
                InitializePurchasing ();
                yield return new WaitForEndOfFrame ();
            }

            if (IsInitialized) {
                //Set state for purchase complete
                var ActiveProductID = GetActiveID(ProductSetting);
                // State is stored before InitiatePurchase so that ProcessPurchaseInternal can find
                // it under the same active ID. It remains stored even if the product turns out to
                // be unavailable.
                ProductStates [ActiveProductID] = State;

                //Attempt to start a purchase.
                Product product = m_StoreController.products.WithID ( ActiveProductID );
                if (!ReferenceEquals (product, null) && product.availableToPurchase) {
                    ProductSettings.PurchaseInitiated (ProductSetting);
                    // The pause reason is set before the store UI opens.
                    PlayerStateManager.LastPausedReason = PlayerStatePauseReason.IAP;
                    m_StoreController.InitiatePurchase (product);
                }
            }
            else {
                if (StageManager.ActiveScene is GameScene) {
                    GameScene g = (GameScene)StageManager.ActiveScene;
                    g.ControllerSettings.PopupManager.ShowMustBeOnline ();
                }
            }
        }

        /// <summary>
        /// Only the iPhone and macOS players run a restore; on every other platform this does
        /// nothing after initialization.
        /// </summary>
        public void RestorePurchases() {
            //The IAP system may not be loaded if the user is in the iCloud offer screen.
            if (!IsInitialized) {
                InitializePurchasing ();
            }

            // If the system isnt initialized, then we have no chance.
            if (!IsInitialized) {
                return;
            }
            
            // If run on an iOS device
            if ((Application.platform == RuntimePlatform.IPhonePlayer) || (Application.platform == RuntimePlatform.OSXPlayer)) {
                IAppleExtensions appleExtensions = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();

                // Call RestoreTransactions and set a single delegate for all transactions
                appleExtensions.RestoreTransactions((bool result) => {
                    // The toast is shown only when the restore reports success and the active
                    // scene is a GameScene.
                    if ((result) && (StageManager.ActiveScene is GameScene )) {
                        ( (StageManager.ActiveScene as GameScene) ).ShowLevelUpToast (null, (LocalizedTextParameters)"Purchases Restored!");
                    }
                });
            }
        }

        /// <summary>
        /// Store callback. It records the controller and extensions, which makes IsInitialized
        /// true, then syncs subscription states.
        /// </summary>
        public void OnInitialized( IStoreController controller, IExtensionProvider extensions ) {
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;

            RefreshSubscriptions();
        }

        /// <summary>
        /// Failure is ignored. IsInitialized stays false, so the next InitializePurchasing call
        /// starts initialization again.
        /// </summary>
        public void OnInitializeFailed( InitializationFailureReason error ) {
        }

        /// <summary>
        /// Looks the product up by its store-specific ID. An unknown ID leaves productSetting null,
        /// and the exception this causes is handled in ProcessPurchase. An invalid receipt still
        /// returns Complete, so the transaction is finished with no reward. Subscriptions are left
        /// out of attribution and analytics reporting.
        /// </summary>
        protected PurchaseProcessingResult ProcessPurchaseInternal( PurchaseEventArgs PurchaseArguments ) {
            var productID = PurchaseArguments.purchasedProduct.definition.storeSpecificId;
            var productType = PurchaseArguments.purchasedProduct.definition.type;
            var receipt = PurchaseArguments.purchasedProduct.receipt;
            var productSetting = ProductSettings.GetPurchasedProduct (productID);

            var validationResponse = ValidatePurchase (productSetting, receipt);
            if (!validationResponse.IsValid) {
                return PurchaseProcessingResult.Complete;
            }

            object state = null;
            var activeProductID = GetActiveID (productSetting);
            if (ProductStates.ContainsKey (activeProductID)) {
                state = ProductStates [activeProductID];
            }
            productSetting.OnPurchasedComplete (state, validationResponse);
            RefreshSubscriptions ();

            if(productType != ProductType.Subscription) {
                AttributionManager.CompletedPurchase (validationResponse);
                AnalyticsManager.CompletedPurchase (validationResponse);
            }
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Any exception from processing is reported as an "UnrewardedPurchase" analytics event.
        /// The event is sent from finally, so it goes out with whatever was collected even if
        /// collecting failed partway. Pending leaves the transaction unconfirmed, so Unity
        /// Purchasing can deliver it again later.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs PurchaseArguments ) {
            try {
                return ProcessPurchaseInternal (PurchaseArguments);
            } catch {
                var paramters = new Dictionary<string, object> ();

                try {
                    var Product = PurchaseArguments.purchasedProduct;
                    paramters.Add ("transactionID", Product.transactionID);

                    if (!ReferenceEquals (Product.metadata, null)) {
                        paramters.Add ("hasMetaData", true);
                        paramters.Add ("isoCurrencyCode", Product.metadata.isoCurrencyCode);
                        paramters.Add ("localizedDescription", Product.metadata.localizedDescription);
                        paramters.Add ("localizedPrice", Product.metadata.localizedPrice);
                        paramters.Add ("localizedPriceString", Product.metadata.localizedPriceString);
                        paramters.Add ("localizedTitle", Product.metadata.localizedTitle);
                    } else {
                        paramters.Add ("hasMetaData", false);
                    }

                    paramters.Add ("hasReceipt", Product.hasReceipt);
                    paramters.Add ("receipt", Product.receipt);

                    if (!ReferenceEquals (Product.definition, null)) {
                        paramters.Add ("hasDefinition", true);
                        paramters.Add ("id", Product.definition.id);
                        paramters.Add ("storeSpecificId", Product.definition.storeSpecificId);
                        paramters.Add ("type", Product.definition.type);
                    } else {
                        paramters.Add ("hasDefinition", false);
                    }

                    if(!ReferenceEquals( paramters, null )) {
                        // "raw" holds a JSON copy of the fields added so far, taken before "raw"
                        // itself is added.
                        paramters.Add("raw", JsonConvert.SerializeObject (paramters));
                    }
                } catch {
                } finally {
                    AnalyticsManager.SendEvent ("UnrewardedPurchase", paramters);
                }
                return PurchaseProcessingResult.Pending;
            }
        }

        /// <summary>
        /// Failures for products not found in ProductSettings are ignored.
        /// </summary>
        public void OnPurchaseFailed(Product Product, PurchaseFailureReason FailureReason) {
            var productSetting = ProductSettings.GetPurchasedProduct (Product.definition.storeSpecificId);

            if (!ReferenceEquals (productSetting, null)) {
                productSetting.OnPurchasedFailed (FailureReason);
            }
        }

        /// <summary>
        /// Built once, on first use, from the tangle data and the application identifier.
        /// </summary>
        protected UnityEngine.Purchasing.Security.CrossPlatformValidator CrossPlatformValidator {
            get {
                if(ReferenceEquals(mCrossPlatformValidator, null)) {
                    mCrossPlatformValidator = new UnityEngine.Purchasing.Security.CrossPlatformValidator (UnityEngine.Purchasing.Security.GooglePlayTangle.Data (), UnityEngine.Purchasing.Security.AppleTangle.Data (), Application.identifier);
                }

                return mCrossPlatformValidator;
            }
        }

        protected UnityEngine.Purchasing.Security.CrossPlatformValidator mCrossPlatformValidator;
        /// <summary>
        /// Checks the receipt with the cross-platform validator and returns the first result whose
        /// productID equals the active ID. Finding no matching entry gives an invalid response. An
        /// exception also gives an invalid response and sends an "Invalid IAP Receipt" event
        /// carrying the product ID and receipt.
        /// </summary>
        private IReceiptValidationResponse ValidatePurchase( IAPProduct Product, string Receipt ) {
            var productID = GetActiveID (Product);

            //Determine if platform is correct.
            bool isIOS = false;
            bool isAndroid = false;
            bool isSandbox = false;
            bool isAmazon = false;
            isAndroid = true;

            if( !isIOS && !isAndroid ) {
                //Not valid
                return new InvalidReceiptValidationResponse( Product );
            }

            try {
                if( isSandbox || isAmazon) {
                    //Sandbox prevents validation
                    return new SandboxReceiptValidationResponse( Product );
                }

                var results = CrossPlatformValidator.Validate (Receipt);

                // One receipt can list several purchases, so entries for other products are
                // skipped.
                foreach(var result in results) {
                    if (result.productID != productID) {
                        // If this Product ID is for a different Product, skip.
                        continue;
                    }

                    // Platform matches
                    if (isIOS ) {
                        return new AppleReceiptValidationResponse( Product, Receipt, result as UnityEngine.Purchasing.Security.AppleInAppPurchaseReceipt );
                    }

                    // Platform matches
                    if (isAndroid ) {
                        return new GoogleReceiptValidationResponse( Product, Receipt, result as UnityEngine.Purchasing.Security.GooglePlayReceipt );
                    }
                }
            } catch {
                AnalyticsManager.SendEvent ("Invalid IAP Receipt", new Dictionary<string, object> {
                        { "productID", productID },
                        { "receipt", Receipt }
                    });
            }

            return new InvalidReceiptValidationResponse( Product );
        }

        /// <summary>
        /// A product counts as valid when its active ID is non-empty.
        /// </summary>
        public bool IsValidIAP(IAPProduct Product) {
            var productID = GetActiveID (Product);
            return (!string.IsNullOrEmpty ( productID ));
        }

        /// <summary>
        /// The active ID is the product's GoogleID. It is used for store definitions, ProductStates
        /// keys, receipt matching and subscription matching.
        /// </summary>
        public static string GetActiveID(IAPProduct Product) {
            string ProductID = null;

            ProductID = Product.GoogleID;

            return ProductID;
        }

        public string GetDescription(IAPProduct Product) {
            return GetProductMetaProperty ( Product, () => {
                return Product.DefaultDescription;
            }, (Item) => {
                return Item.localizedDescription;
            });
        }

        public string GetTitle(IAPProduct Product) {
            return GetProductMetaProperty ( Product, () => {
                return Product.DefaultTitle;
            }, (Item) => {
                return Item.localizedTitle;
            });
        }

        public string GetPrice(IAPProduct Product) {
            return GetProductMetaProperty ( Product, () => {
                return Product.DefaultPriceString;
            }, (Item) => {
                return Item.localizedPriceString;
            });
        }

        public decimal GetPriceDecimal(IAPProduct Product) {
            return GetProductMetaProperty ( Product, () => {
                return Convert.ToDecimal (Product.DefaultPrice);
            }, (Item) => {
                return Item.localizedPrice;
            });
        }

        /// <summary>
        /// Uses "USD" when the store has no metadata for the product.
        /// </summary>
        public string GetPriceISOCode(IAPProduct Product) {
            return GetProductMetaProperty (Product, () => {
                return "USD";
            }, (Item) => {
                return Item.isoCurrencyCode;
            });
        }

        /// <summary>
        /// Looks the product up by store-specific ID and returns null before the store is
        /// initialized.
        /// </summary>
        public Product GetProduct( string ProductID ) {
            if( !ReferenceEquals( m_StoreController, null ) && !ReferenceEquals( m_StoreController.products, null ) ) {
                Product product = m_StoreController.products.WithStoreSpecificID ( ProductID );

                return product;
            }

            return null;
        }

        public ProductMetadata GetProductMetaData( string ProductID ) {
            Product item = GetProduct (ProductID);
            if(!ReferenceEquals(item, null)) {
                return item.metadata;
            }

            return null;
        }

        /// <summary>
        /// The default value is always computed first and is replaced by the store value only when
        /// store metadata exists. For strings, an empty store value keeps the default: DefaultTitle
        /// "Gems" with an empty localizedTitle gives "Gems". Non-string results, such as a decimal
        /// price, always take the store value.
        /// </summary>
        public T GetProductMetaProperty<T>( IAPProduct Product, Func<T> DefaultCallBack, Func<ProductMetadata, T> StoreCallBack) {
            T Value = DefaultCallBack.Invoke ();

            var FoundProductID = GetActiveID (Product);
            if(!string.IsNullOrEmpty (FoundProductID)) {
                ProductMetadata Data = GetProductMetaData (FoundProductID);
                if(!ReferenceEquals(Data, null)) {
                    T OverrideValue = StoreCallBack.Invoke (Data);

                    bool Valid = true;
                    if(typeof(T) == typeof(string)) {
                        string OverrideText = Convert.ToString (OverrideValue);
                        if(string.IsNullOrEmpty(OverrideText)) {
                            Valid = false;
                        }
                    }

                    if (Valid) {
                        Value = OverrideValue;
                    }
                }
            }

            return Value;
        }

        /// <summary>
        /// For each store product of subscription type that matches a location subscription setting
        /// with a SubscriptionState, this reads subscription and free-trial status from the receipt
        /// and applies them.
        /// </summary>
        public void RefreshSubscriptions() {
            if(!IsInitialized) {
                return;
            }

			// The query is deferred, so it is enumerated again for every store product.
			var allSubscriptions = GameSettingManager.Setting.LocationSettings.SelectMany ((x) => {
				return x.Value.SubscriptionSettings;
			});
			foreach (var product in m_StoreController.products.all) {
				var productID = product.definition.storeSpecificId;

				if (product.definition.type != ProductType.Subscription) {
					continue;
				}

				var setting = allSubscriptions.FirstOrDefault ((x) => {
					return GetActiveID (x) == productID;
				});
				if (ReferenceEquals (setting, null)) {
					continue;
				}

				var subscriptionState = setting.SubscriptionState;
				if (ReferenceEquals (subscriptionState, null)) {
					continue;
				}

				bool isSubscribed = false;
				bool isInFreeTrial = false;

				// Without a receipt both flags stay false, so the product is marked unsubscribed.
				var hasReceipt = product.hasReceipt && !string.IsNullOrEmpty (product.receipt);
				try {
					if (hasReceipt) {
						var subManager = new UnityEngine.Purchasing.SubscriptionManager (product, null);
						var info = subManager.getSubscriptionInfo ();
						isSubscribed = info.isSubscribed () == Result.True;
						isInFreeTrial = info.isFreeTrial () == Result.True;

						if (isSubscribed) {
							var validationResponse = ValidatePurchase (setting, product.receipt);
							if (validationResponse.IsValid && validationResponse.IsTrackedOnServer) {
								// The server is only called when the receipt's original
								// transaction ID differs from the stored one. The stored ID is
								// updated in the success callback, so a failed call is tried again
								// on the next refresh.
								if (string.IsNullOrEmpty (subscriptionState.OriginalTransactionID) || subscriptionState.OriginalTransactionID != validationResponse.OriginalTransactionID) {
									//New subscription detected. Save the original transaction id, record it on the server.
                                    ServerManager.Create<TrackSubscription, TrackSubscriptionResponse>().SetReceipt(validationResponse).Call((Request, Response) => {
                                        subscriptionState.OriginalTransactionID = validationResponse.OriginalTransactionID;
                                    }, null);
								}
							}
						}
					}
				} catch 
                {
				}

				// This runs even when parsing the receipt threw, in which case the flags keep
				// whatever values were set before the exception.
				subscriptionState.SetSubscribeStatus (isSubscribed);
				subscriptionState.ConfigureTrial (isInFreeTrial);
			}
        }

        /// <summary>
        /// Null unless the active scene is a GameScene.
        /// </summary>
        protected GameScene GameScene {
            get {
                if (StageManager.ActiveScene is GameScene) {
                    return (StageManager.ActiveScene as GameScene);
                }
                return null;
            }
        }

        /// <summary>
        /// Refreshing on resume picks up subscription changes that happened while the game was
        /// paused.
        /// </summary>
        public override void OnGameResumed() {
            RefreshSubscriptions ();
        }

        protected GameSettingsManager GameSettingManager;
        protected PlayerStateManager PlayerStateManager;
        protected AttributionManager AttributionManager;
        protected AnalyticsManager AnalyticsManager;
        protected SpecialOffersManager SpecialOffersManager;
        protected StageManager StageManager;
        protected DestinationEventManager DestinationEventManager;
        protected DependencyManager DependencyManager;
        protected ServerManager ServerManager;
        /// <summary>
        /// Zenject injection. The other members use these fields without null checks, so this must
        /// run before any of them.
        /// </summary>
        [Inject]
        public void Construct( GameSettingsManager gameSettingManager, PlayerStateManager playerStateManager, AttributionManager attributionManager, AnalyticsManager analyticsManager, SpecialOffersManager specialOffersManager, StageManager stageManager, DestinationEventManager destinationEventManager, DependencyManager dependencyManager, ServerManager ServerManager  ) {
            GameSettingManager = gameSettingManager;
            PlayerStateManager = playerStateManager;
            AttributionManager = attributionManager;
            AnalyticsManager = analyticsManager;
            SpecialOffersManager = specialOffersManager;
            StageManager = stageManager;
            DestinationEventManager = destinationEventManager;
            DependencyManager = dependencyManager;
            this.ServerManager = ServerManager;
        }
    }
}
