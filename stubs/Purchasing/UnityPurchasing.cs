// Stand-in for the engine's billing service UnityEngine.Purchasing (not the real one): billing is
// not rebuilt. It initialises on a later frame with the products asked for, and every purchase
// fails as unpaid on a later frame. Only a test's own call to StandInStore may set it otherwise.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	/// <summary>The stand-in's own test switch (not part of the real API).</summary>
	public static class StandInStore
	{
		static StandInStore()
		{
			EngineLoop.Resetting += () => PurchasesArePaid = false;
		}

		/// <summary>False (the default): every purchase fails as unpaid. Only tests set it.</summary>
		public static bool PurchasesArePaid { get; set; }
	}

	public static class UnityPurchasing
	{
		public static void Initialize( IStoreListener listener, ConfigurationBuilder builder )
		{
			var controller = new StoreController( listener, builder.m_products );
			EngineLoop.Post( () =>
			{
				if ( controller.products.all.Length == 0 ) listener.OnInitializeFailed( InitializationFailureReason.NoProductsAvailable );
				else listener.OnInitialized( controller, controller );
			} );
		}
	}

	public interface IStoreListener
	{
		void OnInitialized( IStoreController controller, IExtensionProvider extensions );
		void OnInitializeFailed( InitializationFailureReason error );
		PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs e );
		void OnPurchaseFailed( Product i, PurchaseFailureReason p );
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase( Product product );
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreExtension { }
	public interface IStoreConfiguration { }

	public interface IAppleExtensions : IStoreExtension
	{
		void RefreshAppReceipt( Action<string> successCallback, Action errorCallback );
		void RestoreTransactions( Action<bool> callback );
	}

	public interface IAppleConfiguration : IStoreConfiguration { }

	class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
	{
		readonly IStoreListener m_listener;
		readonly ProductCollection m_products;

		public StoreController( IStoreListener listener, IEnumerable<ProductDefinition> definitions )
		{
			m_listener = listener;
			m_products = new ProductCollection( definitions.Select( d => new Product( d, ProductCatalog.MetadataFor( d.id ) ) ) );
		}

		public ProductCollection products { get { return m_products; } }

		public void InitiatePurchase( Product product )
		{
			bool paid = StandInStore.PurchasesArePaid;
			EngineLoop.Post( () =>
			{
				if ( !paid )
				{
					m_listener.OnPurchaseFailed( product, PurchaseFailureReason.PaymentDeclined );
					return;
				}
				product.receipt = "{\"Store\":\"StandInStore\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"\\\"}\"}";
				m_listener.ProcessPurchase( new PurchaseEventArgs( product ) );
			} );
		}

		public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

		public void RefreshAppReceipt( Action<string> successCallback, Action errorCallback )
		{
			// Only ever calls the error callback, on a later frame, whereas Unity fetches the App
			// Store receipt and passes it to the success callback.
			if ( errorCallback != null ) EngineLoop.Post( errorCallback );
		}

		public void RestoreTransactions( Action<bool> callback )
		{
			// Always reports false on a later frame and restores nothing, unlike Unity, which
			// restores earlier App Store purchases.
			if ( callback != null ) EngineLoop.Post( () => callback( false ) );
		}
	}

	public enum FakeStoreUIMode { StandardUser }

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }

		public FakeStoreUIMode useFakeStoreUIMode { get; set; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance( IPurchasingModule first, params IPurchasingModule[] rest ) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct( string id, ProductType type ) { return AddProduct( id, type, null ); }

		public ConfigurationBuilder AddProduct( string id, ProductType type, IDs storeIDs )
		{
			// Keeps only one ID from the dictionary, the first it enumerates, whatever store is in
			// use, where Unity picks the ID listed for the current store.
			m_products.Add( new ProductDefinition( id, storeIDs != null && storeIDs.m_ids.Count > 0 ? storeIDs.m_ids.Values.First() : id, type ) );
			return this;
		}

		public T Configure<T>() where T : IStoreConfiguration { return (T)(object)new AppleConfiguration(); }

		class AppleConfiguration : IAppleConfiguration { }
	}

	/// <summary>Store-specific product IDs, keyed by store name.</summary>
	public class IDs
	{
		internal readonly Dictionary<string, string> m_ids = new Dictionary<string, string>();

		public void Add( string id, params string[] stores )
		{
			foreach ( string store in stores ) m_ids[store] = id;
		}
	}

	public enum ProductType { Consumable, Subscription }

	public class ProductDefinition
	{
		public ProductDefinition( string id, string storeSpecificId, ProductType type )
		{
			// The type argument is dropped, so unlike Unity's ProductDefinition this one has no
			// type property.
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata( string priceString, string currencyCode, decimal price )
		{
			localizedPriceString = priceString;
			isoCurrencyCode = currencyCode;
			localizedPrice = price;
		}

		public string localizedPriceString { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product( ProductDefinition definition, ProductMetadata metadata )
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true, unlike Unity, where a product the store did not return is not available to
		/// purchase.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		readonly Product[] m_all;

		internal ProductCollection( IEnumerable<Product> products ) { m_all = products.ToArray(); }

		internal Product[] all { get { return m_all; } }

		public Product WithID( string id ) { return m_all.FirstOrDefault( p => p.definition.id == id ); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs( Product purchasedProduct ) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; private set; }
	}

	public enum PurchaseProcessingResult { Complete }

	public enum InitializationFailureReason { NoProductsAvailable }

	public enum PurchaseFailureReason
	{
		PaymentDeclined
	}
}
