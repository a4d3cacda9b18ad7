// Stand-in for Unity IAP's configuration (UnityEngine.Purchasing): purchasing module, builder with products and store IDs, store names, Google Play configuration.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum FakeStoreUIMode { Default, StandardUser, DeveloperUser }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;
        public static StandardPurchasingModule Instance() { return instance ?? (instance = new StandardPurchasingModule()); }
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }
    }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public interface IStoreConfiguration { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

    class GooglePlayConfiguration : IGooglePlayConfiguration
    {
        public string PublicKey;
        public void SetPublicKey(string key) { PublicKey = key; }
    }

    /// <summary>Store-specific ids of one product: store name → id.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores) byStore[store] = id;
        }

        public string ForStore(string store, string fallback)
        {
            string id;
            return byStore.TryGetValue(store, out id) ? id : fallback;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> products = new List<ProductDefinition>();
        readonly GooglePlayConfiguration googlePlay = new GooglePlayConfiguration();

        public IPurchasingModule Module { get; private set; }
        internal List<ProductDefinition> Products { get { return products; } }

        ConfigurationBuilder(IPurchasingModule module) { Module = module; }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder(first);
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            if (googlePlay is T t) return t;
            throw new ArgumentException("No store configuration of type " + typeof(T).Name);
        }

        /// <summary>Adds (or replaces) a product; this store stand-in plays the Google Play store, so its Google Play id is the store-specific one.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs = null)
        {
            string storeId = storeIDs == null ? id : storeIDs.ForStore(UnityPurchasing.StoreName, id);
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, storeId, type));
            return this;
        }
    }
}
