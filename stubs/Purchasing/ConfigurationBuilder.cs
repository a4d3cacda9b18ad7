// Stand-in for Unity IAP's configuration (UnityEngine.Purchasing): purchasing module, builder with products and store IDs, store names, Google Play configuration.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum FakeStoreUIMode { StandardUser = 1 }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;
        public static StandardPurchasingModule Instance() { return instance ?? (instance = new StandardPurchasingModule()); }
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }
    }

    public static class GooglePlay { public const string Name = "GooglePlay"; }

    public interface IStoreConfiguration { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

    // No licence check is made, so the key is not kept.
    class GooglePlayConfiguration : IGooglePlayConfiguration
    {
        public void SetPublicKey(string key) { }
    }

    /// <summary>Store-specific ids of one product: store name → id.</summary>
    public class IDs : IEnumerable
    {
        internal readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores) byStore[store] = id;
        }

        IEnumerator IEnumerable.GetEnumerator() { return byStore.GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            return (T)(IStoreConfiguration)new GooglePlayConfiguration();
        }

        /// <summary>This store stand-in plays the Google Play store, so the product's Google Play id is the store-specific one.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            Products.Add(new ProductDefinition(id, storeIDs.byStore[GooglePlay.Name]));
            return this;
        }
    }
}
