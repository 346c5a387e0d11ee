// Stand-in for the billing service's product catalogue (not the real one): read from
// Resources/IAPProductCatalog.json, { "products": [ { "id", "type", "price", "allStoreIDs":
// [ { "store", "id" } ] } ] }, prices in US dollars; no file gives an empty catalogue.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public class ProductCatalog
	{
		const string DataFile = "IAPProductCatalog.json";

		[JsonProperty( "products" )]
		List<ProductCatalogItem> m_products = new List<ProductCatalogItem>();

		public ICollection<ProductCatalogItem> allProducts { get { return m_products; } }

		public static ProductCatalog LoadDefaultCatalog()
		{
			string file = Path.Combine( Resources.RootFolder, DataFile );
			if ( !File.Exists( file ) ) return new ProductCatalog();
			return JsonConvert.DeserializeObject<ProductCatalog>( File.ReadAllText( file ) );
		}

		internal static ProductMetadata MetadataFor( string id )
		{
			ProductCatalogItem item = LoadDefaultCatalog().m_products.FirstOrDefault( p => p.id == id );
			decimal price = item != null ? item.price : 0m;
			return new ProductMetadata( "$" + price.ToString( "0.00", CultureInfo.InvariantCulture ), "USD", price );
		}
	}

	public class ProductCatalogItem
	{
		public string id;
		public ProductType type;
		public decimal price;
		public List<StoreID> allStoreIDs = new List<StoreID>();
	}

	public class StoreID
	{
		public string store;
		public string id;
	}
}
