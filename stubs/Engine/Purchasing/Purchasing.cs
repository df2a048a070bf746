/* Stands in for Unity IAP (UnityEngine.Purchasing): a billing stand-in that initialises at once with the
 * products asked for and answers every purchase as unpaid (OnPurchaseFailed). Only tests may set
 * StandardPurchasingModule.PaidForTests, which makes purchases paid with a Google-style receipt. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    /// <summary>
    /// Products come back with fixed metadata (title and description equal to the id, price 0.99
    /// USD), and no receipt is validated; the store object also serves as the extension provider.
    /// </summary>
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    /// <summary>Store-specific ids of a product, filled with collection initialisers {id, store}.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> storeToId = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) storeToId[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return storeToId.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        internal string Get(string store) { string id; return storeToId.TryGetValue(store, out id) && !string.IsNullOrEmpty(id) ? id : null; }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();
        public Product[] all { get { return list.ToArray(); } }
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        /// <summary>Test-only switch: when true, purchases are paid and reach ProcessPurchase.</summary>
        public static bool PaidForTests;

        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The module argument is ignored, so every builder behaves the same.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the Google Play id is used; ids for other stores are dropped, and a missing or
            // empty one falls back to the product id.
            var storeId = storeIDs == null ? null : storeIDs.Get(GooglePlay.Name);
            products.Add(new ProductDefinition { id = id, storeSpecificId = storeId ?? id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener);
            foreach (var def in builder.products)
                store.products.list.Add(new Product
                {
                    definition = def,
                    availableToPurchase = true,
                    metadata = new ProductMetadata
                    {
                        localizedTitle = def.id, localizedDescription = def.id, localizedPrice = 0.99m,
                        localizedPriceString = "$0.99", isoCurrencyCode = "USD"
                    }
                });
            Debug.Log("[Store] initialised with " + builder.products.Count + " product(s)");
            // OnInitialized is called synchronously inside Initialize, whereas Unity IAP reports
            // it later, after querying the store.
            listener.OnInitialized(store, store);
        }

        private class StandInStore : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();

            public StandInStore(IStoreListener listener) { this.listener = listener; }

            public void InitiatePurchase(Product product)
            {
                if (!StandardPurchasingModule.PaidForTests)
                {
                    Debug.Log("[Store] purchase of " + product.definition.id + " not paid");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                var order = "GPA.stand-in." + Guid.NewGuid().ToString("N");
                var json = JsonSerializer.Serialize(new Dictionary<string, object>
                    { { "orderId", order }, { "productId", product.definition.storeSpecificId }, { "purchaseState", 0 } });
                var payload = JsonSerializer.Serialize(new Dictionary<string, string> { { "json", json }, { "signature", "stand-in-signature" } });
                product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
                    { { "Store", GooglePlay.Name }, { "TransactionID", order }, { "Payload", payload } });
                Debug.Log("[Store] purchase of " + product.definition.id + " paid");
                // The returned PurchaseProcessingResult is ignored, so answering Pending has no
                // effect here; in Unity IAP the purchase then stays pending until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
        }
    }

    /// <summary>Decodes JSON text into Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null.</summary>
    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement); }
            catch (JsonException) { return null; }
        }

        private static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
