// Stand-in for Unity IAP (UnityEngine.Purchasing): the in-app billing store. No store is reachable
// and nothing is paid here. Initialize lists the configured products (in the order they were added;
// no receipts, price "$0.00") and reports them through OnInitialized. Every purchase is declined:
// OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined). Only a test may set
// StandardPurchasingModule.TestPurchasesSucceed = true, and then a purchase reaches ProcessPurchase
// with a receipt {"Store":"StandIn","TransactionID":"standin.<n>","Payload":"<product id>"}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		/// <summary>Test hook: when true, purchases succeed and reach ProcessPurchase. Only tests set it.</summary>
		public static bool TestPurchasesSucceed = false;

		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	/// <summary>A product's id in each store: { id, storeName } pairs.</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores) byStore[store] = id;
		}

		internal string idFor(string store, string fallback)
		{
			return byStore.TryGetValue(store, out string id) ? id : fallback;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return byStore.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string localizedDescription { get; private set; }

		public ProductMetadata(string priceString, string description)
		{
			localizedPriceString = priceString;
			localizedDescription = description;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = true;
		}
	}

	public class ProductCollection
	{
		readonly Product[] products;

		internal ProductCollection(Product[] products)
		{
			this.products = products;
		}

		public Product[] all
		{
			get { return (Product[])products.Clone(); }
		}

		public Product WithID(string id)
		{
			return products.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			// Both module arguments are ignored here, whereas in Unity IAP the modules decide
			// which store the builder configures.
			return new ConfigurationBuilder();
		}

		/// <summary>Adding an id again replaces the earlier definition, as a store keeps one product an id.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// Only the GooglePlay entry of storeIDs is used, on every platform, whereas Unity IAP
			// takes the id listed for the store it runs on and falls back to the product id when
			// none is listed.
			string storeId = storeIDs == null ? id : storeIDs.idFor(GooglePlay.Name, id);
			definitions.RemoveAll(d => d.id == id);
			definitions.Add(new ProductDefinition(id, storeId, type));
			return this;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public static class UnityPurchasing
	{
		/// <summary>Lists the configured products and calls OnInitialized at once (OnInitializeFailed when none is configured).</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.definitions.Count == 0) {
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			// Price and description are fixed here, and the description is simply the product id,
			// whereas Unity IAP fills product metadata from the store and reports initialization
			// later rather than before Initialize returns.
			var products = builder.definitions
				.Select(d => new Product(d, new ProductMetadata("$0.00", d.id)))
				.ToArray();
			var store = new StandInStore(listener, new ProductCollection(products));
			listener.OnInitialized(store, store);
		}
	}

	class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		static int transactions;

		readonly IStoreListener listener;
		readonly HashSet<Product> pending = new HashSet<Product>();

		public ProductCollection products { get; private set; }

		public StandInStore(IStoreListener listener, ProductCollection products)
		{
			this.listener = listener;
			this.products = products;
		}

		public void InitiatePurchase(Product product)
		{
			if (!StandardPurchasingModule.TestPurchasesSucceed) {
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			if (pending.Contains(product)) {
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				return;
			}
			if (product.definition.type != ProductType.Consumable && product.hasReceipt) {
				listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction);
				return;
			}
			int n = System.Threading.Interlocked.Increment(ref transactions);
			product.transactionID = "standin." + n;
			product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
			pending.Add(product);
			if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) {
				ConfirmPendingPurchase(product);
			}
		}

		/// <summary>Finishes a pending purchase; a consumable is used up, so it keeps no receipt.</summary>
		public void ConfirmPendingPurchase(Product product)
		{
			if (!pending.Remove(product)) return;
			if (product.definition.type == ProductType.Consumable) product.receipt = null;
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			if (this is T extension) return extension;
			return default(T);
		}

		/// <summary>Nothing was ever paid, so there is nothing to restore; reports success.</summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			if (callback != null) callback(true);
		}
	}
}
