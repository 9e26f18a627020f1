// Stand-in for Unity IAP (UnityEngine.Purchasing): initialising answers at once with a store
// that holds the products the game added. Nothing is ever paid: every purchase answers
// OnPurchaseFailed, unless a test has called UnityPurchasing.PayNextPurchase, which makes the one
// next purchase pay (ProcessPurchase with a receipt). Restoring finds nothing to restore.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1
    }

    // Initialising never fails here.
    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined = 0
    }

    public enum PurchaseProcessingResult
    {
        Complete = 0
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        /// <summary>
        /// Both module arguments are ignored here, whereas in Unity IAP the modules decide which
        /// stores the builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            // No store-specific id was given, so the store knows the product by its own id.
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        internal ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        // The stand-in store has no price list: a price reads empty.
        public string localizedPriceString { get { return ""; } }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; } = new ProductMetadata();

        /// <summary>
        /// Every product reads as purchasable here, whereas Unity IAP reports as available only the
        /// products the store actually offers.
        /// </summary>
        public bool availableToPurchase { get { return true; } }

        // Set by a paid purchase only.
        public string transactionID { get; internal set; }

        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> all;

        internal ProductCollection(IEnumerable<Product> products) { all = products.ToList(); }

        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public static class UnityPurchasing
    {
        // Set only by a test's own call; one purchase uses it up.
        static bool payNext;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.products.Select(d => new Product(d)));
            Debug.Log("UnityPurchasing: initialized with " + string.Join(", ", builder.products.Select(p => p.id + " (" + p.type + ")")));
            // The listener hears of the store within this call, whereas Unity IAP initialises
            // asynchronously and calls back later.
            listener.OnInitialized(store, store);
        }

        // Stand-in only, for tests: the next purchase is paid (ProcessPurchase with a receipt)
        // instead of failing. Nothing else makes a purchase pay.
        public static void PayNextPurchase() { payNext = true; }

        internal static bool TakePayment()
        {
            bool paid = payNext;
            payNext = false;
            return paid;
        }

        sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;

            internal Store(IStoreListener listener, IEnumerable<Product> products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (!TakePayment())
                {
                    Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " not paid");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                // This receipt has a ProductId entry where a Unity IAP unified receipt has the
                // store's Payload.
                product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "Store", "StandIn" },
                    { "TransactionID", product.transactionID },
                    { "ProductId", product.definition.storeSpecificId }
                });
                Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " paid, transaction " + product.transactionID);
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() { return this is T extension ? extension : default(T); }

            public void RestoreTransactions(Action<bool> callback)
            {
                Debug.Log("UnityPurchasing: restore finds nothing to restore");
                callback(true);
            }
        }
    }
}
