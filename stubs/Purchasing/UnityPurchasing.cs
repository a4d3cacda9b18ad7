// Stand-in for Unity IAP's purchasing entry point (UnityEngine.Purchasing): a billing stand-in that answers every purchase unpaid unless a test's own call pays it.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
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
        void InitiatePurchase(string productId);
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
        internal const string StoreName = GooglePlay.Name;

        /// <summary>Test-only switch: the next InitiatePurchase is paid (then the switch is off). Cleared on reset.</summary>
        public static bool TestPaysNextPurchase;
        /// <summary>Store-independent ids of every product a purchase was asked for, for tests. Cleared on reset.</summary>
        public static readonly List<string> PurchaseRequests = new List<string>();

        // Store ids (either kind) of non-consumables the player owns; only tests put ids here.
        static readonly HashSet<string> owned = new HashSet<string>();
        static StoreController current;
        static int transactionCounter;

        static UnityPurchasing()
        {
            Hooks.OnReset += () =>
            {
                TestPaysNextPurchase = false; PurchaseRequests.Clear(); owned.Clear(); current = null; transactionCounter = 0;
            };
        }

        /// <summary>Test-only: the player owns this non-consumable (by either id); its product gets a receipt now and at every initialisation.</summary>
        public static void TestGrantReceipt(string productId)
        {
            owned.Add(productId);
            if (current == null) return;
            var product = current.products.WithID(productId);
            if (product != null && product.definition.type != ProductType.Consumable && !product.hasReceipt) GiveReceipt(product);
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var products = new List<Product>();
            foreach (var definition in builder.Products)
            {
                var product = new Product(definition);
                if (definition.type != ProductType.Consumable && (owned.Contains(definition.id) || owned.Contains(definition.storeSpecificId)))
                    GiveReceipt(product);
                products.Add(product);
            }
            current = new StoreController(listener, new ProductCollection(products));
            UnityEngine.Debug.Log("Store initialised with " + products.Count + " products");
            listener.OnInitialized(current, current);
        }

        internal static void GiveReceipt(Product product)
        {
            transactionCounter++;
            string transactionId = "GPA." + transactionCounter.ToString("D4") + "-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            product.transactionID = transactionId;
            product.receipt = Security.StandInReceipt.Make(product.definition.storeSpecificId, transactionId);
        }

        internal static bool TakePayment()
        {
            bool pays = TestPaysNextPurchase;
            TestPaysNextPurchase = false;
            return pays;
        }

        internal static void MarkOwned(Product product)
        {
            if (product.definition.type != ProductType.Consumable) owned.Add(product.definition.id);
        }
    }

    class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        Product pending;
        Action<Product> deferredListener;

        public ProductCollection products { get; private set; }

        public StoreController(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

        public void InitiatePurchase(string productId)
        {
            var product = products.WithID(productId);
            if (product == null) Fail(new Product(new ProductDefinition(productId, productId, ProductType.Consumable)) { availableToPurchase = false }, PurchaseFailureReason.ProductUnavailable);
            else InitiatePurchase(product);
        }

        public void InitiatePurchase(Product product)
        {
            UnityPurchasing.PurchaseRequests.Add(product.definition.id);
            UnityEngine.Debug.Log("Store asked to buy " + product.definition.id + " (" + product.definition.storeSpecificId + ")");
            if (Array.IndexOf(products.all, product) < 0 || !product.availableToPurchase) { Fail(product, PurchaseFailureReason.ProductUnavailable); return; }
            if (pending != null) { Fail(product, PurchaseFailureReason.ExistingPurchasePending); return; }
            if (product.definition.type != ProductType.Consumable && product.hasReceipt) { Fail(product, PurchaseFailureReason.DuplicateTransaction); return; }
            if (!UnityPurchasing.TakePayment()) { Fail(product, PurchaseFailureReason.PaymentDeclined); return; }
            pending = product;
            Hooks.NextFrame(() =>
            {
                UnityPurchasing.GiveReceipt(product);
                UnityPurchasing.MarkOwned(product);
                UnityEngine.Debug.Log("Store: " + product.definition.id + " paid");
                try { listener.ProcessPurchase(new PurchaseEventArgs(product)); }
                finally { pending = null; }
            });
        }

        void Fail(Product product, PurchaseFailureReason reason)
        {
            Hooks.NextFrame(() =>
            {
                UnityEngine.Debug.Log("Store: purchase of " + product.definition.id + " failed: " + reason);
                listener.OnPurchaseFailed(product, reason);
            });
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T t) return t;
            throw new ArgumentException("No store extension of type " + typeof(T).Name);
        }

        /// <summary>Replays every owned product that has a receipt, then reports success.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            Hooks.NextFrame(() =>
            {
                foreach (var product in products.all)
                    if (product.definition.type != ProductType.Consumable && product.hasReceipt)
                        listener.ProcessPurchase(new PurchaseEventArgs(product));
                if (callback != null) callback(true);
            });
        }

        public void RegisterPurchaseDeferredListener(Action<Product> callback) { deferredListener = callback; }
    }
}
