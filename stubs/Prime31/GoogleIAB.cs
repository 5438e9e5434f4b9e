// Stand-in for Prime31's Google Play In-App Billing plugin (GoogleIAB, GoogleIABManager events, GooglePurchase,
// GoogleSkuInfo, Utils). Answers come on the next frame: init → billingSupportedEvent; queryInventory →
// queryInventorySucceededEvent with the asked SKUs (title = product id, no price known: "-") and no purchases;
// purchaseProduct → purchaseFailedEvent: nothing is paid here.
// AnswerPaid: ONLY code under tests/ may set it (to test the paid path); then purchaseProduct →
// purchaseSucceededEvent, and consuming a bought product → consumePurchaseSucceededEvent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
    /// <summary>
    /// Imitates the billing plugin with static state: with AnswerPaid set, purchaseProduct numbers
    /// each order from the orders counter and records it in owned under its SKU. consumeProduct
    /// succeeds only for a SKU found there and removes it, so consuming one purchase twice fails
    /// the second time. Each answer is raised through the GoogleIABManager helpers, which skip an
    /// event that has no subscriber.
    /// </summary>
    public enum GooglePurchaseState { Purchased }

    public class GooglePurchase
    {
        public string productId;
        public string orderId;
        public string purchaseToken;
        public GooglePurchaseState purchaseState;

        public override string ToString()
        {
            return "<GooglePurchase> productId: " + productId + ", orderId: " + orderId + ", purchaseState: " + purchaseState;
        }
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string title;
        public string description;
        public string price;
        public long priceAmountMicros;
        public string priceCurrencyCode;

        public override string ToString()
        {
            return "<GoogleSkuInfo> productId: " + productId + ", title: " + title + ", price: " + price;
        }
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
        internal static void InventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
        internal static void PurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
        internal static void PurchaseFailed(string e, int r) { if (purchaseFailedEvent != null) purchaseFailedEvent(e, r); }
        internal static void ConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
        internal static void ConsumeFailed(string e) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(e); }
    }

    public static class GoogleIAB
    {
        /// <summary>Only code under tests/ may set this: purchases then succeed (the game itself always runs unpaid).</summary>
        public static bool AnswerPaid;

        static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();
        static int orders;

        public static void init(string publicKey)
        {
            UnityEngine.Debug.Log("[GoogleIAB] init");
            SdkNextFrame.Run(GoogleIABManager.BillingSupported);
        }

        /// <summary>
        /// The argument is ignored here, whereas Prime31's plugin uses it to turn purchase
        /// signature verification on or off.
        /// </summary>
        public static void setAutoVerifySignatures(bool shouldVerify) { }

        /// <summary>
        /// Does nothing here, whereas the plugin switches its native logging.
        /// </summary>
        public static void enableLogging(bool shouldEnable) { }

        public static void queryInventory(string[] skus)
        {
            var infos = skus.Select(s => new GoogleSkuInfo { productId = s, title = s, description = "", price = "-", priceCurrencyCode = "" }).ToList();
            SdkNextFrame.Run(() => GoogleIABManager.InventorySucceeded(new List<GooglePurchase>(), infos));
        }

        public static void purchaseProduct(string sku)
        {
            UnityEngine.Debug.Log("[GoogleIAB] purchase " + sku + (AnswerPaid ? " (paid: test switch)" : " (not paid)"));
            if (!AnswerPaid)
            {
                SdkNextFrame.Run(() => GoogleIABManager.PurchaseFailed("Purchase not paid (billing stand-in)", 1));
                return;
            }
            orders++;
            var purchase = new GooglePurchase { productId = sku, orderId = "standin.order." + orders, purchaseToken = "standin.token." + orders, purchaseState = GooglePurchaseState.Purchased };
            owned[sku] = purchase;
            SdkNextFrame.Run(() => GoogleIABManager.PurchaseSucceeded(purchase));
        }

        public static void consumeProduct(string sku)
        {
            GooglePurchase purchase;
            if (owned.TryGetValue(sku, out purchase))
            {
                owned.Remove(sku);
                SdkNextFrame.Run(() => GoogleIABManager.ConsumeSucceeded(purchase));
            }
            else
            {
                SdkNextFrame.Run(() => GoogleIABManager.ConsumeFailed("Item not owned: " + sku));
            }
        }

        public static void consumeProducts(string[] skus)
        {
            foreach (var sku in skus) consumeProduct(sku);
        }
    }

    public static class Utils
    {
        public static void logObject(object obj)
        {
            var items = obj as IEnumerable;
            UnityEngine.Debug.Log(items == null || obj is string ? "" + obj : "[" + string.Join(", ", items.Cast<object>()) + "]");
        }
    }
}
