// Stand-in for Unity IAP's UnityEngine.Purchasing (billing, no store here): every purchase is declined as unpaid unless a test approves.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PaymentDeclined }
	public enum InitializationFailureReason { PurchasingUnavailable }

	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class ProductDefinition
	{
		public string id;
		public ProductType type;
	}

	public class ProductMetadata
	{
		public string localizedPriceString;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
	}

	public class ProductCollection
	{
		public Product[] all;
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public class StandardPurchasingModule
	{
		// Only tests set this: then a purchase is paid and ProcessPurchase is called.
		public static bool ApprovePurchasesForTest;

		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition { id = id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store();
			store.listener = listener;
			// Every product gets the same fixed price text instead of a store price.
			store.products = new ProductCollection { all = builder.products.ConvertAll(d => new Product { definition = d, metadata = new ProductMetadata { localizedPriceString = "(test store)" } }).ToArray() };
			// OnInitialized runs at once inside Initialize; in Unity IAP it arrives later, after
			// the store answers.
			listener.OnInitialized(store, store);
		}
	}

	class Store : IStoreController, IExtensionProvider
	{
		public IStoreListener listener;
		public ProductCollection products { get; set; }

		public void InitiatePurchase(string productId)
		{
			Product p = Array.Find(products.all, d => d.definition.id == productId);
			if (p != null && StandardPurchasingModule.ApprovePurchasesForTest)
				listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
			else
				listener.OnPurchaseFailed(p, PurchaseFailureReason.PaymentDeclined);
		}
	}
}
