// Stand-in for Unity IAP (UnityEngine.Purchasing and .Extension): initialises with the game's products; every purchase fails unpaid unless a test sets StandInStore.PayNextPurchases.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IStoreExtension
    {
    }

    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class AmazonApps
    {
        public const string Name = "AmazonAppStore";
    }

    // Store-specific product ids, keyed by store name.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        Dictionary<string, string> m_Dic = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                m_Dic[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return m_Dic.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Dic.GetEnumerator();
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        Product[] m_Products;

        internal ProductCollection(Product[] products)
        {
            m_Products = products;
        }

        public Product WithID(string id)
        {
            foreach (Product p in m_Products)
            {
                if (p.definition.id == id)
                {
                    return p;
                }
            }
            return null;
        }

        public Product[] all { get { return m_Products; } }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IAmazonExtensions : IStoreExtension
    {
        string amazonUserId { get; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule s_Instance;

        public static StandardPurchasingModule Instance()
        {
            if (s_Instance == null)
            {
                s_Instance = new StandardPurchasingModule();
            }
            return s_Instance;
        }
    }

    public class ConfigurationBuilder
    {
        HashSet<ProductDefinition> m_Products = new HashSet<ProductDefinition>();
        List<ProductDefinition> m_Order = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public HashSet<ProductDefinition> products { get { return m_Products; } }

        internal List<ProductDefinition> ordered { get { return m_Order; } }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        // The stand-in is its own store, so a product's store-specific id is its own id.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            ProductDefinition definition = new ProductDefinition(id, id, type);
            m_Products.Add(definition);
            m_Order.Add(definition);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Answers at once with every registered product.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.ordered.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            StandInStore store = new StandInStore(listener, builder.ordered);
            listener.OnInitialized(store, store);
        }
    }

    // The store behind UnityPurchasing: every product is priced PriceString (Price in CurrencyCode).
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, IAmazonExtensions
    {
        public const string CurrencyCode = "GBP";
        public const string PriceString = "£0.99";
        public const decimal Price = 0.99m;

        // Only a test's own call sets this: while true, purchases are paid (ProcessPurchase); otherwise each fails unpaid.
        public static bool PayNextPurchases = false;

        static int s_NextTransaction;

        IStoreListener m_Listener;
        ProductCollection m_Products;

        static StandInStore()
        {
            EngineHost.OnReset += () => PayNextPurchases = false;
        }

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            m_Listener = listener;
            Product[] products = new Product[definitions.Count];
            for (int i = 0; i < products.Length; i++)
            {
                ProductDefinition d = definitions[i];
                products[i] = new Product(d, new ProductMetadata(PriceString, d.id, d.id, CurrencyCode, Price));
            }
            m_Products = new ProductCollection(products);
        }

        public ProductCollection products { get { return m_Products; } }

        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                return;
            }
            if (!PayNextPurchases)
            {
                m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            product.transactionID = "standin-" + (++s_NextTransaction);
            product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\"}";
            m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public void InitiatePurchase(string productId)
        {
            Product product = m_Products.WithID(productId);
            if (product == null)
            {
                return;
            }
            InitiatePurchase(product);
        }

        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        // Nothing was ever bought here, so nothing is restored.
        public void RestoreTransactions(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(true);
            }
        }

        public string amazonUserId { get { return ""; } }
    }
}
