// Stands in for Unity IAP (UnityEngine.Purchasing): products and their definitions, metadata and purchase events.
using System;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    /// <summary>What the store tells about a product; this store knows no prices, so the price text is empty.</summary>
    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        public string localizedPriceString { get; private set; }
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

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; private set; }

        /// <summary>The receipt of the product's last purchase, or null if it was never bought.</summary>
        public string receipt { get; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; private set; }

        /// <summary>The product with that id, or null.</summary>
        public Product WithID(string id)
        {
            return Array.Find(all, p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }
}
