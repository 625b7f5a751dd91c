// Stand-in for Unity IAP: a billing service that answers every purchase unpaid; only a test may mark one bought.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        NonConsumable
    }

    public enum InitializationFailureReason
    {
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// Both module arguments are ignored, unlike Unity IAP.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module, params IPurchasingModule[] modules)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The product type is dropped, as ProductDefinition here keeps only the ID; Unity IAP
            // records the type.
            products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }

        public ProductDefinition(string id)
        {
            this.id = storeSpecificId = id;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        /// <summary>
        /// Fixed at true, where Unity IAP sets it from the store's product data.
        /// </summary>
        public bool availableToPurchase { get; } = true;
        public bool hasReceipt { get; internal set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> list;

        internal ProductCollection(List<Product> list)
        {
            this.list = list;
        }

        public Product WithID(string id)
        {
            return list.Find(p => p.definition.id == id);
        }
    }

    /// <summary>
    /// Empty, unlike Unity IAP's PurchaseEventArgs, which carries purchasedProduct, so
    /// ProcessPurchase here cannot tell which product was bought.
    /// </summary>
    public class PurchaseEventArgs
    {
    }

    public static class UnityPurchasing
    {
        private static Store store;
        private static List<string> bought = new List<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new ProductCollection(builder.products.ConvertAll(d => new Product(d)));
            var initialized = new Store { listener = listener, products = products };
            Engine.Delay(0, () =>
            {
                store = initialized;
                // Bought before the store started: it comes restored.
                foreach (var id in bought) products.WithID(id).hasReceipt = true;
                listener.OnInitialized(initialized, initialized);
            });
        }

        public static void MarkBoughtForTest(string productId)
        {
            if (store == null) { bought.Add(productId); return; }
            Product product = store.products.WithID(productId);
            product.hasReceipt = true;
            store.listener.ProcessPurchase(new PurchaseEventArgs());
        }

        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public IStoreListener listener;
            public ProductCollection products { get; set; }

            public void InitiatePurchase(Product product)
            {
                Engine.Delay(0, () => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return (T)(object)this;
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                // Restores nothing and always reports false; Unity IAP reports true once a restore
                // succeeds.
                Engine.Delay(0, () => callback(false));
            }
        }
    }
}
