// Stands in for Unity IAP (UnityEngine.Purchasing): initialisation, the store listener and the store's interfaces.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        UserCancelled,
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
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

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
    }

    /// <summary>
    /// The store module. It takes no payment: every purchase fails as declined.
    /// </summary>
    public class StandardPurchasingModule
    {
        private static StandardPurchasingModule s_instance;

        public static StandardPurchasingModule Instance()
        {
            if (s_instance == null)
            {
                s_instance = new StandardPurchasingModule();
            }
            return s_instance;
        }
    }

    /// <summary>The products the game asks the store for.</summary>
    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The module argument is ignored in this stub, unlike Unity IAP, whose builder takes its
        /// store configuration from the modules passed.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The product type is dropped in this stub, unlike Unity IAP, whose ProductDefinition
        /// keeps the type given here.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!m_products.Exists(p => p.id == id))
            {
                m_products.Add(new ProductDefinition(id));
            }
            return this;
        }

        internal List<ProductDefinition> Products
        {
            get { return m_products; }
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers the listener at once: initialised with the builder's products, or failed if it has none.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0)
            {
                Debug.Log("Purchasing: no products to initialise");
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            Debug.Log("Purchasing: initialised with " + builder.Products.Count + " products");
            listener.OnInitialized(new StandInStore(listener, builder.Products), new StandInExtensions());
        }
    }
}
