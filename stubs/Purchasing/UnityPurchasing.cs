// Stand-in for Unity IAP's purchasing entry point (UnityEngine.Purchasing): a billing stand-in that answers every purchase unpaid unless a test's own call pays it.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined = 5 }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public static class UnityPurchasing
    {
        /// <summary>Test-only switch: the next InitiatePurchase is paid (then the switch is off). Cleared on reset.</summary>
        internal static bool TestPaysNextPurchase;
        /// <summary>Store-independent ids of every product a purchase was asked for, for tests. Cleared on reset.</summary>
        public static readonly List<string> PurchaseRequests = new List<string>();

        // Ids (either kind) of non-consumables the player owns; only tests put ids here.
        static readonly HashSet<string> owned = new HashSet<string>();
        static StoreController current;

        static UnityPurchasing()
        {
            Hooks.OnReset += () => { TestPaysNextPurchase = false; PurchaseRequests.Clear(); owned.Clear(); current = null; };
        }

        /// <summary>Test-only: the player owns this non-consumable (by either id); its product gets a receipt now and at every initialisation.</summary>
        internal static void TestGrantReceipt(string productId)
        {
            owned.Add(productId);
            var product = current?.products.WithID(productId);
            if (product != null) GiveReceipt(product);
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (var definition in builder.Products)
            {
                var product = new Product(definition);
                if (owned.Contains(definition.id) || owned.Contains(definition.storeSpecificId)) GiveReceipt(product);
                products.Add(product);
            }
            current = new StoreController(listener, new ProductCollection(products));
            UnityEngine.Debug.Log("Store initialised with " + products.Count + " products");
            listener.OnInitialized(current, current);
        }

        internal static void GiveReceipt(Product product)
        {
            product.receipt = Security.StandInReceipt.Make(product.definition.storeSpecificId);
        }

        internal static bool TakePayment()
        {
            bool pays = TestPaysNextPurchase;
            TestPaysNextPurchase = false;
            return pays;
        }
    }

    class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;

        public ProductCollection products { get; private set; }

        public StoreController(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

        public void InitiatePurchase(Product product)
        {
            UnityPurchasing.PurchaseRequests.Add(product.definition.id);
            UnityEngine.Debug.Log("Store asked to buy " + product.definition.id + " (" + product.definition.storeSpecificId + ")");
            bool paid = UnityPurchasing.TakePayment();
            Hooks.NextFrame(() =>
            {
                if (!paid)
                {
                    UnityEngine.Debug.Log("Store: purchase of " + product.definition.id + " failed: " + PurchaseFailureReason.PaymentDeclined);
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                UnityPurchasing.GiveReceipt(product);
                UnityEngine.Debug.Log("Store: " + product.definition.id + " paid");
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(IStoreExtension)this; }

        // Nothing to restore: the store is played as Google Play, where purchases come back at initialisation.
        public void RestoreTransactions(Action<bool> callback) { callback(true); }

        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
    }
}
