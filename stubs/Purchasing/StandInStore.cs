// Stands in for Unity IAP (UnityEngine.Purchasing): the store behind IStoreController, which takes no payment.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Holds the products it was initialised with. A purchase fails as declined: nobody pays here.
    /// </summary>
    internal class StandInStore : IStoreController
    {
        private readonly IStoreListener m_listener;

        public StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            m_listener = listener;
            Product[] products = new Product[definitions.Count];
            for (int i = 0; i < products.Length; i++)
            {
                products[i] = new Product(definitions[i], new ProductMetadata(string.Empty));
            }
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            Debug.Log("Purchasing: " + product.definition.id + " not paid");
            m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }

    /// <summary>The store extensions: only Apple's are asked for, and there is no Apple store here.</summary>
    internal class StandInExtensions : IExtensionProvider, IAppleExtensions
    {
        public T GetExtension<T>()
        {
            object extension = this;
            return extension is T ? (T)extension : default(T);
        }

        public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback)
        {
            Debug.Log("Purchasing: no App Store to refresh the receipt from");
            errorCallback();
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("Purchasing: no App Store to restore transactions from");
            callback(false);
        }
    }
}
