// Stands in for Unity IAP (UnityEngine.Purchasing): the store behind IStoreController, which takes no payment.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Holds the products it was initialised with. A purchase fails as declined, unless a test has
    /// set StandardPurchasingModule.TestPaysNextPurchase: then that one purchase goes through with
    /// a receipt this store issues, and the switch is cleared.
    /// </summary>
    internal class StandInStore : IStoreController
    {
        private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static int s_lastTransaction;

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
            if (!StandardPurchasingModule.TestPaysNextPurchase)
            {
                Debug.Log("Purchasing: " + product.definition.id + " not paid");
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            StandardPurchasingModule.TestPaysNextPurchase = false;
            product.receipt = IssueReceipt(product.definition.id);
            Debug.Log("Purchasing: " + product.definition.id + " paid by the test");
            m_listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        /// <summary>A receipt in Unity IAP's form (Store, TransactionID, Payload), registered so the validator accepts it.</summary>
        private static string IssueReceipt(string productId)
        {
            s_lastTransaction++;
            string transactionId = "standin-" + s_lastTransaction;
            string purchase = JsonSerializer.Serialize(new Dictionary<string, string> { { "productId", productId }, { "orderId", transactionId } }, s_json);
            string payload = JsonSerializer.Serialize(new Dictionary<string, string> { { "json", purchase }, { "signature", string.Empty } }, s_json);
            string receipt = JsonSerializer.Serialize(new Dictionary<string, string> { { "Store", "StandIn" }, { "TransactionID", transactionId }, { "Payload", payload } }, s_json);
            CrossPlatformValidator.Register(receipt, new AppleInAppPurchaseReceipt(productId, DateTime.Now, transactionId));
            return receipt;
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
