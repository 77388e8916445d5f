/*
 * Holds the registered in-app products, several of which may share one active store ID from the
 * injected IAPManager. PurchaseInitiated stores in PlayerPrefs which UniqueID was bought last
 * under an active ID, and GetPurchasedProduct reads it back to choose among products sharing that
 * ID. Register replaces an entry with the same active ID and UniqueID rather than adding a second
 * one. IAPManager must be injected before any method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace MelleVel.IAP
{
    public class IAPProductCollection : List<IAPProduct>
    {
        private const string IAP_PREF_PREFIX = "IAP_";

        [Inject, NonSerialized, JsonIgnore]
        protected IAPManager IAPManager;

        public void PurchaseInitiated(IAPProduct Product)
        {
            // The key is "IAP_" plus the active ID, the same key GetPurchasedProduct builds from
            // the store product ID.
            var LastTriggeredID = IAP_PREF_PREFIX + IAPManager.GetActiveID(Product);
            PlayerPrefs.SetString(LastTriggeredID, Product.UniqueID);
        }
        
        public IAPProduct GetPurchasedProduct(string ProductID)
        {
            //Prefix request
            string ActiveProductID = IAP_PREF_PREFIX + ProductID;

            //Get last triggered ID
            var UniqueIDLastTriggered = PlayerPrefs.GetString(ActiveProductID, string.Empty);

            // Initialize response
            IAPProduct Response = null;

            // Get products that match for Active ID
            var MatchingProducts = (from x in this where IAPManager.GetActiveID(x) == ProductID select x).ToList();

            //get Response based on matching products
            if (MatchingProducts.Count == 1)
            {
                // A single match is returned even when the stored UniqueID differs or was never
                // saved.
                Response = (from x in MatchingProducts select x).FirstOrDefault();
            }
            else if (MatchingProducts.Count > 0)
            {
                // With several matches the last initiated UniqueID decides. If none was stored or
                // none matches, the result is null, as it is with no matches at all.
                Response = (from x in MatchingProducts where UniqueIDLastTriggered == x.UniqueID select x).FirstOrDefault();
            }

            //return response
            return Response;
        }

        public void Register(IEnumerable<IAPProduct> Products)
        {
            foreach (var Product in Products)
            {
                Register(Product);
            }
        }

        public void Register(IAPProduct Product)
        {
            // Products the manager rejects are dropped without notice.
            if (!IAPManager.IsValidIAP(Product))
            {
                return;
            }

            //Get any products that may already exist in list
            var ExistingProduct = (from x in this where IAPManager.GetActiveID(x) == IAPManager.GetActiveID(Product) 
                                                        && x.UniqueID == Product.UniqueID select x).FirstOrDefault();

            if (ExistingProduct != null)
            {
                // The replacement is appended, so a re-registered product moves to the end of the
                // list.
                Remove(ExistingProduct);
            }

            Add(Product);
        }

    }

}
