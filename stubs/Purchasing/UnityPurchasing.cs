// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that knows the products added, answers unpaid (no receipt,
// a purchase fails as declined, a restore finds nothing); only a test's call to CompletePurchaseForTest buys a product.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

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
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension {}
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public interface IStoreConfiguration {}
    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }
    public interface IAppleConfiguration : IStoreConfiguration
    {
        bool canMakePayments { get; }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();
        public Product[] all { get { return list.ToArray(); } }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        readonly StoreConfiguration configuration = new StoreConfiguration();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        /// <summary>
        /// The product type is dropped, unlike Unity IAP, whose product definitions record it.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!products.Any(p => p.id == id)) products.Add(new ProductDefinition { id = id, storeSpecificId = id });
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration { return (T)(object)configuration; }

        class StoreConfiguration : IGooglePlayConfiguration, IAppleConfiguration
        {
            public void SetPublicKey(string key) {}
            /// <summary>
            /// Always true, unlike Unity IAP, where it reports whether the device allows payments.
            /// </summary>
            public bool canMakePayments { get { return true; } }
        }
    }

    public static class UnityPurchasing
    {
        static Store store;

        static UnityPurchasing() { EngineHost.OnReset += () => store = null; }

        // Answers at once: OnInitialized with the builder's products, none of them bought.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            store = new Store { listener = listener };
            foreach (ProductDefinition d in builder.products)
            {
                store.products.list.Add(new Product
                {
                    definition = d,
                    metadata = new ProductMetadata { localizedPriceString = "$2.99", localizedTitle = d.id },
                });
            }
            listener.OnInitialized(store, store);
        }

        // Test-facing only: buys the product of the last initialized store, giving it a receipt and calling the listener's
        // ProcessPurchase. Returns what the listener answered.
        public static PurchaseProcessingResult CompletePurchaseForTest(string productId)
        {
            if (store == null) throw new InvalidOperationException("UnityPurchasing.Initialize has not been called");
            Product p = store.products.list.FirstOrDefault(x => x.definition.id == productId);
            if (p == null) throw new ArgumentException("No product " + productId);
            p.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"test." + productId + "\"}";
            return store.listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(string productId)
            {
                Product p = products.list.FirstOrDefault(x => x.definition.id == productId);
                listener.OnPurchaseFailed(p, p == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
            }

            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
            public void RestoreTransactions(Action<bool> callback) { callback(true); }
            /// <summary>
            /// The callback is dropped, so no purchase is ever reported as deferred, unlike Unity
            /// IAP on Apple stores.
            /// </summary>
            public void RegisterPurchaseDeferredListener(Action<Product> callback) {}
        }
    }
}
