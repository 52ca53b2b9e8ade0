// Stand-in for Unity IAP (UnityEngine.Purchasing), the app store's billing service. There is no
// store on this machine: it lists no products and takes no payment, so initializing fails and
// every purchase fails, unless a test sets another answer through StoreStandIn. The store answers
// on a later frame, as a real store does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }
	public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, PaymentDeclined }

	public interface IExtensionProvider { }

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
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
		void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback);
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
		public string id { get; private set; }
		public ProductType type { get; private set; }
		public override bool Equals(object obj) { return obj is ProductDefinition other && other.id == id; }
		public override int GetHashCode() { return id.GetHashCode(); }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> list = new List<Product>();
		public Product[] all { get { return list.ToArray(); } }
		internal Product WithID(string id) { return list.Find(product => product.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; private set; }
	}

	public class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule module = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return module; }
	}

	public class ConfigurationBuilder
	{
		internal readonly HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();
		/// <summary>
		/// The module argument is ignored in this stub; Unity IAP configures the builder from the
		/// modules it is given.
		/// </summary>
		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStoreController(listener);
			StoreAnswerQueue.Later(() => {
				store.Add(builder.products);
				if (store.products.list.Any(product => product.availableToPurchase)) listener.OnInitialized(store, store);
				else listener.OnInitializeFailed(StoreStandIn.Prices.Count == 0 ? InitializationFailureReason.PurchasingUnavailable : InitializationFailureReason.NoProductsAvailable);
			});
		}
	}

	/// <summary>
	/// What the store answers. By default it has no products and pays nothing; a test may list
	/// products with their prices and let purchases be paid.
	/// </summary>
	public static class StoreStandIn
	{
		/// <summary>Products the store sells, with their price in US dollars.</summary>
		public static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();
		/// <summary>Whether a purchase of a listed product is paid; otherwise it is declined.</summary>
		public static bool PaysPurchases;
		/// <summary>Transactions the game has finished (confirmed), by transaction id.</summary>
		public static readonly List<string> FinishedTransactions = new List<string>();

		public static void Reset()
		{
			Prices.Clear();
			PaysPurchases = false;
			FinishedTransactions.Clear();
		}
	}

	class StandInStoreController : IStoreController, IExtensionProvider
	{
		readonly IStoreListener listener;
		readonly ProductCollection collection = new ProductCollection();

		public StandInStoreController(IStoreListener listener) { this.listener = listener; }

		public ProductCollection products { get { return collection; } }

		internal void Add(IEnumerable<ProductDefinition> definitions)
		{
			foreach (var definition in definitions) {
				if (collection.WithID(definition.id) != null) continue;
				decimal price;
				bool listed = StoreStandIn.Prices.TryGetValue(definition.id, out price);
				// The price string is always US dollars in invariant format, where Unity IAP gives
				// the store's localized price; an unlisted product gets an empty string.
				collection.list.Add(new Product() {
					definition = definition,
					availableToPurchase = listed,
					metadata = new ProductMetadata() {
						localizedPriceString = listed ? "$" + price.ToString("0.00", CultureInfo.InvariantCulture) : ""
					}
				});
			}
		}

		public void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback)
		{
			// failCallback is never called in this stub; Unity IAP calls it when the store cannot
			// fetch the products.
			StoreAnswerQueue.Later(() => {
				Add(additionalProducts);
				successCallback();
			});
		}

		public void InitiatePurchase(string productId)
		{
			StoreAnswerQueue.Later(() => {
				var product = collection.WithID(productId);
				if (product == null || !product.availableToPurchase) {
					listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				if (!StoreStandIn.PaysPurchases) {
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = Guid.NewGuid().ToString("N");
				product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + productId + "\"}";
				if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) ConfirmPendingPurchase(product);
			});
		}

		public void ConfirmPendingPurchase(Product product)
		{
			if (product != null && product.transactionID != null && !StoreStandIn.FinishedTransactions.Contains(product.transactionID)) {
				StoreStandIn.FinishedTransactions.Add(product.transactionID);
			}
		}
	}

	// The hidden object whose Update gives the store's answers on the next frame.
	class StoreAnswerQueue : MonoBehaviour
	{
		static StoreAnswerQueue instance;
		readonly List<Action> answers = new List<Action>();

		internal static void Later(Action answer)
		{
			if (instance == null) {
				instance = new GameObject("[Store]").AddComponent<StoreAnswerQueue>();
			}
			instance.answers.Add(answer);
		}

		void Update()
		{
			var due = answers.ToArray();
			answers.Clear();
			foreach (var answer in due) answer();
		}
	}
}
