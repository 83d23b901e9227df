// Stand-in for the Unity engine's services: web requests over a real HTTP client, billing that answers unpaid (Unity IAP), sign-in that never authenticates (Social).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => null == data ? null : Encoding.UTF8.GetString(data);
    }

    // Send() starts the request and returns at once; the game polls isDone each frame. An HTTP status is no error:
    // its body is in downloadHandler.data. Only a failed connection gives isError, with Unity's error text (no colon in it).
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;

        public UnityWebRequest(string url) { this.url = url; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        public string url { get; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => done;
        public bool isError => done && null != error;

        public void Send() { _ = run(); }

        async Task run()
        {
            try
            {
                using (var response = await client.GetAsync(url, cancel.Token))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                }
            }
            catch (OperationCanceledException)
            {
                error = "Request timeout";
            }
            catch (Exception)
            {
                error = "Cannot connect to destination host";
            }
            done = true;
        }

        public void Dispose() { cancel.Cancel(); }
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum InitializationFailureReason { }
    public enum PurchaseFailureReason { PaymentDeclined }

    public class ProductDefinition
    {
        public ProductDefinition(string id) { this.id = id; }
        public string id { get; }
    }

    // What the game reads of a product (Recharge.didInitialized): no store here, so the product's id as its title and no price.
    public class ProductMetadata
    {
        public string localizedTitle { get; internal set; }
        public decimal localizedPrice { get; } = 0;
        public string localizedPriceString { get; } = "0";
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; metadata = new ProductMetadata { localizedTitle = definition.id }; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> list = new List<Product>();
        internal ProductCollection(List<ProductDefinition> definitions) { definitions.ForEach(d => list.Add(new Product(d))); }
        public Product[] all => list.ToArray();
        public Product WithID(string id) { return list.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { }
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // A test's switch: while a test sets it, a purchase is paid (ProcessPurchase with a receipt) instead of
        // failing. Nothing in the game or the player sets it.
        public static bool testPaid;

        // Initialising always works, with the products asked for.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, new ProductCollection(builder.products));
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }
            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (!testPaid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = Guid.NewGuid().ToString("N");   // a transaction id of its own
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    // Sign-in (Game Center) is not here: the local user never authenticates.
    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();

        class LocalUser : SocialPlatforms.ILocalUser
        {
            public bool authenticated => false;
            public string id => "0";
            public string userName => "";
            public void Authenticate(Action<bool> callback) { callback(false); }
        }
    }
}
