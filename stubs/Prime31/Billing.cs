// Stand-in for the Prime31 in-app billing plug-in (the IAP combo over Google Play billing), as
// src/InAppPurchaseManager.cs uses it. It answers unpaid: the store lists no product, every purchase
// fails and the purchased list starts empty. Only a test's own call adds a purchase to that list.
#pragma warning disable CS0067 // the answers that never come here: billing unsupported, a purchase made
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class IAP
    {
        /// <summary>
        /// The purchases the store reports as made. Empty: nothing is paid here. Only a test adds to it.
        /// </summary>
        public static List<GooglePurchase> androidPurchasedItems = new List<GooglePurchase>();

        /// <summary>
        /// Connects to the billing service, which answers that billing is supported.
        /// </summary>
        public static void init(string androidPublicKey)
        {
            GoogleIABManager.OnBillingSupported();
        }

        /// <summary>
        /// Answers with the store's products among those asked for: none, as the store lists none.
        /// </summary>
        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            completionHandler(new List<IAPProduct>());
        }

        /// <summary>
        /// Fails: the store lists no product, so none can be bought.
        /// </summary>
        public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            string error = "Item unavailable: " + productId + " (response: 4:Item Unavailable)";
            GoogleIABManager.OnPurchaseFailed(error, 4);
            completionHandler(false, error);
        }
    }

    public static class GoogleIAB
    {
        /// <summary>
        /// Kept off by the game, which leaves the check to its server; no purchase is ever made here,
        /// so there is no signature to check.
        /// </summary>
        public static void setAutoVerifySignatures(bool shouldVerify)
        {
        }
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;

        internal static void OnBillingSupported()
        {
            if (billingSupportedEvent != null)
            {
                billingSupportedEvent();
            }
        }

        internal static void OnPurchaseFailed(string error, int response)
        {
            if (purchaseFailedEvent != null)
            {
                purchaseFailedEvent(error, response);
            }
        }
    }

    public class IAPProduct
    {
        public string productId { get; set; }

        public string title { get; set; }

        public string price { get; set; }

        public string description { get; set; }

        public string currencyCode { get; set; }

        public string priceValue { get; set; }
    }

    public class GooglePurchase
    {
        public enum GooglePurchaseState
        {
            Purchased,
            Refunded = 2,
        }

        public string packageName { get; set; }

        public string orderId { get; set; }

        public string productId { get; set; }

        public string developerPayload { get; set; }

        public long purchaseTime { get; set; }

        public GooglePurchaseState purchaseState { get; set; }

        public string purchaseToken { get; set; }

        public string signature { get; set; }

        public override string ToString()
        {
            return string.Format("<GooglePurchase> packageName: {0}, orderId: {1}, productId: {2}, purchaseState: {3}",
                packageName, orderId, productId, purchaseState);
        }
    }
}
