// Stand-in for Unity IAP's products (UnityEngine.Purchasing): Product, ProductDefinition and the controller's ProductCollection.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }

        internal ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get { return true; } }
        /// <summary>The store's receipt; null until the product is paid for.</summary>
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        readonly List<Product> list;

        internal ProductCollection(List<Product> products) { list = products; }

        /// <summary>Finds a product by its store-independent id.</summary>
        public Product WithID(string id)
        {
            return list.Find(p => p.definition.id == id);
        }
    }
}
